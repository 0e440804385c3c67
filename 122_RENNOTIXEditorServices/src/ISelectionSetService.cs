/*
 * Creates selection sets from entity lists and live folders rooted at one entity, and removes
 * given entities from sets.
 */
using System.Collections.Generic;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.Services
{
    public interface ISelectionSetService : IPlugin
    {
        void CreateNewSelectionSet(IEnumerable<Entity> entities);
        void CreateNewLiveFolder(Entity root);
        void RemoveEntitiesFromSets(IEnumerable<Entity> entities);
    }
}
