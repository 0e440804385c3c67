/*
 * Points item spawners that still use a deprecated token entity at an item repository key entity
 * instead. Fix builds one FixContext per flagged spawner and fills it in stages: the token entity,
 * its token string, the matching repository Item record, and then an existing key sibling. Each
 * stage relies on fields set by the stages before it. Inside one composite command, missing key
 * entities are created next to their tokens, siblings are searched again, and every fully resolved
 * spawner has its old token cleared and its main item key set. FilesToCheckout names the spawner
 * and token files these edits touch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Base.Model.EntityValidation;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.RepositoryMigration.Models;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TypeSystem;

using ResourceID = RENNOTIX.Tools.G2Utility.ResourceID;
using STRING = System.String;
using System.Collections.Concurrent;


namespace RENNOTIX.Editor.RepositoryMigration
{
    /// <summary>
    /// Holds no state of its own, so the shared Instance is enough; all per-run data lives in the
    /// FixContext objects created inside Fix.
    /// </summary>
    public class ItemSpawnerTokenFixer : ISceneIssueFixer
    {
        public static readonly ItemSpawnerTokenFixer Instance = new ItemSpawnerTokenFixer();

        /// <summary>
        /// Entity type of the key entities that ExecuteCreateItemKeyCommands creates.
        /// </summary>
        const string ITEMREPOSITORYKEY_ENTITYTYPE = "[modules:/game.item.moduleinfo?ZItemRepositoryKeyEntity.class].entitytype";
        public const string TOKEN_ID_RESOURCE = "[modules:/game.utils.moduleinfo?ZTokenIDEntity.class].entitytype";
        /// <summary>
        /// Property on key entities that holds the repository record ID. It is written when a key
        /// is created and compared with Record.ID_ when searching for siblings.
        /// </summary>
        const string ITEM_REPOSITORY_ID_PROPERTY_NAME = "m_RepositoryId";

        public bool AppliesTo(SceneIssue issue)
        {
            return issue.Type == IssueType.ItemSpawnerFoundWithOldToken;
        }

        public IEnumerable<SceneIssue> AppliesTo(IEnumerable<SceneIssue> issues)
        {
            // Materialized with ToList so callers can enumerate the result more than once without
            // filtering again.
            return (issues.Where(AppliesTo)).ToList();
        }

        public void Fix(RENNOTIX.Tools.Editor.Model.Scene scene, IEnumerable<SceneIssue> issues)
        {
            // Get Spawner entities

            var entities = AppliesTo(issues).Select(i => i.FromEntity).Where(e => e != null);

            // ToList is required: the Fill steps mutate these context objects, and a lazy Select
            // would create fresh, empty contexts on each enumeration.
            List<FixContext> fixContexts = entities.Select(spawnerEntity => new FixContext { spawner = spawnerEntity }).ToList();

            // Order matters: token strings are read from the tokens found first, and the
            // repository lookup below needs those strings.
            FillTokens(fixContexts);
            FillTokenStrings(fixContexts);

            // Empty when the repository file cannot be read, which leaves every context without a
            // record, so no spawner is changed.
            IEnumerable<Record> itemRecords = GetItemRecords();

            FillRepositoryRecordForTokens(fixContexts, GetTokenToRepositoryIdMapping(itemRecords));

            // Finds key entities that already exist beside the token, so only the missing ones are
            // created below.
            FillItemKeySiblings(fixContexts);

            using (var ccs = new CompositeCommandScope("Migrating deprecated item tokens"))
            {
                ExecuteCreateItemKeyCommands(fixContexts);

                // The newly created items and siblings are not found by the spawners until they are refreshed
                FillItemKeySiblings(fixContexts);

                // Set the new properties and delete the old one
                foreach (var f in fixContexts)
                {
                    // Only spawners whose whole chain resolved are rewritten; if any piece is
                    // missing, the spawner is left as it was.
                    if (f.token != null && f.tokenString != null && f.repositoryRecord != null && f.itemKey != null)
                    {
                        // Clearing the old token and setting the key reference inside the same
                        // scope groups both edits into the one composite command.
                        CoreEntityCommands.SetProperty(f.spawner, "m_TokenToSpawn", null);

                        var itemEntityReference = new EntityReference(f.itemKey.ID);
                        CoreEntityCommands.SetProperty(f.spawner, "m_rMainItemKey", itemEntityReference);
                    }
                }

                ccs.CommitIfNonEmpty();
            }
        }

        /// <summary>
        /// Creates one key entity for each distinct token/record pair that lacks a sibling key.
        /// Each key goes in the token's parent and brick file, with m_RepositoryId set to the
        /// record's ID_.
        /// </summary>
        void ExecuteCreateItemKeyCommands(IEnumerable<FixContext> fixContexts)
        {
            var resId = new ResourceID(ITEMREPOSITORYKEY_ENTITYTYPE);

            var tokensMissingKeys = TokensWithMissingItemKeySiblings(fixContexts);

            foreach (var tokenMissingKey in tokensMissingKeys)
            {
                var tokenEntity = tokenMissingKey.Item1;
                var repositoryRecord = tokenMissingKey.Item2;

                var commonName = repositoryRecord.GetStringValueOrEmptyString("CommonName");

                // Name example: CommonName "Sword" gives "ItemKey_Sword". An empty CommonName
                // falls back to the token's own name, and the result is then made valid and unique
                // within the parent.
                var entityName = "ItemKey_" + commonName;
                if (commonName.IsNullOrEmpty())
                    entityName = "ItemKey_" + tokenEntity.Name;

                entityName = EntityNaming.GetValidEntityName(entityName);
                entityName = EntityNaming.GetUniqueEntityName(tokenEntity.Parent, entityName);

                var itemKeyEntity = CoreEntityCommands.CreateEntity(
                    tokenEntity.Parent, 
                    resId, 
                    entityName, 
                    new Dictionary<string, object>
                        {
                            {ITEM_REPOSITORY_ID_PROPERTY_NAME, repositoryRecord.ID_}
                        }, 
                    true, 
                    tokenEntity.ContainingBrickFile
                    );

                // Copies the token's graph position, when it has one, so the new key sits at the
                // same spot in the graph. A missing or non-PointD value is skipped.
                var graphPosition = tokenEntity.GetExtraData("GraphLocalPosition", null) as PointD?;

                if (graphPosition != null)
                {
                    CoreEntityCommands.SetExtraData("Setting graph position", itemKeyEntity, "GraphLocalPosition", (PointD)graphPosition);
                }
            }
        }

        /// <summary>
        /// Several spawners can share one token, so pairs are deduplicated here to avoid creating
        /// the same key twice. A context qualifies only when its token, string and record are known
        /// but no key was found.
        /// </summary>
        IEnumerable<Tuple<Entity, Record>> TokensWithMissingItemKeySiblings(IEnumerable<FixContext> fixContexts)
        {
            var result = new Set<Tuple<Entity, Record>>();

            foreach (var f in fixContexts)
            {
                if (f.token != null && f.tokenString != null && f.repositoryRecord != null && f.itemKey == null)
                {
                    var tuple = new Tuple<Entity, Record>(f.token, f.repositoryRecord);

                    // Tuple equality compares both items, so the same token with the same record
                    // is added once.
                    if (!result.Contains(tuple))
                        result.Add(tuple);
                }
            }

            return result;
        }

        IEnumerable<Record> GetItemRecords()
        {
            var repository = GetRepository();

            if (repository == null)
                return new List<Record>();

            // Keeps only records whose master type is Item; tokens are matched against these
            // alone.
            var result = repository.Records.Where(e => e.MasterRecordType == "Item");
            
            return result;
        }

        void FillTokens(IEnumerable<FixContext> fixContexts)
        {
            foreach (var d in fixContexts)
            {
                d.token = GetTokenEntity(d.spawner);
            }
        }

        /// <summary>
        /// For each context still lacking a key, scans the children of the token's parent for a key
        /// entity whose m_RepositoryId equals the record's ID_. The loop does not stop at a match,
        /// so with several matches the last one scanned is kept.
        /// </summary>
        void FillItemKeySiblings(IEnumerable<FixContext> contexts)
        {
            foreach (var d in contexts)
            {
                if (d.itemKey == null && d.token != null && d.repositoryRecord != null)
                {
                    var tokenParent = d.token.Parent;

                    foreach (var token in tokenParent.Children)
                    {
                        if (token.SupportedTypes.Contains("ZItemRepositoryKeyEntity"))
                        {
                            var id = (Guid)token.GetPropertyValue(ITEM_REPOSITORY_ID_PROPERTY_NAME);

                            if (id == d.repositoryRecord.ID_)
                            {
                                d.itemKey = token;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first record per token string wins and later records with the same TokenID are
        /// ignored. Example: records A and B both with TokenID "T" map "T" to A.
        /// </summary>
        Dictionary<String, Record> GetTokenToRepositoryIdMapping(IEnumerable<Record> itemRecords)
        {
            var tokenToRepositoryIdMap = new Dictionary<string, Record>();

            foreach (var record in itemRecords)
            {
                var tokenString = ExtractTokenString(record);

                // NOTICE: We only have entities on the ItemKey entity that references
                // the TokenID and not the other way around
                if (tokenString != null && !tokenToRepositoryIdMap.ContainsKey(tokenString))
                    tokenToRepositoryIdMap.Add(tokenString, record);
            }

            return tokenToRepositoryIdMap;
        }

        /// <summary>
        /// Returns null when the record has no accessible TokenID or its value cannot be read as a
        /// string.
        /// </summary>
        string ExtractTokenString(Record record)
        {
            var tokenProperty = record.AccessProperty("TokenID");

            if (tokenProperty.HasFailed)
                return null;

            var value = tokenProperty.Payload.ValueAsString();

            if (value.HasSucceeded)
                return value.Payload;

            return null;
        }

        /// <summary>
        /// Returns null when the read fails, which GetItemRecords turns into an empty list.
        /// </summary>
        Repository GetRepository()
        {
            var repository = Storage.ReadRepository(RepositoryFilePath);

            if (!repository.HasSucceeded)
                return null;

            return repository.Payload;
        }

        static string RepositoryFilePath
        {
            get { return Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(new RENNOTIX.Tools.G2Utility.ResourceID(@"assembly:/Repository/Pro.rep")); }
        }

        void FillTokenStrings(IEnumerable<FixContext> fixContexts)
        {
            foreach (var d in fixContexts)
            {
                d.tokenString = TokenFixerHelpers.ExtractTokenString(d.token);
            }
        }

        /// <summary>
        /// Contexts with no token string, or with no matching record, keep repositoryRecord null
        /// and are skipped by every later stage.
        /// </summary>
        void FillRepositoryRecordForTokens(IEnumerable<FixContext> fixContexts, Dictionary<string, Record> tokenToRepositoryMapping)
        {
            foreach (var d in fixContexts)
            {
                Record r;

                if (d.tokenString != null && tokenToRepositoryMapping.TryGetValue(d.tokenString, out r))
                {
                    d.repositoryRecord = r;
                }
            }
        }

        /// <summary>
        /// Working state for one spawner. Each field stays null until its stage finds a value, and
        /// later stages test these nulls to decide what to do.
        /// </summary>
        class FixContext
        {
            public Entity spawner;
            public Entity token;
            public string tokenString;
            public Record repositoryRecord;
            public Entity itemKey;
        }

        /// <summary>
        /// Token files are included as well, because new key entities are created in the token's
        /// brick file. ToHashSet removes repeats when entities share a file.
        /// </summary>
        public IEnumerable<EntityFile> FilesToCheckout(IEnumerable<SceneIssue> issues)
        {
            return GetSpawnerAndTokenEntities(issues).Select(e => e.StorageManager).ToHashSet();
        }

        public string GetHeader(int issueCount)
        {
            return issueCount == 1 ? "Fix deprecated item " + " token" :
                "Fix deprecated item " + " tokens" + " (" + issueCount + ")";
        }

        IEnumerable<Entity> GetSpawnerAndTokenEntities(IEnumerable<SceneIssue> issues)
        {
            var spawnerEntities = AppliesTo(issues).Select(i => i.FromEntity).Where(e => e != null);
            // Spawners come first, followed by each distinct token they reference.
            return spawnerEntities.Concat(GetTokenEntities(spawnerEntities));
        }

        IEnumerable<Entity> GetTokenEntities(IEnumerable<Entity> spawnerEntities)
        {
            var set = new Set<Entity>();

            foreach (var sEntity in spawnerEntities)
            {
                var tEntity = GetTokenEntity(sEntity);
                if (tEntity != null && !set.Contains(tEntity))
                {
                    set.Add(tEntity);
                }
            }

            return set.ToList();
        }

        /// <summary>
        /// Returns null for entities that are not item spawners, or whose m_TokenToSpawn is not an
        /// EntityReference (including null). Otherwise the reference is resolved in the spawner's
        /// own scene.
        /// </summary>
        Entity GetTokenEntity(Entity spawnerEntity)
        {
            if (!spawnerEntity.SupportedTypes.Contains("ZItemSpawner"))
            {
                return null;
            }
            var temp = spawnerEntity.GetPropertyValue("m_TokenToSpawn");
            if (temp as EntityReference == null)
                return null;

            var thingg = temp as EntityReference;
            var scene = spawnerEntity.Scene;
            var tokenEntity = scene.FindEntity(thingg.entityID);
            return tokenEntity;
        }
    }
}
