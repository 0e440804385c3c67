/*
 * Renames the entities picked by an entity list to one candidate name, and is one of the targets
 * the replace engine registers. Replace reads the "New name" value from the operation.
 * RenameEntities then looks up each item's entity in the document, asks EntityNaming for a unique
 * name under the entity's parent and applies it. For the document current in the DOM service, the
 * renames go through CoreEntityCommands inside a named composite command scope; for any other
 * document, the entity's Name is set directly.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.EntityReplaceEngine
{
    /// <summary>
    ///     Replace target for entity name.
    /// </summary>
    internal sealed class EntityNameReplaceTarget : Singleton<EntityNameReplaceTarget>, IEntityReplaceTarget
    {

        public string DisplayName
        {
            get
            {
                return "Entity name";
            }
        }

        public IEnumerable<EntityReplaceParameter> Parameters
        {
            get
            {
                return new[]
                {
                    newNameParameter
                };
            }
        }

        /// <summary>
        /// Accepts any values and reports no errors; the check on the new name is the parameter's
        /// own Validator, ValidateNewName.
        /// </summary>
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
            // Text dropped on the parameter becomes its value; any other drag is refused and the
            // value is left empty.
            if (data.GetDataPresent(DataFormats.Text))
            {
                newParamValue = (string)data.GetData(DataFormats.Text);
                return true;
            }
            newParamValue = "";
            return false;
        }

        public bool Replace(
            EntityReplaceOperation operation,
            IEntityDocument document,
            IEnumerable<EntityListItem> items)
        {
            // The key is the parameter's display name, so the dictionary must hold an entry under
            // "New name"; if that key is missing, the indexer throws.
            var newName = operation.ParameterValues[newNameParameter.DisplayName];

            var domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            if (document == domService.CurrentDocument)
            {
                bool ok;
                using (var scope = new CompositeCommandScope("Replacing entity names"))
                {
                    ok = RenameEntities(document, items, true, newName);
                    scope.Commit();
                }
                return ok;
            }
            else
            {
                return RenameEntities(document, items, false, newName);
            }
        }

        private static bool RenameEntities(IEntityDocument document, IEnumerable<EntityListItem> items, bool inCurrentScene, string newNameCandidate)
        {
            var changed = false;
            foreach (var item in items)
            {
                var entity = document.SceneEntity.FindEntity(item.EntityID);
                if (entity != null)
                {
                    // The unique name is worked out relative to the entity's parent, so it may
                    // differ from the candidate. When it equals the current name, the entity is
                    // left alone and does not count as a change.
                    var newName = EntityNaming.GetUniqueEntityName(entity, entity.Parent, newNameCandidate);
                    if (entity.Name != newName)
                    {
                        changed = true;
                        if (inCurrentScene)
                        {
                            CoreEntityCommands.RenameEntity(entity, newName);
                        }
                        else
                        {
                            entity.Name = newName;
                        }
                    }
                }
                else
                {
                    // Overwrites any earlier text in this item's Errors; the loop still goes on
                    // with the remaining items.
                    item.Errors = "Entity not found in the document";
                }
            }
            // True when at least one entity got a new name; false when every item was missing or
            // already carried that name.
            return changed;
        }

        private static bool ValidateNewName(
            string value,
            out string errorMessage)
        {
            if (EntityNaming.IsValidName(value))
            {
                errorMessage = "";
                return true;
            }
            else
            {
                errorMessage = "Invalid entity name";
                return false;
            }
        }

        private EntityNameReplaceTarget()
        {
            newNameParameter = new EntityReplaceParameter
            {
                DisplayName = "New name",
                Validator = ValidateNewName
            };
        }

        private readonly EntityReplaceParameter newNameParameter;
    }
}
