using System.Collections.Generic;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.EntityModel;

using RENNOTIX.ToolsBase.Model.PluginServices;


namespace RENNOTIX.Editor.KeywordServices
{
    /// <summary>
    /// Event signaling that a keyword was added on some entity.
    /// The item can be acquired in this case so clients can add data aware UI. For example,
    /// a dropdown window listing all entities to which the keyword was added.
    /// </summary>
    public delegate void EntityKeywordAddedHandler(EntityKeyword item);

    /// <summary>
    /// Event signaling that a keyword was removed from some entity.
    /// The last remembered state for the item is provided, if the client needs it.
    /// </summary>
    public delegate void EntityKeywordRemovedHandler(EntityKeyword item);

    public interface IKeywordService : IPlugin
    {
        #region Events
        /// <summary>
        /// Raised only after all lookups include the new pair, and never for a pair that is already
        /// known.
        /// </summary>
        event EntityKeywordAddedHandler EntityKeywordAdded;
        /// <summary>
        /// Uses the added handler type; raised after all lookups have dropped the pair.
        /// </summary>
        event EntityKeywordAddedHandler EntityKeywordRemoved;

        #endregion

        #region Methods
        IEnumerable<string> GetUniqueKeywords();

        IEnumerable<EntityKeyword> GetEntityKeywords();

        /// <summary>
        /// Never returns null; an entity without keywords yields an empty sequence.
        /// </summary>
        IEnumerable<string> GetKeywordsForEntity(Entity entity);

        IEnumerable<Entity> GetEntitiesForKeyword(string keyword);

        /// <summary>
        /// Requests the change from the engine; the added event follows only once the engine
        /// reports it.
        /// </summary>
        void AddEntityKeyword(Entity entity, string keyword);

        void RemoveEntityKeyword(Entity entity, string keyword);

        #endregion
    }
}
