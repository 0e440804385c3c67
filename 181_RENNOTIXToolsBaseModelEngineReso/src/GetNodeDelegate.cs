using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile {
    /// <summary>
    /// Looks up the node of a resource ID.
    /// </summary>
    public delegate ResourceNode GetNodeDelegate(ResourceID resourceID);
}
