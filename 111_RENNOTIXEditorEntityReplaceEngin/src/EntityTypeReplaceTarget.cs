/*
 * Switches the entity type of every entity picked by an entity list to one type resource. Replace
 * turns the "New type" text into a ResourceID, making it an entitytype derived ID when it is not
 * already derived. ChangeEntityTypes loads that type once through EntityTypeManager and applies it
 * to each entity it finds. In the document current in the DOM service, the change goes through
 * CoreEntityCommands inside a named composite command scope; in other documents, the entity's
 * TypeResource and type object are set directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.EntityReplaceEngine
{
    /// <summary>
    ///     Replace target for entity type.
    /// </summary>
    internal sealed class EntityTypeReplaceTarget : Singleton<EntityTypeReplaceTarget>, IEntityReplaceTarget
    {

        public string DisplayName
        {
            get
            {
                return "Entity type";
            }
        }

        public IEnumerable<EntityReplaceParameter> Parameters
        {
            get
            {
                return new[]
                {
                    newTypeParameter
                };
            }
        }

        public bool ValidateParameters(
            IDictionary<string, string> paramValues,
            out IDictionary<string, string> errors)
        {
            errors = null;
            return true;
        }

        public bool CanDragDataToParameter(
            EntityReplaceParameter parameter,
            IDataObject data,
            out string newParamValue)
        {
            // A drag is never accepted; the out value here is null, which the interface allows.
            newParamValue = null;
            return false;
        }

        public bool Replace(
            EntityReplaceOperation operation,
            IEntityDocument document,
            IEnumerable<EntityListItem> items)
        {
            var newType = operation.ParameterValues[newTypeParameter.DisplayName].AsResourceID();
            if (!newType.IsDerived)
            {
                // A plain resource ID is turned into its derived "entitytype" resource, so the
                // user may name either the base resource or the entitytype itself; ValidateNewType
                // allows exactly these two forms.
                newType = newType.CreateDerivedResourceID("entitytype");
            }

            var domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            if (document == domService.CurrentDocument)
            {
                bool ok;
                using (var scope = new CompositeCommandScope("Replacing entity types"))
                {
                    ok = ChangeEntityTypes(document, items, true, newType);
                    scope.Commit();
                }
                return ok;
            }
            else
            {
                return ChangeEntityTypes(document, items, false, newType);
            }
        }

        private static bool ChangeEntityTypes(IEntityDocument document, IEnumerable<EntityListItem> items, bool inCurrentScene, ResourceID newType)
        {
            var requestedResourceIDs = new Set<ResourceID> { newType };
            // Loaded once before the loop; for documents that are not current, the dictionary is
            // indexed with newType further down.
            var entityTypesByResourceID = Singleton<EntityTypeManager>.Instance.LoadEntityTypes(requestedResourceIDs);

            G2Debug.Assert(entityTypesByResourceID.Count > 0);

            var changed = false;
            foreach (var item in items.ToList())
            {
                var entity = document.SceneEntity.FindEntity(item.EntityID);
                if (entity != null)
                {
                    // Entities already on the new type are skipped and do not count as a change.
                    if (!entity.TypeResource.Equals(newType))
                    {
                        changed = true;
                        if (inCurrentScene)
                        {
                            CoreEntityCommands.ReplaceEntityType(entity, newType);
                        }
                        else
                        {
                            // Sets both the resource ID and the loaded type object, so the two
                            // stay in step when no command is used.
                            entity.TypeResource = newType;
                            entity.SetEntityType(entityTypesByResourceID[newType]);
                        }
                    }
                }
                else
                {
                    // Overwrites any earlier text in the item's Errors, and the loop carries on.
                    item.Errors = "Entity not found in the document";
                }
            }
            return changed;
        }

        private static bool ValidateNewType(
            string value,
            out string errorMessage)
        {
            if (ResourceID.IsValidResourceID(value))
            {
                var resID = value.AsResourceID();
                // A non-derived ID passes because Replace derives the entitytype ID from it; a
                // derived ID must already be an entitytype.
                if (resID.IsDerived && resID.PlatformNeutralExtension != "entitytype")
                {
                    errorMessage = "If the resource is derived, it must be an entitytype resource";
                    return false;
                }
                errorMessage = "";
                return true;
            }
            errorMessage = "Invalid resource ID";
            return false;
        }

        private EntityTypeReplaceTarget()
        {
            newTypeParameter = new EntityReplaceParameter
            {
                DisplayName = "New type",
                Validator = ValidateNewType
            };
        }

        private readonly EntityReplaceParameter newTypeParameter;
    }
}
