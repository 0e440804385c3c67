using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

using RENNOTIX.Animation.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Windows.MVVM;
using RENNOTIX.Windows.Undo;
using MetaDB;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    /// <summary>
    /// The top-level view model for an animation set document.
    /// </summary>
    public class AnimationSetDocumentViewModel : DocumentViewModelBase
    {
        // Imported fields.
        [Import]
        private AnimationModelService _modelService = null;
        [Import]
        private ApplicationService _applicationService = null;

        // Common fields.
        private int _activeTabIndex;
        private AnimationSet _model;
        private List<string> _rigExtensions;

        // Definitions fields.
        private AnimationSetDefinitionsViewModel _definitions;

        // Variations fields.
        private AnimationSetVariationsViewModel _hierarchy;
        private string _entryFilter = "";
        private AnimationSetVariationDetailsViewModel _selected;
        
        /// <summary>
        /// Creates a new instance of the <see cref="AnimationSetDocumentViewModel"/> class.
        /// </summary>
        public AnimationSetDocumentViewModel()
            : base(true)
        {
            // Only these two exact spellings are listed, so code comparing against this list
            // accepts "XML" and "xml" but no other casing.
            _rigExtensions = new List<string>() { "XML", "xml" };

            // The handler is registered once per document instance; OnCheckAnimationSet itself
            // ignores the message for views that are not primary.
            RegisterMessageHandler("CheckAnimationSet", OnCheckAnimationSet);
        }

        /// <summary>
        /// Initializes a new document that is being created by using the specified title.
        /// </summary>
        /// <param name="title"> The initial title to use. </param>
        public override void Initialize(string title)
        {
            // The model must be assigned before InitializeViewModel, because the variations tree
            // reads Model.DefaultVariation in its constructor.
            _model = _modelService.CreateAnimationSet();
            Title = title;

            InitializeViewModel();
        }

        /// <summary>
        /// Deserializes the document from the specified path.
        /// </summary>
        /// <param name="path"> The path to load this document from. </param>
        /// <remarks> This function also changes the <see cref="DocumentViewModelBase.Title"/> property. </remarks>
        public override void Deserialize(string path)
        {
            // If deserialization throws, the steps below are skipped, so Path and Title keep their
            // previous values.
            _model = _modelService.DeserializeAnimationSet(path);

            InitializeViewModel();

            // Path is set only after the model and child view models are built, and Title is
            // derived from it. For example, a path ending in "Hero.xml" gives the title
            // "Hero.xml".
            Path = path;
            Title = System.IO.Path.GetFileName(Path);
        }

        /// <summary>
        /// Serializes the document to the specified path.
        /// </summary>
        /// <param name="s"> The stream to save this document. </param>
        public override void Serialize(Stream s)
        {
            _modelService.SerializeAnimationSet(_model, s);
        }

        /// <summary>
        /// Initializes all child view models.
        /// </summary>
        private void InitializeViewModel()
        {
            _definitions = new AnimationSetDefinitionsViewModel(this);
            _hierarchy = new AnimationSetVariationsViewModel(this);
            // Selection changes in the tree rebuild the details view model through this handler.
            _hierarchy.PropertyChanged += OnVariationsPropertyChanged;

            // The handler is attached only after the tree is constructed, so this call syncs
            // SelectedVariation with the tree's initial selection.
            UpdateSelectedVariation();
        }

        /// <summary>
        /// Gets and sets which tab is active.
        /// </summary>
        public int ActiveTabIndex
        {
            get { return _activeTabIndex; }
            set { SetPropertyInternal(ref _activeTabIndex, value); }
        }

        /// <summary>
        /// Gets the animation set model object.
        /// </summary>
        public AnimationSet Model
        {
            get { return _model; }
        }

        /// <summary>
        /// Gets the list of file extensions that are supported for rigs.
        /// </summary>
        public List<string> RigExtensions
        {
            get { return _rigExtensions; }
        }

        public AnimationSetDefinitionsViewModel Definitions
        {
            get { return _definitions; }
        }

        public AnimationSetVariationsViewModel VariationHierarchy
        {
            get { return _hierarchy; }
        }

        /// <summary>
        /// Gets the currently selected animation set variation and a view model for it.
        /// </summary>
        public AnimationSetVariationDetailsViewModel SelectedVariation
        {
            get { return _selected; }
        }

        /// <summary>
        /// Gets whether or not an entry filter is currently active.
        /// </summary>
        public bool IsEntryFilterActive
        {
            // Only the exact empty string counts as no filter.
            get { return _entryFilter != ""; }
        }

        /// <summary>
        /// Gets and sets the current filter string for animation set entries.
        /// </summary>
        public string EntryFilter
        {
            get { return _entryFilter; }
            set
            {
                // The filter is pushed to the current details view model only when the value
                // changes. A details view model created later gets the filter in
                // UpdateSelectedVariation.
                if (SetPropertyInternal(ref _entryFilter, value))
                {
                    RaisePropertyChanged("IsEntryFilterActive");
                    if (SelectedVariation != null)
                        SelectedVariation.EntryFilter = value;
                }
            }

        }

        /// <summary>
        /// Gets whether or not animation set checking is enabled.
        /// </summary>
        public bool AnimationSetChecking
        {
            // This is false when the application service import is absent.
            get { return _applicationService != null && _applicationService.UserSettings.AnimationSetChecking; }
        }
        
        /// <summary>
        /// Event hander invoked when a property on the variations tree changes.
        /// </summary>
        /// <param name="sender"> The sender of the event. </param>
        /// <param name="e"> Event arguments. </param>
        private void OnVariationsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
                UpdateSelectedVariation();
        }

        /// <summary>
        /// Updates the currently selected animation set variation.
        /// </summary>
        private void UpdateSelectedVariation()
        {
            if (VariationHierarchy.SelectedItem != null)
            {
                // Every selection change builds a fresh details view model for the selected
                // variation.
                _selected = new AnimationSetVariationDetailsViewModel(this, VariationHierarchy.SelectedItem);
                // The document-wide filter is copied over, so the filter text survives a change of
                // selection.
                _selected.EntryFilter = _entryFilter;
            }
            else
            {
                _selected = null;
            }

            // This is raised in both branches, so bindings also see the change to null.
            RaisePropertyChanged("SelectedVariation");
        }

        /// <summary>
        /// Handler invoked when the CheckAnimationSet message is received.
        /// This message should only be sent if the animation set checking feature has been enabled.
        /// </summary>
        /// <param name="msg"> The message, in this case always "CheckAnimationSet". </param>
        /// <param name="data"> The data for this event, unused. </param>
        private void OnCheckAnimationSet(string msg, object data)
        {
            // Do not do anything if this isn't the primary view of this document.
            if (!IsPrimary)
                return;

            // The count is declared outside the try block so the message box can still report it
            // after the cursor is restored.
            int missingCount = 0;

            // The previous override cursor is saved so the finally block can restore it even if
            // the check throws.
            Cursor oldCursor = Mouse.OverrideCursor;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Construct mappings from each AnimationSetEntry to its ResourceIDs.
                List<KeyValuePair<AnimationSetEntry, ResourceID>> entryResources = new List<KeyValuePair<AnimationSetEntry, ResourceID>>();
                List<ResourceID> allResources = new List<ResourceID>();

                // This is a breadth-first walk from the default variation. Taking index 0 and
                // appending children visits each variation once, level by level.
                List<AnimationSetVariation> varsToCheck = new List<AnimationSetVariation>() { Model.DefaultVariation };
                while (varsToCheck.Count > 0)
                {
                    AnimationSetVariation var = varsToCheck[0];
                    varsToCheck.Remove(var);
                    varsToCheck.AddRange(var.Children);

                    foreach (AnimationSetEntry entry in var.Entries)
                    {
                        foreach (ResourceID animRid in entry.Animations)
                        {
                            // The query list is deduplicated so each ID is looked up once.
                            // List.Contains makes this quadratic in the number of distinct IDs.
                            if (!allResources.Contains(animRid))
                                allResources.Add(animRid);

                            // Duplicates are kept here, so two entries referencing the same
                            // missing ID are counted and listed twice.
                            entryResources.Add(new KeyValuePair<AnimationSetEntry, ResourceID>(entry, animRid));
                        }
                    }
                }

                // Perform the check.
                var checkResult = DisposableSingleton<MetaData2>.Instance.GetResourcesWithID(allResources);
                {
                    StringBuilder missingBuilder = new StringBuilder();

                    foreach (KeyValuePair<AnimationSetEntry, ResourceID> pair in entryResources)
                    {
                        // A value of -1 for a resource ID is treated as missing from the asset
                        // database.
                        if (checkResult[pair.Value] == -1)
                        {
                            ++missingCount;

                            // Each missing reference produces one line in the form "variation -
                            // definition - resource".
                            missingBuilder.Append(pair.Key.Variation.Name);
                            missingBuilder.Append(" - ");
                            missingBuilder.Append(pair.Key.Definition.Name);
                            missingBuilder.Append(" - ");
                            missingBuilder.AppendLine(pair.Value.AsString());
                        }
                    }

                    // The clipboard is overwritten on every run, including when the list is empty.
                    Clipboard.SetText(missingBuilder.ToString());
                }
            }
            finally
            {
                // The cursor is restored before the message box, so the dialog does not show the
                // wait cursor.
                Mouse.OverrideCursor = oldCursor;
            }

            // Show message box.
            MessageBox.Show(
                string.Format("Found {0} missing resources.\nThe complete list has been copied to your clipboard and can be pasted into any text editor.", missingCount),
                "Animation Set Checker",
                MessageBoxButton.OK);
        }
    }
}
