/*
 * Lets plugins query editor settings XML by path; each returned occurrence pairs its matching node
 * list with an error-message origin, so one path can yield several occurrences.
 */
using System.Collections.Generic;
using System.Xml;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.Services
{
    public interface IXmlNodeListOccurence
    {
        IErrorMessageOrigin Origin { get; }
        XmlNodeList Nodes { get; }
    }

    public interface IEditorSettingsService : IPlugin
    {
        IEnumerable<IXmlNodeListOccurence> GetEditorSettingsNodes(string path);
    }
}
