/*
 * Works out, for a tree of entities, which entities form named subsets and which ancestor each
 * member is matched to. The constructor builds a per-type cache of the subset attributes, then
 * walks the tree depth first from the root. During the walk it keeps, for each subset name, a
 * stack of the entities that currently expose that name, so each member is matched to the nearest
 * exposing entity on its path. Each match is recorded twice: the exposer's EntitySubset gains the
 * member in its entities list, and the member's own EntitySubset gets its exposer set. Members
 * with no exposer above them are collected under UncaughtSubsets by name, and results are read
 * afterwards through Subsets, AllSubsets and GetExposerOf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.EntityModel
{
    public class EntitySubsetUtil
    {
        #region Public Classes 

        /// <summary>
        /// One record per entity and subset name. On an exposer's record, entities lists the
        /// members matched to it; on a member's record, exposer is the entity it was matched to.
        /// Records kept in UncaughtSubsets have a null entity.
        /// </summary>
        public class EntitySubset
        {
            public string subsetName;

            public EntityData entity;
            
            public List<EntityData> entities = new List<EntityData>();

            public EntityData exposer;

            /// <summary>
            /// Reads false unless AddEntityToSubset set a non-null exposer on this record, so a
            /// record that exists only because its entity exposes the name stays uncaught.
            /// </summary>
            public bool IsCaught
            {
                get
                {
                    return exposer != null;
                }
            }

        }

        /// <summary>
        /// Subset attribute values held as sets, built fresh on each call of the static
        /// GetEntitySubsetData, so duplicate names collapse.
        /// </summary>
        public class EntitySubsetData
        {
            public HashSet<String> belongsTo = new HashSet<string>();
            public HashSet<String> exposes = new HashSet<string>();
            public HashSet<String> exposesChildSet = new HashSet<string>();
        }

        /// <summary>
        /// List form used by the tree walk. Instances are cleared and refilled, so they can hold a
        /// name twice; the walk then pushes and pops that name twice, which stays balanced.
        /// </summary>
        public class EntitySubsetData2
        {
            public List<string> belongsTo = new List<string>(8);
            public List<string> exposes = new List<string>(8);
            public List<string> exposesChildSet = new List<string>(8);
        }

        /// <summary>
        /// How an entity takes part in a subset; flags, combined per subset name.
        /// </summary>
        [Flags]
        public enum EntitySubsetAccess : uint
        {
            Member = 1 << 0,
            Exposed = 1 << 1,
            ExposedChildSet = 1 << 2
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Checks only the BELONGS_TO_SUBSET values; the EXPOSES attributes play no part here.
        /// </summary>
        public static bool BelongsToSubset(MultiMap<string, string> attributes, string subsetName)
        {
            return attributes["BELONGS_TO_SUBSET"].Contains(subsetName);
        }

        public static EntitySubsetData GetEntitySubsetData(MultiMap<string, string> attributes)
        {
            return new EntitySubsetData
            {
                belongsTo = new HashSet<string>(attributes["BELONGS_TO_SUBSET"]),
                exposes = new HashSet<string>(attributes["EXPOSES_SUBSET"]),
                exposesChildSet = new HashSet<string>(attributes["EXPOSES_CHILDSET"])
            };
        }

        /// <summary>
        /// A null type entry yields empty sets; otherwise the entity's attributes, resolved against
        /// its type, are converted by the static overload.
        /// </summary>
        public EntitySubsetData GetEntitySubsetData( EntityData entity )
        {
            G2Debug.Assert(this.entityTypes.ContainsKey(entity.TypeResource));

            EntityType template = this.entityTypes[entity.TypeResource];

            if (template == null)
                return new EntitySubsetData();

            return GetEntitySubsetData(entity.GetEntityAttributes(template));
        }

        /// <summary>
        /// Returns null both when the entity has no records at all and when it has none for this
        /// name.
        /// </summary>
        public EntityData GetExposerOf(EntityData entity, string subsetName)
        {
            Dictionary<string, EntitySubset> entitySubsets = null;

            if (! Subsets.TryGetValue( entity, out entitySubsets ))
                return null;

            EntitySubset subset;

            if (! entitySubsets.TryGetValue( subsetName, out subset))
                return null;

            return subset.exposer;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// All results are computed here. The type cache must be filled before the walk, because
        /// GetEntitySubsetData2 reads it, and the depth scratch list starts at 32 slots and grows
        /// if the tree is deeper.
        /// </summary>
        public EntitySubsetUtil(EntityData root, Dictionary<ResourceID, EntityType> entityTypes, IErrorContext context)
        {
            this.entityTypes = entityTypes;
            this.root = root;
            this.context = context;

            subsets = new Dictionary<EntityData, Dictionary<string, EntitySubset>>();
            uncaughtSubsets = new Dictionary<string, EntitySubset>();
            bErrorFound = false;

            InitializeTypesSubsetCache();

            recurseDepth = 0;
            subsetDataCache = new List<EntitySubsetData2>(32);
            InitializeSubsetCache(32);

            // The exposer stacks start empty; every push in the walk is matched by one pop, so
            // they are empty again when it returns.
            FindSubsetsRecursive2(root, new Dictionary<string, Stack<EntityData>>());
        }

        #endregion

        #region Public Properties

        public Dictionary<EntityData, Dictionary<string, EntitySubset>> Subsets
        {
            get { return subsets; }
        }

        public Dictionary<string, EntitySubset> UncaughtSubsets
        {
            get { return uncaughtSubsets; }
        }

        /// <summary>
        /// Yields nothing while ErrorFound is set. It walks Subsets only, so records held in
        /// UncaughtSubsets are not included.
        /// </summary>
        public IEnumerable<EntitySubset> AllSubsets
        {
            get
            {
                if (bErrorFound)
                    yield break;

                foreach (var subsetList in subsets.Values)
                {
                    foreach (EntitySubset subset in subsetList.Values)
                    {
                        yield return subset;
                    }
                }
            }
        }

        public bool ErrorFound
        {
            get
            {
                return bErrorFound;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// The top of the stack is the deepest entity on the current path that exposes the name,
        /// possibly the entity being visited. Returns null when the name was never pushed or all
        /// its pushes have been popped.
        /// </summary>
        private EntityData FindSubsetExposer(Dictionary<string, Stack<EntityData>> currentExposers, string subsetName)
        {
            Stack<EntityData> exposersForSubset;

            if (currentExposers.TryGetValue(subsetName, out exposersForSubset))
            {
                if (exposersForSubset.Count > 0)
                {
                    return exposersForSubset.Peek();
                }
            }

            return null;
        }

        /// <summary>
        /// Same walk as FindSubsetsRecursive2, but it reads freshly allocated sets for each entity,
        /// so it needs no depth-indexed scratch objects.
        /// </summary>
        private void FindSubsetsRecursive(EntityData entity, Dictionary<string, Stack<EntityData>> currentExposers)
        {
            EntitySubsetData entitySubsetData = GetEntitySubsetData(entity);

            //for each subset this entity exposes, add it to the list of exposed subsets

            Stack<EntityData> exposers;

            foreach (string subsetName in entitySubsetData.exposes)
            {
                if (!currentExposers.TryGetValue(subsetName, out exposers))
                {
                    exposers = new Stack<EntityData>();
                    currentExposers.Add(subsetName, exposers);
                }
                exposers.Push(entity);
            }

            EntityData exposingEntity;

            foreach (string subsetName in entitySubsetData.belongsTo)
            {
                //find the nearest entity up the tree, which will form the subset with this entity
                exposingEntity = FindSubsetExposer(currentExposers, subsetName);

                if ( exposingEntity != entity )
                {
                    //add current entity to that subset
                    AddEntityToSubset(exposingEntity, subsetName, entity);
                }
            }

            foreach (string subsetName in entitySubsetData.exposesChildSet)
            {
                if (!currentExposers.TryGetValue(subsetName, out exposers))
                {
                    exposers = new Stack<EntityData>();
                    currentExposers.Add(subsetName, exposers);
                }
                exposers.Push(entity);
            }

            //check the subsets on all children
            foreach (EntityData childEntity in entity.Children)
            {
                FindSubsetsRecursive(childEntity, currentExposers);
            }

            foreach (string subsetName in entitySubsetData.exposesChildSet)
            {
                currentExposers[subsetName].Pop();
            }

            foreach (string subsetName in entitySubsetData.exposes)
            {
                currentExposers[subsetName].Pop();
            }
        }


        /// <summary>
        /// Adds the member to the exposer's record, then creates or fetches the member's own record
        /// and sets its exposer. With a null exposer, GetSubset files the member under
        /// UncaughtSubsets by name, and the member's record keeps a null exposer.
        /// </summary>
        private void AddEntityToSubset(EntityData subsetExposer, string subsetName, EntityData entity)
        {
            EntitySubset exposerSubsets = GetSubset(subsetExposer, subsetName);

            if (exposerSubsets == null)
            {
                return; 
            }

            exposerSubsets.entities.Add(entity);

            var subset = GetSubset(entity, subsetName);
            subset.exposer = subsetExposer;
        }

        /// <summary>
        /// Prepends parent names up to the root, joined with '/': entity c under b under a gives
        /// a/b/c.
        /// </summary>
        private string GetPath(EntityData template)
        {
            string path = template.Name;

            while ((template = template.Parent) != null)
            {
                path = string.Format("{0}/{1}", template.Name, path);
            }

            return path;
        }


        /// <summary>
        /// Fetches the record for an entity and name, creating it if absent. A null entity selects
        /// uncaughtSubsets. The short-circuit in the condition keeps a null key out of
        /// subsets.TryGetValue, where Dictionary would throw. A non-null entity without records
        /// first gets a new inner dictionary.
        /// </summary>
        private EntitySubset GetSubset(EntityData entity, String subsetName)
        {

            Dictionary<string, EntitySubset> entitySubsets = null;

            if (entity == null )
            {
                entitySubsets = uncaughtSubsets;
            }

            EntitySubset exposerSubset;

            if (entitySubsets != null || subsets.TryGetValue( entity, out entitySubsets))
            {
                if( entitySubsets.TryGetValue(subsetName, out exposerSubset))
                {
                    return exposerSubset;
                }
            }
            else
            {
                entitySubsets = new Dictionary<string, EntitySubset>();
                subsets.Add(entity, entitySubsets);
            }

            exposerSubset = new EntitySubset();
            exposerSubset.entity = entity;
            exposerSubset.subsetName = subsetName;
            entitySubsets.Add(subsetName, exposerSubset);

            return exposerSubset;
        }

        /// <summary>
        /// Only grows the list up to size; existing slots are kept for reuse.
        /// </summary>
        private void InitializeSubsetCache(int size)
        {
            while (subsetDataCache.Count < size)
            {
                subsetDataCache.Add(new EntitySubsetData2());
            }
        }
        /// <summary>
        /// Merges the plain and '+'-prefixed keys of each type's attribute overrides into one list
        /// per attribute. A null type entry gets empty lists. Every key of entityTypes receives an
        /// entry, which GetEntitySubsetData2 relies on.
        /// </summary>
        private void InitializeTypesSubsetCache()
        {
            typesSubsetDataCache = new Dictionary<ResourceID, EntitySubsetData2>();
            foreach (var pair in this.entityTypes)
            {
                var entitySubsetData = new EntitySubsetData2();

                G2Debug.Assert(this.entityTypes.ContainsKey(pair.Key));

                EntityType template = this.entityTypes[pair.Key];
                if (template != null)
                {
                    foreach (string subsetName in template.AttributeOverrides["BELONGS_TO_SUBSET"])
                    {
                        entitySubsetData.belongsTo.Add(subsetName);
                    }
                    foreach (string subsetName in template.AttributeOverrides["+BELONGS_TO_SUBSET"])
                    {
                        entitySubsetData.belongsTo.Add(subsetName);
                    }

                    foreach (string subsetName in template.AttributeOverrides["EXPOSES_SUBSET"])
                    {
                        entitySubsetData.exposes.Add(subsetName);
                    }
                    foreach (string subsetName in template.AttributeOverrides["+EXPOSES_SUBSET"])
                    {
                        entitySubsetData.exposes.Add(subsetName);
                    }

                    foreach (string subsetName in template.AttributeOverrides["EXPOSES_CHILDSET"])
                    {
                        entitySubsetData.exposesChildSet.Add(subsetName);
                    }
                    foreach (string subsetName in template.AttributeOverrides["+EXPOSES_CHILDSET"])
                    {
                        entitySubsetData.exposesChildSet.Add(subsetName);
                    }
                }

                typesSubsetDataCache.Add(pair.Key, entitySubsetData);
            }
        }

        /// <summary>
        /// An entity without instance attributes gets the shared object for its type, so callers
        /// must not change the returned lists. Otherwise the slot for the current depth is cleared
        /// and refilled; it stays valid only until another entity at that depth is read. Outside
        /// the walk the depth is 0, so slot 0 is used.
        /// </summary>
        public EntitySubsetData2 GetEntitySubsetData2(EntityData entity)
        {
            if (entity.GetNumInstanceAttributes() == 0)
            {
                // If this object doesn't have any instance attributes, then the ones that come
                //  from the type are correct. 
                G2Debug.Assert(typesSubsetDataCache.ContainsKey(entity.TypeResource));
                return typesSubsetDataCache[entity.TypeResource];
            }
            else
            {
                var entitySubsetData = subsetDataCache[recurseDepth];
                entitySubsetData.belongsTo.Clear();
                entitySubsetData.exposes.Clear();
                entitySubsetData.exposesChildSet.Clear();

                G2Debug.Assert(this.entityTypes.ContainsKey(entity.TypeResource));

                EntityType template = this.entityTypes[entity.TypeResource];
                if (template != null)
                {
                    entity.GetAttributeValues(template, "BELONGS_TO_SUBSET", entitySubsetData.belongsTo);
                    entity.GetAttributeValues(template, "EXPOSES_SUBSET", entitySubsetData.exposes);
                    entity.GetAttributeValues(template, "EXPOSES_CHILDSET", entitySubsetData.exposesChildSet);
                }
                return entitySubsetData;
            }
        }
        
        private void FindSubsetsRecursive2(EntityData entity, Dictionary<string, Stack<EntityData>> currentExposers)
        {
            // Ensures a slot exists before GetEntitySubsetData2 indexes it. For example, at depth
            // 32 with 32 slots, one more slot is added.
            if (recurseDepth >= subsetDataCache.Count)
                InitializeSubsetCache(recurseDepth+1);

            EntitySubsetData2 entitySubsetData = GetEntitySubsetData2(entity);

            //for each subset this entity exposes, add it to the list of exposed subsets

            Stack<EntityData> exposers;

            // Exposes names are pushed before the belongsTo pass. An entity that both exposes and
            // belongs to the same name therefore finds itself and is skipped by the check below.
            foreach (string subsetName in entitySubsetData.exposes)
            {
                if (!currentExposers.TryGetValue(subsetName, out exposers))
                {
                    exposers = new Stack<EntityData>();
                    currentExposers.Add(subsetName, exposers);
                }
                exposers.Push(entity);
            }

            EntityData exposingEntity;

            foreach (string subsetName in entitySubsetData.belongsTo)
            {
                //find the nearest entity up the tree, which will form the subset with this entity
                exposingEntity = FindSubsetExposer(currentExposers, subsetName);

                // Skipping self-matches keeps an exposer out of its own entities list. When no
                // exposer is found, exposingEntity is null and the member goes to the uncaught
                // records.
                if (exposingEntity != entity)
                {
                    //add current entity to that subset
                    AddEntityToSubset(exposingEntity, subsetName, entity);
                }
            }

            // Childset names are pushed after the belongsTo pass, so only descendants see this
            // entity. Example: parent P exposes childset S and child C belongs to S. C is added to
            // P's S record, while P's own S membership goes to an exposer above P, if any.
            foreach (string subsetName in entitySubsetData.exposesChildSet)
            {
                if (!currentExposers.TryGetValue(subsetName, out exposers))
                {
                    exposers = new Stack<EntityData>();
                    currentExposers.Add(subsetName, exposers);
                }
                exposers.Push(entity);
            }

            //check the subsets on all children
            recurseDepth++;
            // Raising the depth gives each child its own scratch slot, so a child's attribute read
            // cannot overwrite this entity's lists, which are still needed for the pops below.
            foreach (EntityData childEntity in entity.Children)
            {
                FindSubsetsRecursive2(childEntity, currentExposers);
            }
            recurseDepth--;

            // Each push above is undone by exactly one pop, so later siblings never see this
            // entity as an exposer.
            foreach (string subsetName in entitySubsetData.exposesChildSet)
            {
                currentExposers[subsetName].Pop();
            }

            foreach (string subsetName in entitySubsetData.exposes)
            {
                currentExposers[subsetName].Pop();
            }
        }



        #endregion

        #region Private Members
        /// <summary>
        /// Subset attributes per type, shared by all entities that have no instance attributes.
        /// </summary>
        private Dictionary<ResourceID, EntitySubsetData2> typesSubsetDataCache;
        /// <summary>
        /// Scratch objects indexed by recursion depth and reused across siblings.
        /// </summary>
        private List<EntitySubsetData2> subsetDataCache;

        public delegate EntityType GetEntityTypeDelegate(EntityData entity);

        /// <summary>
        /// Current depth of FindSubsetsRecursive2; back to 0 once the walk ends.
        /// </summary>
        private int recurseDepth;

        /// <summary>
        /// Records for members that had no exposer above them, keyed by subset name.
        /// </summary>
        private Dictionary<string, EntitySubset> uncaughtSubsets;

        /// <summary>
        /// Records keyed by entity, then by subset name; both exposers and matched members get
        /// entries here.
        /// </summary>
        private Dictionary<EntityData, Dictionary<string, EntitySubset>> subsets;
        private bool bErrorFound;
        private IErrorContext context;
        private EntityData root;

        Dictionary<ResourceID, EntityType> entityTypes;
        #endregion
    }
}
