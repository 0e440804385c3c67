/*
 * Compares two captures of objects and their property lists, then lists what differs in this
 * window. Objects are matched by a text identifier taken from an Entity's ID or an EntityFile's
 * ResourceID. Removed objects show their snapshot properties and added objects show their current
 * ones. Objects in both captures show only properties that were added, removed or changed in
 * value. The window follows the current document's scene so that, with sync checked, picking an
 * entry selects that entity; closing unsubscribes.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;

using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.ToolsBase.Model.PluginServices;

#endregion

namespace RENNOTIX.Apps.Editor.View.Debug
{
    public partial class SceneSnapshotDifference
    {
        /// <summary>
        /// Scene of the most recent non-null current document, used to find entities on selection;
        /// cleared on close.
        /// </summary>
        private Scene scene;

        public SceneSnapshotDifference()
        {
            InitializeComponent();
        }

        public SceneSnapshotDifference(Dictionary<object, IEnumerable<PropertyViewModel>> snapshot, Dictionary<object, IEnumerable<PropertyViewModel>> current)
            : this()
        {
            WinFormsUtil.InitializeWpf();

            // Process-wide setting: from here the application ends only on an explicit Shutdown
            // call, not when windows close.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            Loaded += OnLoaded;
            Closed += OnClosed;

            IDOMService service = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            service.CurrentDocumentChanged += OnCurrentDocumentChanged;
            // Called once by hand so the scene comes from the document already open, not only from
            // the next change.
            OnCurrentDocumentChanged(service.CurrentDocument);

            List<SnapshotEntryViewModel> entries = new List<SnapshotEntryViewModel>();

            // The list is bound before filling, but all filling happens in this constructor,
            // before the window loads.
            Entries.ItemsSource = entries;

            // ToDictionary throws if two keys give the same identifier, or if a key is neither
            // Entity nor EntityFile, because GetIdentifier then returns a null key.
            Dictionary<string, object> snapshotIdLookup = snapshot.Keys.ToDictionary(GetIdentifier, o => o);
            Dictionary<string, object> currentIdLookup = current.Keys.ToDictionary(GetIdentifier, o => o);
            
            // Matching is by identifier, not by reference, so an object rebuilt between captures
            // still pairs up. Example: snapshot IDs {1,2} and current {2,3} make 1 removed, 3
            // added and 2 compared.
            var removedIDs = snapshotIdLookup.Keys.Except(currentIdLookup.Keys).Select(k => snapshotIdLookup[k]);
            foreach (var o in removedIDs)
            {
                IEnumerable<PropertyViewModel> properties = snapshot[o];

                SnapshotEntryViewModel snapshotEntryViewModel = new SnapshotEntryViewModel(o, wasRemoved: true, wasAdded: false, propertiesChanged: false);
                snapshotEntryViewModel.Properties.AddRange(properties.Select(CreateSnapshotPropertyDifference));

                entries.Add(snapshotEntryViewModel);
            }

            var addedIDs = currentIdLookup.Keys.Except(snapshotIdLookup.Keys).Select(k => currentIdLookup[k]);
            foreach (var o in addedIDs)
            {
                IEnumerable<PropertyViewModel> properties = current[o];

                SnapshotEntryViewModel snapshotEntryViewModel = new SnapshotEntryViewModel(o, wasRemoved: false, wasAdded: true, propertiesChanged: false);
                snapshotEntryViewModel.Properties.AddRange(properties.Select(CreateCurrentPropertyDifference));

                entries.Add(snapshotEntryViewModel);
            }
            
            var commonIDs = snapshotIdLookup.Keys.Intersect(currentIdLookup.Keys).Select(k => snapshotIdLookup[k]);
            foreach (var o in commonIDs)
            {
                // The snapshot lookup gives back o itself; the current lookup gives the current
                // object with the same identifier. The hash sets drop duplicate property models.
                var snapshotEntry = snapshot[snapshotIdLookup[GetIdentifier(o)]].ToHashSet();
                var currentEntry = current[currentIdLookup[GetIdentifier(o)]].ToHashSet();

                SnapshotEntryViewModel snapshotEntryViewModel = new SnapshotEntryViewModel(o, wasRemoved: false, wasAdded: false, propertiesChanged: true);

                var snapshotEntryPropertyNames = snapshotEntry.Select(p => p.Name).ToHashSet();
                var currentEntryPropertyNames = currentEntry.Select(p => p.Name).ToHashSet();
                var snapshotRemovedPropertyNames = snapshotEntryPropertyNames.Except(currentEntryPropertyNames);
                // Single throws if one entry holds two properties with the same name.
                snapshotEntryViewModel.Properties.AddRange(snapshotRemovedPropertyNames.Select(n => CreateSnapshotPropertyDifference(snapshotEntry.Single(p => p.Name == n))));
                var currentAddedPropertyNames = currentEntryPropertyNames.Except(snapshotEntryPropertyNames);
                snapshotEntryViewModel.Properties.AddRange(currentAddedPropertyNames.Select(n => CreateCurrentPropertyDifference(currentEntry.Single(p => p.Name == n))));
                var commonPropertyNames = snapshotEntryPropertyNames.Intersect(currentEntryPropertyNames);
                foreach (var propertyName in commonPropertyNames)
                {
                    var snapshotProperty = snapshotEntry.Single(p => p.Name == propertyName);
                    var currentProperty = currentEntry.Single(p => p.Name == propertyName);

                    // Properties with equal values are left out, so only real changes are listed.
                    if (snapshotProperty.Value != currentProperty.Value)
                    {
                        snapshotEntryViewModel.Properties.Add(CreatePropertyDifference(snapshotProperty, currentProperty));
                    }
                }

                // Shared objects with no differing properties add no entry, so an empty list means
                // the captures match.
                if (!snapshotEntryViewModel.Properties.IsEmpty())
                {
                    entries.Add(snapshotEntryViewModel);
                }
            }
        }

        /// <summary>
        /// Entity is tested first. Any other type trips a debug failure and yields null.
        /// </summary>
        private static string GetIdentifier(object o)
        {
            Entity e = o as Entity;
            if (e != null)
            {
                return e.ID.ToString();
            }

            EntityFile f = o as EntityFile;
            if (f != null)
            {
                return f.ResourceID.ToString();
            }

            G2Debug.Fail("Not an Entity or EntityFile");
            return null;
        }

        #region Event handling

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Entries were all added in the constructor, so an empty source here means there is
            // nothing to show.
            if (Entries.ItemsSource.IsEmpty())
            {
                MessageBox.Show("No differences found");
                Close();
            }
        }

        private void OnClosed(object sender, EventArgs eventArgs)
        {
            IDOMService service = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            // Unsubscribing stops the long-lived service from calling into, and holding on to,
            // this closed window.
            service.CurrentDocumentChanged -= OnCurrentDocumentChanged;

            scene = null;
        }

        private void OnCurrentDocumentChanged(IEntityDocument newCurrentDocument)
        {
            // A null document keeps the previous scene rather than clearing it.
            if (newCurrentDocument!=null)
            {
                this.scene = newCurrentDocument.SceneEntity;
            }
        }

        #endregion

        #region Property model creation

        /// <summary>
        /// Snapshot-side difference: only the first name and value pair is filled.
        /// </summary>
        private PropertyDifferenceViewModel CreateSnapshotPropertyDifference(PropertyViewModel propertyViewModel)
        {
            return new PropertyDifferenceViewModel(propertyViewModel.Name, propertyViewModel.Value);
        }

        private PropertyDifferenceViewModel CreateCurrentPropertyDifference(PropertyViewModel propertyViewModel)
        {
            // Current-side difference: nulls for the snapshot pair, then the current name and
            // value.
            return new PropertyDifferenceViewModel(null, null, propertyViewModel.Name, propertyViewModel.Value);
        }

        private PropertyDifferenceViewModel CreatePropertyDifference(PropertyViewModel propertyViewModelSnapshot, PropertyViewModel propertyViewModelCurrent)
        {
            // The name is given once, on the snapshot side; both values are passed so old and new
            // show together.
            return new PropertyDifferenceViewModel(propertyViewModelSnapshot.Name, propertyViewModelSnapshot.Value, null, propertyViewModelCurrent.Value);
        }

        #endregion

        private void Entry_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared on every selection change, so deselecting leaves the pane empty.
            Properties.Items.Clear();

            SnapshotEntryViewModel entry = Entries.SelectedItem as SnapshotEntryViewModel;
            if (entry != null)
            {
                Properties.Items.AddRange(entry.Properties);

                if (this.scene != null)
                {
                    // Reading IsChecked.Value needs the checkbox to be checked or unchecked, not
                    // indeterminate. Only entity entries are looked up in the scene.
                    if (SyncWithSceneTree.IsChecked.Value && entry.IsEntity)
                    {
                        // The lookup is by ID in the current scene. An entity that is no longer
                        // there, such as a removed one, is not found and plays the beep instead.
                        Entity entity = scene.FindEntity(entry.Id);
                        if (entity != null)
                        {
                            SelectionManager.Instance.SetActiveSelection(new[] {
                                entity
                            });
                        }
                        else
                        {
                            SystemSounds.Beep.Play();
                        }
                    }
                }
            }
        }
    }
}
