using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENNOTIX.Base.Model.EntityValidation;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.ToolsBase.Model.PluginServices;
using JetBrains.Annotations;

namespace RENNOTIX.Editor.EntityReplaceEngine
{
    /// <summary>
    ///     Operation describing an entity replace operation.
    /// </summary>
    public sealed class EntityReplaceOperation
    {

        /// <summary>
        ///     Gets or sets the entity list items.
        /// </summary>
        public IEnumerable<EntityListItem> Items
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the replace target.
        /// </summary>
        public IEntityReplaceTarget ReplaceTarget
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the parameter values.
        /// </summary>
        public IDictionary<string, string> ParameterValues
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets a value inidicating whether the operation is valid, i.e.
        ///     enough data are contained in it to perform the operation.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // An operation with no items or no target can never run.
                if (Items == null || !Items.Any() || ReplaceTarget == null)
                {
                    return false;
                }

                // Only the number of values is checked against the number of parameters; their
                // keys are not compared with the parameter display names.
                var count = ReplaceTarget.Parameters.Count();
                if (count > 0)
                {
                    if (ParameterValues == null
                        || ParameterValues.Count != count)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

    }

    /// <summary>
    ///     Delegate which validates a replace parameter.
    /// </summary>
    public delegate bool EntityReplaceParameterValidator(
        string value,
        out string errorMessage);

    /// <summary>
    ///     Describes a parameter for the replace operation.
    /// </summary>
    public sealed class EntityReplaceParameter
    {

        /// <summary>
        ///     Gets or sets the display name of this parameter.
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the default value for the parameter.
        /// </summary>
        public string DefaultValue
        {
            get;
            set;
        }

        /// <summary>
        ///     A list of values which can be specified.
        /// </summary>
        /// <remarks>
        ///     Defining possible values will cause the UI to render
        ///     a list of values which should be chosen. Otherwise, a
        ///     text box will be rendered, which has autocompletion
        ///     supported via <see cref="DefaultValue"/>.
        /// </remarks>
        public IEnumerable<string> PossibleValues
        {
            get;
            set;
        }

        /// <summary>
        ///     A callback to validate the value of the parameter.
        /// </summary>
        public EntityReplaceParameterValidator Validator
        {
            get;
            set;
        }

    }

    /// <summary>
    ///     Replacing facility for entity properties and names.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         The central interface for property replacement. A replacement target
    ///         must be already registered when an operation with this target occurs.
    ///     </para>
    ///     <para>
    ///         Only those documents which contain the items of an operation are
    ///         loaded into the workspace.
    ///     </para>
    /// </remarks>
    public sealed class EntityReplacer : Singleton<EntityReplacer>
    {

        /// <summary>
        ///     Gets a sequence of registered replace targets.
        /// </summary>
        public IEnumerable<IEntityReplaceTarget> Targets
        {
            get
            {
                return replaceTargets;
            }
        }

        public void Replace(EntityReplaceOperation operation)
        {
            // Callers must pass a valid operation. Replace does not check it any further.
            G2Debug.Require(operation != null && operation.IsValid);

            // Errors left over from an earlier run are cleared first, because AddErrorToItems
            // appends to whatever text an item already holds.
            foreach (var item in operation.Items)
            {
                item.Errors = string.Empty;
            }

            var docIDs = operation.Items.GetMainDocumentResourceIDsFromItems();

            var domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();

            var mainDocID = domService.CurrentDocument != null ? domService.CurrentDocument.MainResource : ResourceID.Empty;
            foreach (var key in docIDs)
            {
                // Document IDs are compared through the workspace and not with Equals, so the open
                // scene is recognised even when the stored ID is written differently.
                if (DisposableSingleton<Workspace>.Instance.DocumentIDEquals(key, mainDocID))
                {
                    using (var scope = new CompositeCommandScope("Replace operation: " + operation.ReplaceTarget.DisplayName))
                    {
                        // Only the open document is changed here, inside an undo scope that is
                        // committed only when the target reports a change, so a replace that
                        // changes nothing leaves no undo entry.
                        var doc = domService.CurrentDocument;
                        var items = operation.Items.GetItemsInDocument(doc.MainResource);
                        if (operation.ReplaceTarget.Replace(operation, doc, items))
                        {
                            scope.Commit();
                        }
                    }
                }
                else
                {
                    // Other documents go through load, load-time validation and execute. Failing
                    // any step records an error on that document's items, and the loop moves on to
                    // the next document.
                    using (var op = new LoadEntityDocumentOperation(null))
                    {
                        if (!op.Prepare(key))
                        {
                            AddErrorToItems(operation, key, new ErrorMessage("Document could not be loaded, and was skipped.",
                                                                             key.AsOrigin()));
                            continue;
                        }


                        var op2 = new ValidationRunner(
                            op.Scene,
                            key,
                            RuleDatabase.LoadTimeRules,
                            Singleton<EntityTypeManager>.Instance.LoadEntityTypes,
                            TypeInfoManager.GetDynamicType);
                        var errorContext = new CollectionErrorMessageContext(key.AsOrigin());
                        // A document that fails the load-time rules is not changed, so it is never
                        // saved back in a broken state. Its validation messages are attached to
                        // the item error.
                        if (!op2.IsValid(errorContext))
                        {
                            AddErrorToItems(operation, key, new ErrorMessage("Document contains errors, and was skipped.",
                                                                             key.AsOrigin(),
                                                                             Severity.Error,
                                                                             errorContext.ErrorMessages.ToList()));
                            continue;
                        }

                        using (var doc = op.Execute())
                        {
                            if (doc == null)
                            {
                                AddErrorToItems(operation, key, new ErrorMessage("Document could not be opened, and was skipped.",
                                                                                 key.AsOrigin()));
                                continue;
                            }
                            var items = operation.Items.GetItemsInDocument(doc.MainResource);
                            if (operation.ReplaceTarget.Replace(operation, doc, items))
                            {
                                // Only files that hold at least one selected item are marked as
                                // modified, so the save writes just those files.
                                var modifiedResourceIds = items.Select(item => item.StoredInResourceID).ToHashSet();
                                var modifiedFiles = doc.AllFiles.Where(file => modifiedResourceIds.Contains(file.ResourceID));
                                foreach (EntityFile file in modifiedFiles)
                                {
                                    file.SetModified(true);
                                }
                                var commitResult = doc.SaveToResource(key);
                                if (commitResult.HasFailed)
                                {
                                    AddErrorToItems(operation, key, new ErrorMessage("Document changes could not be saved.",
                                                                                     key.AsOrigin()));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends the message as a new line to every item in that document, after any error the
        /// item already has.
        /// </summary>
        private static void AddErrorToItems(
            EntityReplaceOperation operation,
            ResourceID docID,
            ErrorMessage errorMessage)
        {
            var items = operation.Items.GetItemsInDocument(docID);
            foreach (var item in items)
            {
                var errorsStr = new StringWriter();
                if (item.HasErrors)
                {
                    errorsStr.WriteLine(item.Errors);
                }
                errorsStr.WriteLine(errorMessage.ToString(FormatFlags.None));
                item.Errors = errorsStr.ToString();
            }
        }

        private void RegisterReplaceTarget(IEntityReplaceTarget target)
        {
            G2Debug.Assert(target != null, "ReplaceTarget can not be null");
            replaceTargets.Add(target);
        }

        private void RegisterStandardTargets()
        {
            RegisterReplaceTarget(Singleton<EntityNameReplaceTarget>.Instance);
            RegisterReplaceTarget(Singleton<EntityTypeReplaceTarget>.Instance);
            RegisterReplaceTarget(Singleton<EntityPropertyValueReplaceTarget>.Instance);
        }

        private readonly List<IEntityReplaceTarget> replaceTargets = new List<IEntityReplaceTarget>();

        [UsedImplicitly]
        private EntityReplacer()
        {
            RegisterStandardTargets();
        }

    }
}
