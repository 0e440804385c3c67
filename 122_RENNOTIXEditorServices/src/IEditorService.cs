using System;
using System.Collections.Generic;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.G2Utility;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Editor.Services
{
    public interface IEditorService : IPlugin
    {
        /// <summary>
        /// Starts an external program given by its path.
        /// </summary>
        void StartProgram(string path);

        /// <summary>
        /// Executes a resource producing command. 
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="outID">ID of the generated resource</param>
        void LaunchResourceProducer(string command, string arguments, ResourceID outID);

        /// <summary>
        /// Executes a resource producing command which can have multiple outputs. 
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="outIDs">IDs of the generated resources</param>
        void LaunchResourceProducer(string command, string arguments, List<ResourceID> outIDs);

        /// <summary>
        /// Selectors are keyed by name, so unregistering uses the same name used to register.
        /// </summary>
        void RegisterEntityCategorySelector(string selectorName, Func<Entity, string> selector);
        void UnRegisterEntityCategorySelector(string selectorName);
        /// <summary>
        /// Call after registering or unregistering selectors so categories are recomputed.
        /// </summary>
        void UpdateCategories();

        /// <summary>
        /// Custom main toolbars should be registered when this event fires.
        /// </summary>
        event Action<IEditorService> ReadyForCustomMainToolbars;
        void RegisterCustomMainToolbar(ToolStrip toolStrip);

        /// <summary>
        /// stepCount is the number of progress steps the returned feedback object will report.
        /// </summary>
        ILongOperationFeedback StartLongOperation(string text, int stepCount);
    }
}
