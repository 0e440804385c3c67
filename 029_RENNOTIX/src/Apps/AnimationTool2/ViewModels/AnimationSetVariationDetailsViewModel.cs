using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

using RENNOTIX.Animation.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Windows.Data;
using RENNOTIX.Windows.MVVM;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    /// <summary>
    /// View model for an animation set variation.
    /// </summary>
    public class AnimationSetVariationDetailsViewModel : ModelWrapperViewModel<AnimationSetVariation>
    {
        // Entries
        private string _entryFilter;
        private CollectionViewSource _entriesViewSource;
        private ObservableCollection<AnimationSetEntryViewModel> _entries;

        /// <summary>
        /// Creates a new instance of the <see cref="AnimationSetVariationDetailsViewModel"/> class.
        /// </summary>
        /// <param name="owner"> The owner view model. </param>
        /// <param name="model"> The variation model. </param>
        public AnimationSetVariationDetailsViewModel(AnimationSetDocumentViewModel owner, AnimationSetVariation model)
            : base(owner, model)
        {
            // The filter starts as "" rather than null, because IsEntryFilterActive and
            // OnFilterEntry compare against "".
            _entryFilter = "";
        }

        /// <summary>
        /// Gets the owner of this view model as an animation set document.
        /// </summary>
        public AnimationSetDocumentViewModel Owner
        {
            get { return base.Owner as AnimationSetDocumentViewModel; }
        }

        /// <summary>
        /// Gets whether or not an entry filter is currently active.
        /// </summary>
        public bool IsEntryFilterActive
        {
            get { return _entryFilter != ""; }
        }

        /// <summary>
        /// Gets and sets the current filter string.
        /// </summary>
        public string EntryFilter
        {
            get { return _entryFilter; }
            set
            {
                if (SetPropertyInternal(ref _entryFilter, value))
                {
                    RaisePropertyChanged("IsEntryFilterActive");
                    // The view exists only after EntriesView is first read. Until then, the filter
                    // is applied when the view is built.
                    if (_entriesViewSource != null && _entriesViewSource.View != null)
                        _entriesViewSource.View.Refresh();
                }
            }

        }
        
        /// <summary>
        /// Gets a collection view over all entry definitions of this animation set.
        /// </summary>
        public ICollectionView EntriesView
        {
            get
            {
                // The collection and view are built lazily on the first read and reused on later
                // reads.
                if (_entries == null)
                {
                    // Create a dictionary from def -> entry for all entries.
                    Dictionary<AnimationSetEntryDefinition, AnimationSetEntry> lookup
                        = new Dictionary<AnimationSetEntryDefinition,AnimationSetEntry>();

                    // If two entries share a definition, the later one wins.
                    foreach (AnimationSetEntry variationEntry in Model.Entries)
                        lookup[variationEntry.Definition] = variationEntry;

                    // Now create the collection with the lookup dictionary.
                    _entries = new ObservableCollection<AnimationSetEntryViewModel>();
                    // There is one view model per entry definition of the owning set. A definition
                    // without an entry in this variation gets a null model.
                    foreach (AnimationSetEntryDefinition def
                        in ((DetachableModelBase<AnimationSet>)Model).Owner.EntryDefinitions)
                    {
                        AnimationSetEntry model;
                        lookup.TryGetValue(def, out model);
                        AddEntryViewModel(def, model);
                    }

                    // Register for changes to the entries collection.
                    ((System.Collections.Specialized.INotifyCollectionChanged)((DetachableModelBase<AnimationSet>)Model).Owner.EntryDefinitions).CollectionChanged += OnModelEntryDefinitionsCollectionChanged;

                    // The source is assigned only after the collection is fully populated.
                    _entriesViewSource = new AutoRefreshCollectionViewSource();
                    _entriesViewSource.Source = _entries;
                    _entriesViewSource.Filter += OnFilterEntry;
                    // Sorting is by the Name property of the entry view models, so newly appended
                    // items still appear in order.
                    _entriesViewSource.SortDescriptions.Add(
                        new SortDescription("Name", ListSortDirection.Ascending));
                }

                return _entriesViewSource.View;
            }
        }

        /// <summary>
        /// Event handler invoked when filtering entries and a filter it active.
        /// </summary>
        /// <param name="sender"> The sender of this event. </param>
        /// <param name="e"> The argument object containing which item should be filtered or not. </param>
        private void OnFilterEntry(object sender, FilterEventArgs e)
        {
            bool result = true;

            // Only the exact empty string skips filtering.
            if (_entryFilter != "")
            {
                // Split the filter into its words.
                List<string> chunks = new List<string>();

                // The filter is split on single spaces. Empty pieces from repeated spaces are
                // dropped after trimming, so "run  fast" gives the words "run" and "fast".
                string[] arr = _entryFilter.Split(' ');
                foreach (string chunk in arr)
                {
                    string trimmedChunk = chunk.Trim();
                    if (!EnumerableUtil.IsEmpty(trimmedChunk))
                        chunks.Add(trimmedChunk);
                }

                // Analyze each word to determine if the entry matches the filter.
                if (chunks.Count > 0)
                {
                    AnimationSetEntryViewModel entry = (AnimationSetEntryViewModel)e.Item;

                    // All words must appear within one field. For example, "run fast" matches a
                    // name of "RunFast", but not the name "Run" combined with the category "Fast".
                    result = ContainsWord(entry.Definition.Name, chunks);
                    if (!result)
                        result = ContainsWord(entry.SingleAnimation.DisplayName, chunks);
                    if (!result)
                        result = ContainsWord(entry.Definition.Category, chunks);

                    // Remove as selected item if it no longer is visible, because then it can
                    // no longer be selected in the UI.
                    if (!result && entry.IsSelected)
                        entry.IsSelected = false;
                }
            }
            
            e.Accepted = result;
        }

        /// <summary>
        /// Event handler invoked when the animation set definitions collection is changed.
        /// </summary>
        /// <param name="sender"> The collection that changed. </param>
        /// <param name="e"> The arguments object containing which items were added or removed from the collection. </param>
        private void OnModelEntryDefinitionsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // New definitions are appended before removed ones are handled. A replace event
            // supplies both lists.
            if (e.NewItems != null)
            {
                foreach (AnimationSetEntryDefinition def in e.NewItems)
                    AddEntryViewModel(def);
            }

            if (e.OldItems != null)
            {
                foreach (AnimationSetEntryDefinition def in e.OldItems)
                    RemoveEntryViewModel(def);
            }
        }

        /// <summary>
        /// Creates and adds a new animation set view model for the specified definition with
        /// the specified variation entry model.
        /// </summary>
        /// <param name="def"> The entry definition. </param>
        private void AddEntryViewModel(AnimationSetEntryDefinition def)
        {
            // The entry is null when this variation has none for the definition.
            AnimationSetEntry entry = Model.Entries.FirstOrDefault(e => e.Definition == def);
            AnimationSetEntryViewModel entryVM = new AnimationSetEntryViewModel(this, def, entry);
            _entries.Add(entryVM);
        }

        /// <summary>
        /// Creates and adds a new animation set view model for the specified definition with
        /// the specified variation entry model.
        /// </summary>
        /// <param name="def"> The entry definition. </param>
        /// <param name="model"> The entry model. </param>
        private void AddEntryViewModel(AnimationSetEntryDefinition def, AnimationSetEntry model)
        {
            AnimationSetEntryViewModel entryVM = new AnimationSetEntryViewModel(this, def, model);
            _entries.Add(entryVM);
        }

        /// <summary>
        /// Removes an existing view model with the specified definition.
        /// </summary>
        /// <param name="def"> The animation set entry definition. </param>
        private void RemoveEntryViewModel(AnimationSetEntryDefinition def)
        {
            AnimationSetEntryViewModel entryVM = _entries.FirstOrDefault(e => e.Definition == def);
            if (entryVM != null)
            {
                // The wrapper is cleaned up before removal, so it stops listening to its model.
                entryVM.Cleanup();
                _entries.Remove(entryVM);
            }
        }

        /// <summary>
        /// Returns whether or not all specified words are contained in the source string,
        /// case-insensitively.
        /// </summary>
        /// <param name="s"> The source string to search in. </param>
        /// <param name="words"> The words to search for. </param>
        private bool ContainsWord(string s, List<string> words)
        {
            foreach (string word in words)
            {
                // Matching uses the current culture and ignores case. An empty word list matches
                // everything.
                if (s.IndexOf(word, System.StringComparison.CurrentCultureIgnoreCase) == -1)
                    return false;
            }

            return true;
        }
    }
}
