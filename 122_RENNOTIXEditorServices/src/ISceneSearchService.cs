/*
 * Opens the scene search window, or runs a search expression across the whole current scene.
 */
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.Services
{
    public interface ISceneSearchService : IPlugin
    {
        void ActivateSearchWindow();
        void SearchAnyWhereInCurrentScene(string searchExpression);
    }
}
