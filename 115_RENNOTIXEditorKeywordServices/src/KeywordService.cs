/*
 * Keeps an editor-side index of which entities carry which keywords, mirrored from the active
 * engine. Add and remove requests go to the active engine's connection and change nothing here.
 * The collections change only when the engine invokes the registered "EntityKeywordChanged"
 * function, which runs HandleEntityKeywordChanged. That handler updates the unique keyword set,
 * the pair list and both lookup maps together, then raises the added or removed event, so the four
 * collections stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;

using RENNOTIX.Editor.Services;

using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.ToolsBase.Model.EngineInterface;

namespace RENNOTIX.Editor.KeywordServices
{
    /// <summary>
    /// Handler for handling keyword on the plugin side.
    /// </summary>
    [PluginService(Description = "Keyword Service", Version = "1.0.1.0")]
    [PluginDependency(typeof(IDOMService))]
    [PluginDependency(typeof(IEngineService))]
    public class KeywordService : IKeywordService
    {
        #region Events

        public event EntityKeywordAddedHandler EntityKeywordAdded;
        public event EntityKeywordAddedHandler EntityKeywordRemoved;

        #endregion

        #region Fields

        /// <summary>
        /// Distinct keywords that at least one listed pair still uses; a keyword is dropped when
        /// its last pair is removed.
        /// </summary>
        private readonly Set<string> keywordSet = new Set<string>();
        /// <summary>
        /// One record per known entity/keyword pair. The handler appends only when no matching
        /// record exists, which keeps SingleOrDefault in GetListItemInEntityKeywordList from
        /// meeting duplicates.
        /// </summary>
        private readonly List<EntityKeyword> entityKeywordList = new List<EntityKeyword>();
        /// <summary>
        /// Keyed by entity ID. An entry is removed once its keyword set becomes empty, so a present
        /// key always has at least one keyword.
        /// </summary>
        private readonly Dictionary<EntityID, System.Collections.Generic.HashSet<string>> entityToEntityKeywordMap = new Dictionary<EntityID, System.Collections.Generic.HashSet<string>>();
        /// <summary>
        /// Reverse index from keyword to entities, keyed by the Entity object; empty sets are
        /// removed the same way.
        /// </summary>
        private readonly Dictionary<string, System.Collections.Generic.HashSet<Entity>> keywordToEntityKeywordMap = new Dictionary<string, System.Collections.Generic.HashSet<Entity>>();
        private readonly IDOMService domService;
        private readonly IEngineService engineService;
        #endregion

        #region Constructor
        /// <summary>
        /// Services are resolved first because the registered callback uses both of them to map the
        /// reference and find the entity.
        /// </summary>
        [PluginStartup]
        public KeywordService(IServiceManager serviceManager)
        {
            // First request dependencies
            domService = serviceManager.GetServiceInstance<IDOMService>();
            engineService = serviceManager.GetServiceInstance<IEngineService>();


            // Register as a callback for endpoints for G2
            Singleton<RemoteCallManager>.Instance.RegisterFunction("EntityKeywordChanged", new GenericDelegates.VoidFunc<ScopedER64, string, bool>(HandleEntityKeywordChanged));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the internal collection itself, not a copy, so callers see later additions and
        /// removals.
        /// </summary>
        public IEnumerable<string> GetUniqueKeywords()
        {
            return keywordSet;
        }

        public IEnumerable<EntityKeyword> GetEntityKeywords()
        {
            return entityKeywordList;
        }

        /// <summary>
        /// Unknown entities get a fresh empty set rather than null, so callers can enumerate the
        /// result without a check.
        /// </summary>
        public IEnumerable<string> GetKeywordsForEntity(Entity entity)
        {
            if (!entityToEntityKeywordMap.ContainsKey(entity.ID))
            {
                return new HashSet<string>();
            }
            else
            {
                return entityToEntityKeywordMap[entity.ID];
            }
        }

        public IEnumerable<Entity> GetEntitiesForKeyword(string keyword)
        {
            if (!keywordToEntityKeywordMap.ContainsKey(keyword))
            {
                return new HashSet<Entity>();
            }
            else
            {
                return keywordToEntityKeywordMap[keyword];
            }
        }

        /// <summary>
        /// Only sends the request to the engine. The local collections and the EntityKeywordAdded
        /// event change only if the engine then reports the change through
        /// HandleEntityKeywordChanged.
        /// </summary>
        public void AddEntityKeyword(Entity entity, string keyword)
        {
            engineService.ActiveEngine.Connection.CallNoReturn("GameKeywordManagerAddEntityKeyword", engineService.ActiveEngine.MapEntityReference64(entity.Ref), keyword);
        }

        public void RemoveEntityKeyword(Entity entity, string keyword)
        {
            engineService.ActiveEngine.Connection.CallNoReturn("GameKeywordManagerRemoveEntityKeyword", engineService.ActiveEngine.MapEntityReference64(entity.Ref), keyword);
        }

        /// <summary>
        /// Returns null when the pair is unknown; matching uses == on both the entity and the
        /// keyword.
        /// </summary>
        private EntityKeyword GetListItemInEntityKeywordList(Entity entity, string keyword)
        {
            return entityKeywordList.SingleOrDefault(item => item.entity == entity && item.keyword == keyword);
        }

        #endregion

        #region Event Callbacks
        /// <summary>
        /// Engine callback, where added is true for an addition and false for a removal. Events
        /// fire only after all four collections are updated, so handlers see consistent state.
        /// </summary>
        private void HandleEntityKeywordChanged(ScopedER64 scopedER64, string keywordName, bool added)
        {
            // The scoped 64-bit reference from the engine is converted to an editor reference
            // before the scene lookup.
            EntityReference entityReference = engineService.ActiveEngine.MapEntityReference64(scopedER64);

            // Get the entity
            Entity entity = domService.CurrentScene.FindEntity(entityReference);
            // Changes for entities not found in the current scene are ignored and raise no event.
            if (entity != null)
            {
                // Handle the added cases
                if (added)
                {
                    // Check if we already know
                    if (this.GetListItemInEntityKeywordList(entity, keywordName) == null)
                    {
                        // Add a keyword to the list
                        this.keywordSet.Add(keywordName);

                        // Create a new entity keyword and add it to the list
                        EntityKeyword entityKeyword = new EntityKeyword();
                        // Reached only for a new pair; a repeated report of an existing pair
                        // changes nothing and raises no event.
                        entityKeyword.entity = entity;
                        entityKeyword.keyword = keywordName;
                        entityKeywordList.Add(entityKeyword);

                        // Add the mapping between entity and keyword to dictionary
                        if (!this.entityToEntityKeywordMap.ContainsKey(entity.ID))
                        {
                            this.entityToEntityKeywordMap[entity.ID] = new System.Collections.Generic.HashSet<string>();
                        }
                        // Example: adding "door" to the entity with ID 7 that already has "red"
                        // makes its set {red, door}.
                        this.entityToEntityKeywordMap[entity.ID].Add(keywordName);

                        // Add the mapping between keyword and entity to dictionary
                        if (!this.keywordToEntityKeywordMap.ContainsKey(keywordName))
                        {
                            this.keywordToEntityKeywordMap[keywordName] = new System.Collections.Generic.HashSet<Entity>();
                        }
                        this.keywordToEntityKeywordMap[keywordName].Add(entity);

                        // Finaly trigger the added event if there is any subscription
                        if (this.EntityKeywordAdded != null)
                        {
                            this.EntityKeywordAdded(entityKeyword);
                        }
                    }
                }
                // Handle the removed cases
                else
                {
                    // Check to see if it is already removed.
                    EntityKeyword entityKeyword = this.GetListItemInEntityKeywordList(entity, keywordName);
                    // Removing a pair that was never recorded, or was already removed, is ignored.
                    if (entityKeyword != null)
                    {
                        // First remove it from the list.
                        entityKeywordList.Remove(entityKeyword);

                        // Then if there is no more reference to the keyword, remove it from the keyword list
                        if (entityKeywordList.Find(item => item.keyword == keywordName) == null)
                        {                            
                            // Example: A has "door" and "red" and B has "door". Removing A/"door"
                            // keeps "door" here because B's pair remains. A's entry becomes {red},
                            // and the entry for "door" becomes {B}.
                            this.keywordSet.Remove(keywordName);
                        }

                        // Clear the entry from entityToEntityKeywordMap
                        if (this.entityToEntityKeywordMap.ContainsKey(entity.ID))
                        {
                            this.entityToEntityKeywordMap[entity.ID].Remove(keywordName);
                            if (this.entityToEntityKeywordMap[entity.ID].Count == 0)
                            {
                                // After this, GetKeywordsForEntity returns a new empty set for
                                // this entity.
                                this.entityToEntityKeywordMap.Remove(entity.ID);
                            }
                        }

                        // Clear the entry from keywordToEntityKeywordMap
                        if (this.keywordToEntityKeywordMap.ContainsKey(keywordName))
                        {
                            this.keywordToEntityKeywordMap[keywordName].Remove(entity);
                            if (this.keywordToEntityKeywordMap[keywordName].Count == 0)
                            {
                                this.keywordToEntityKeywordMap.Remove(keywordName);
                            }
                        }

                        // Finaly trigger the removed event if there is any subscription
                        if (this.EntityKeywordRemoved != null)
                        {
                            // The removed record itself is passed, still holding its entity and
                            // keyword.
                            this.EntityKeywordRemoved(entityKeyword);
                        }
                    }
                }
            }
        }

        #endregion
        #region Serialization state classes

        /// <summary>
        /// Keyword state record exposed to G2 as SKeywordHandlerData, holding a list of entity
        /// references and a list of keyword names.
        /// </summary>
        [Serializable]
        [G2Type("SKeywordHandlerData")]
        protected class KeywordStateData
        {
            [G2Name("Entities")]
            public List<ScopedER64> Entities;

            [G2Name("Keywords")]
            public List<string> Keywords;
        }
        #endregion
    }
}
