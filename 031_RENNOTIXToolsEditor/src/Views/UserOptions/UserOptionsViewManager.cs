/*
 * Registers a dock window factory under DockKey; each window built by it edits user options in a
 * PropertyGrid. The window fetches an IPropertyValueCache from the manager and wraps it in
 * OptionsDescriptor, which turns each property name of the cache into an OptionDescriptor whose
 * get and set go to the cache's indexer. Edits stay in the cache until Apply calls Commit. After
 * any commit or reload the window fetches a new cache and rebuilds the grid.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Apps.Editor.Model.UserOptions;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Docking;

namespace RENNOTIX.Apps.Editor.View.UserOptions
{
    /// <summary>
    /// Registers the "User Options" dock window: a property grid over a snapshot of every
    /// exposed user option; Apply writes the snapshot back to the owners.
    /// </summary>
    public sealed class UserOptionsViewManager : IDisposable
    {
        public const string DockKey = "DockKey_UserOptionsView";

        private readonly UserOptionsManager userOptionsManager;

        public UserOptionsViewManager(IPanelService panelService, UserOptionsManager userOptionsManager)
        {
            this.userOptionsManager = userOptionsManager;
            // The panel service calls this lambda to build the window, and every view it builds
            // shares the one manager.
            panelService.RegisterDockWindow(() => new UserOptionsView(this.userOptionsManager), DockKey);
        }

        /// <summary>
        /// Nothing is released here, and the dock window registration made in the constructor stays
        /// in place.
        /// </summary>
        public void Dispose()
        {
        }

        private sealed class UserOptionsView : DockWindow
        {
            private readonly UserOptionsManager manager;
            private readonly PropertyGrid grid;
            private IPropertyValueCache options;

            public UserOptionsView(UserOptionsManager manager)
            {
                this.manager = manager;
                Text = "User Options";
                grid = new PropertyGrid { Dock = DockStyle.Fill };
                var applyButton = new Button { Text = "Apply", Dock = DockStyle.Bottom };
                // Reload right after Commit swaps in a new cache, so the grid shows the values the
                // owners now hold.
                applyButton.Click += (sender, e) => { options.Commit(); Reload(); };
                Controls.Add(grid);
                Controls.Add(applyButton);
                // Loading in the constructor means options is already set before Apply can be
                // clicked.
                Reload();
            }

            public override void OnToolWindowClientAreaVisibleChanged(bool newValue)
            {
                // Each time the window becomes visible the cache is replaced, so edits that were
                // never applied are dropped.
                if (newValue)
                    Reload();
            }

            private void Reload()
            {
                options = manager.GetOptionsAsProperties();
                grid.SelectedObject = new OptionsDescriptor(options);
            }
        }

        private sealed class OptionsDescriptor : CustomTypeDescriptor
        {
            private readonly IPropertyValueCache options;

            public OptionsDescriptor(IPropertyValueCache options)
            {
                this.options = options;
            }

            public override PropertyDescriptorCollection GetProperties()
            {
                // The grid lists whatever names the cache reports, in that order, and each
                // descriptor reads and writes that cache by name.
                return new PropertyDescriptorCollection(options.PropertyNames.Select(name => (PropertyDescriptor)new OptionDescriptor(options, name)).ToArray());
            }

            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                return GetProperties();
            }

            /// <summary>
            /// The descriptor itself is the component handed to GetValue and SetValue, which ignore
            /// it and use the captured cache.
            /// </summary>
            public override object GetPropertyOwner(PropertyDescriptor pd)
            {
                return this;
            }
        }

        private sealed class OptionDescriptor : PropertyDescriptor
        {
            private readonly IPropertyValueCache options;

            public OptionDescriptor(IPropertyValueCache options, string name)
                : base(name, options.GetPropertyAttributes(name).ToArray())
            {
                this.options = options;
            }

            public override Type ComponentType { get { return typeof(OptionsDescriptor); } }
            public override bool IsReadOnly { get { return false; } }
            public override Type PropertyType { get { return options.GetPropertyType(Name); } }
            public override bool CanResetValue(object component) { return false; }
            public override void ResetValue(object component) { }
            public override bool ShouldSerializeValue(object component) { return false; }
            public override object GetValue(object component) { return options[Name]; }
            /// <summary>
            /// Only the cache is changed here; the options' owners see the value after Apply
            /// commits it.
            /// </summary>
            public override void SetValue(object component, object value) { options[Name] = value; }
        }
    }
}
