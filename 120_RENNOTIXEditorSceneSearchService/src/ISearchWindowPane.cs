/*
 * A named search pane that exposes entity search logic, with hooks to clear it and to be told the
 * logic was updated.
 */
using RENNOTIX.Tools.SceneSearchEngine;

namespace RENNOTIX.Editor.SceneSearchService
{
    public interface ISearchWindowPane
    {
        string PaneName { get; }
        void Clear();
        IEntitySearchLogic SearchLogic { get; }
        void LogicUpdated();
    }
}
