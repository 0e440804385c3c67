using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model.Resources;
using RENNOTIX.Tools.Editor.Model.Settings;
using RENNOTIX.Tools.Editor.Model.Shell.Root;
using RENNOTIX.Tools.Editor.Model.Solution;
using RENNOTIX.Tools.Editor.Model.Solution.Entity;
using RENNOTIX.Tools.Editor.Model.UserData;
using RENNOTIX.Tools.Editor.Model.Solution.Providers;
using RENNOTIX.Tools.Editor.Model.UserOptions;
using RENNOTIX.Tools.Editor.Model.P4;
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;
using RENNOTIX.Base.SourceControl;

namespace RENNOTIX.Apps.Editor.Model.SourceControl
{
    /// <summary>
    /// Implemented by editor commands whose entity files must be checked out before they run.
    /// </summary>
    public interface IEntityFileCommand
    {
        /// <summary>
        /// Returns every entity file the command will change, so each can be checked out first; a
        /// file left out is not checked out ahead of the change.
        /// </summary>
        IEnumerable<EntityFile> GetEntityFilesToBeTouched();
    }
}
