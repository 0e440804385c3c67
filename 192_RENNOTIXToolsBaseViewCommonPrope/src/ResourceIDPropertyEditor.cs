/*
 * Inline editor for ResourceID properties. It takes a typed or dropped source ID, checks it
 * against the type constraints read from the target, and uses CreateResourceID to build the
 * derived ID that is stored. A derived ID is displayed as its source ID. OnValueChanged fills a
 * type drop-down with the extensions allowed for that source, and choosing one rewrites the stored
 * ID's extension. OnTargetChanged must run before any conversion, because it loads typeConstraints
 * and parameters.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Base.Model.EntityValidation;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using PropertyGrid = RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    internal sealed class ResourceIDPropertyEditor : TextualPropertyEditorWithDragAndDrop
    {
        /// <summary>
        /// No drag delegates are given. This class overrides OnDragOver and OnDragDrop directly.
        /// </summary>
        public ResourceIDPropertyEditor() : base(Editing.Writable, Alignment.Right, null, null)
        {
        }

        /// <summary>
        /// Exposes the composite control, not just the text box returned by CreateTextBox, so the
        /// type drop-down is shown too.
        /// </summary>
        public override System.Windows.Forms.Control Control
        {
            get { return editControl; }
        }

        #region IPropertyDragDropHandler
        /// <summary>
        /// The effect starts as None, so a drop is refused unless the property is writable and the
        /// data holds exactly one allowed ResourceID.
        /// </summary>
        public override void OnDragOver(PropertyGrid.IPropertyWrapper target, System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            if (!Target.ReadOnly)
            {
                if (GetDragResourceID(e) != null)
                {
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }

        /// <summary>
        /// The target argument is not used; Target is. The dropped ID goes through
        /// CreateResourceID, so the same extension rules apply as for typed text.
        /// </summary>
        public override void OnDragDrop(PropertyGrid.IPropertyWrapper target, System.Windows.Forms.DragEventArgs e)
        {
            // Transfer to a DnD of ResourceIDs
            ResourceID sourceResourceID = GetDragResourceID(e);
            if (sourceResourceID != null)
            {
                Target.Set(CreateResourceID(sourceResourceID));
            }
        }
        #endregion

        /// <summary>
        /// Returns the inner text box so the base text handling works on it, while Control exposes
        /// the whole composite.
        /// </summary>
        protected override TextBox CreateTextBox()
        {
            // Create custom edit control
            editControl = new ResourceIDPropertyEditorControl();
            editControl.TypeSelected += resIDEditor_TypeSelected;
            return editControl.edText;
        }

        protected override void DisposeTextBox()
        {
            // Disposes the whole composite control, including the text box handed out by
            // CreateTextBox, and clears the field.
            DisposableUtil.DisposeAndNull(ref editControl);
        }

        #region IPropertyDragDropHandler Members

        /// <summary>
        /// Return the source resource path if the drag-and-dropped data is a legal resource ID.
        /// Otherwise, return null.
        /// </summary>
        private ResourceID GetDragResourceID(DragEventArgs dragEventArgs)
        {
            List<ResourceID> resources = dragEventArgs.Data.GetData(typeof(List<ResourceID>)) as List<ResourceID>;
            // Only a single-item list is accepted; dropping several IDs at once yields null.
            if ((resources != null) && (resources.Count == 1))
            {
                ResourceID res = resources[0];
                if (res != null && typeConstraints.IsSourceAllowed(res.Extension))
                {
                    return res;
                }
            }
            return null;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Expects the current value to be a non-empty derived ID. Only its extension is replaced
        /// before the new ID is written back to the target.
        /// </summary>
        void resIDEditor_TypeSelected(string resourceType)
        {
            ResourceID resID = CurrentValue;
            G2Debug.Assert(!resID.IsEmpty);
            G2Debug.Assert(resID.IsDerived);
            // Change to specified extension
            ResourceID newResID = resID.ReplaceExtension(resourceType);
            Target.Set(newResID);
        }
        #endregion

        #region TextualPropertyEditor methods

        /// <summary>
        /// A null or empty ID shows as an empty string. Showing the source of a derived ID means
        /// that committing the text again runs it back through CreateResourceID.
        /// </summary>
        protected override string ConvertValueToString(object value, bool editing)
        {
            ResourceID resID = value as ResourceID;
            if (resID != null && !resID.IsEmpty)
            {
                // Derived IDs show their source ID in the editor
                return resID.IsDerived ? resID.SourceResourceID.ToString() : resID.ToString();
            }
            return "";
        }

        /// <summary>
        /// Surrounding whitespace is ignored. Blank text yields an empty ResourceID, and invalid or
        /// disallowed text throws FormatException.
        /// </summary>
        protected override object ConvertStringToValue(string text)
        {
            text = text.Trim();
            if (text != "")
            {
                // Source ID
                if (!ResourceID.IsValidResourceID(text))
                {
                    throw new System.FormatException();
                }
                ResourceID sourceResourceID = new ResourceID(text);
                // The extension check is skipped when there are no type constraints. Otherwise the
                // source's platform-neutral extension must be an allowed source.
                if (!typeConstraints.IsEmpty && !typeConstraints.IsSourceAllowed(sourceResourceID.PlatformNeutralExtension))
                {
                    throw new System.FormatException();
                }

                return CreateResourceID(sourceResourceID);
            }

            return new ResourceID();
        }

        /// <summary>
        /// Create ResourceID and obey extension constraint. (The source parameter should
        /// be a source ResourceID instance.)
        /// </summary>
        private ResourceID CreateResourceID(ResourceID src)
        {
            // Special case, if no constraints, allow input to be anything
            if (typeConstraints.IsEmpty)
            {
                // With no constraints, a derived ID keeping the source's own extension is built
                // only when parameters are set. Otherwise the source ID is stored as given.
                return parameters != null ? src.CreateDerivedResourceID(src.PlatformNeutralExtension, parameters) : src;
            }

            // Ignore any other extensions input by the user and replace with default extension
            IList<string> destinations = typeConstraints.GetDestinations(src.PlatformNeutralExtension);
            G2Debug.Assert(destinations.Count > 0);
            // The first destination is the default extension for this source, so with several
            // allowed destinations a new value always starts with the first one.
            return src.CreateDerivedResourceID(destinations[0], parameters);
        }

        protected override bool ValidateDuringTyping
        {
            get { return true; }
        }

        #endregion

        #region Event Handlers

        protected override void OnTargetChanged()
        {
            // Reloaded for each target. The out argument always overwrites parameters, so a value
            // from a previous target does not remain.
            typeConstraints = PropertyGridConstraints.GetResourceIDTypeConstraints(Target);

            // Get optional target conversion (e.g. Derived types)
            PropertyWrapperUtil.TryGetParsedConstraintText(Target, "AddResourceIDParameter", out parameters);
        }

        /// <summary>
        /// The menu was built for the last committed value, so it is cleared as soon as the text
        /// changes.
        /// </summary>
        protected override void OnTextChanged()
        {
            // Invalidates types menu
            editControl.SetTypesMenu(null);
        }

        /// <summary>
        /// Rebuilds the type drop-down from the stored value. It is hidden for an empty value, when
        /// there are no constraints, or when the source extension is not allowed.
        /// </summary>
        protected override void OnValueChanged()
        {
            // Update type selector
            ResourceID resID = CurrentValue;
            // Disable the drop-down if any is read-only, but since drop-down is for converting ResourceID types
            // there is nothing needs to be done if the ResourceID is empty.
            editControl.DropdownEnabled = !Target.ReadOnly;
            if (resID.IsEmpty)
            {
                editControl.DropdownVisible = false;
                return;
            }

            if (typeConstraints.IsEmpty)
            {
                editControl.DropdownVisible = false;
                return;
            }

            // Always use source ResourceID when queried for types
            ResourceID sourceResID = resID.IsDerived ? resID.SourceResourceID : resID;
            if (typeConstraints.IsSourceAllowed(sourceResID.PlatformNeutralExtension))
            {
                IList<string> list = typeConstraints.GetDestinations(sourceResID.PlatformNeutralExtension);
                G2Debug.Assert(list.Count > 0);

                editControl.SetTypesMenu(list);
                editControl.Type = resID.PlatformNeutralExtension;

                // Determines if the type menu should be enabled
                editControl.DropdownVisible = (list.Count > 1) || (list[0] != sourceResID.PlatformNeutralExtension);

                // Overridden by only one choice (List always contain the original extension as the first item, so if the
                // count is also 1, it immediately became the only option and ignores any other input!).
                if (list.Count == 1)
                {
                    // With one destination there is nothing to choose, so the drop-down stays
                    // disabled even when it is visible.
                    editControl.DropdownEnabled = false;
                }
            }
            else
            {
                // Not a constrained input, type selector is invisible
                editControl.DropdownVisible = false;
                // Red text marks a stored ID whose source extension is not allowed by the
                // constraints.
                editControl.edText.ForeColor = System.Drawing.Color.Red; // hack
            }
        }

        #endregion

        #region Private section

        /// <summary>
        /// Empty when there is no target, when a multi-selection has differing values, or when null
        /// is stored. A stored value that is not a ResourceID makes the cast throw.
        /// </summary>
        private ResourceID CurrentValue
        {
            get
            {
                if (Target == null || !Target.SingleValue)
                    return ResourceID.Empty;
                ResourceID resID = (ResourceID)Target.Get();
                if (resID == null)
                    return ResourceID.Empty;
                return resID;
            }
        }

        private RENNOTIX.ToolsBase.View.CommonPropertyEditors.ResourceIDPropertyEditorControl editControl;
        private RENNOTIX.Base.Model.EntityValidation.ResourceIDTypeConstraints typeConstraints;
        private string parameters;

        #endregion
    }

    /// <summary>
    /// Offers only the inline ResourceID editor. The external and fly-out paths throw
    /// InvalidOperationException.
    /// </summary>
    public sealed class ResourceIDPropertyEditorFactory : PropertyGrid.IPropertyEditorFactory
    {
        #region IPropertyEditorFactory Members

        public System.Collections.Generic.IEnumerable<System.Type> SupportedTypes
        {
            get { return new System.Type[] { typeof(ResourceID) }; }
        }

        public string Name
        {
            get { return "ResourceID"; }
        }

        public bool SupportsExternalPropertyEditor
        {
            get { return false; }
        }

        public bool SupportsExternalPropertyViewer
        {
            get { return false; }
        }

        public bool SupportsFlyOutPropertyEditor
        {
            get { return false; }
        }

        public void InvokeExternalPropertyEditor(PropertyGrid.IPropertyWrapper target)
        {
            throw new System.InvalidOperationException("This factory does not support external property editor.");
        }

        public void InvokeExternalPropertyViewer(PropertyGrid.IPropertyWrapper target)
        {
            throw new System.InvalidOperationException("This factory does not support external property viewer.");
        }

        public PropertyGrid.IPropertyEditorControl CreateInlinePropertyEditor()
        {
            return new ResourceIDPropertyEditor();
        }

        public PropertyGrid.IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
        {
            throw new System.InvalidOperationException();
        }

        #endregion
    }
}
