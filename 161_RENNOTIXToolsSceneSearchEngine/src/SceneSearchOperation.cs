/*
 * Settings for one search run: its name and comments, the open document to search, extra file or
 * folder locations, and the logic that yields the search expression.
 */
using System.Collections.Generic;
using RENNOTIX.Editor.Services;

namespace RENNOTIX.Tools.SceneSearchEngine
{
    public sealed class SceneSearchOperation
    {
        public string Name { get; set; }
        public string Comments { get; set; }
        public IEntityDocument CurrentDocument { get; set; }
        public IEnumerable<string> Locations { get; set; } 
        public IEntitySearchLogic SearchLogic { get; set; }
    }
}
