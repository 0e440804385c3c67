/*
 * Shows the repository's records and templates as two filterable grid sources in a WPF tool
 * window, and keeps the records grid's selection in step with the main selection context. Show
 * points two synchronized collections at the repository's record and master-record sets and
 * subscribes to selection and reload events; Hide undoes both, and Dispose only calls Hide. Each
 * edit of a filter box stores the text and queues a delayed refresh that reapplies a view-model
 * filter built on Util. Util splits the expression into terms and tests each term
 * case-insensitively against string forms of the item's non-default properties plus a few extra
 * strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.WPF.UIUtility;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;

namespace RENNOTIX.Tools.Editor.Views.Repository
{
    /// <summary>Interaction logic for RepositoryContentView.xaml</summary>
    public sealed partial class RepositoryContentView : IWpfToolWindow, IUserCustomizable, INotifyPropertyChanged
    {
        #region Private Data

        /// <summary>
        /// Both expressions start empty, so every item passes until the user types; the text
        /// handlers replace them and the filter lambdas read them.
        /// </summary>
        private string recordsFilterExpression = string.Empty;
        private string templatesFilterExpression = string.Empty;

        private readonly IRepositoryService repository;
        private readonly SelectionContext mainSelectionContext;

        /// <summary>
        /// Identity-mapped mirrors of the repository sets, so the view models are the Record and
        /// MasterRecord objects themselves; Records and Templates expose them for binding.
        /// </summary>
        private readonly SynchronizedObservableCollection<ObservableSet<Record>, Record, Record> records;
        private readonly SynchronizedObservableCollection<ObservableSet<MasterRecord>, MasterRecord, MasterRecord> templates;

        /// <summary>
        /// Each wraps the matching collection's RefreshViewModelFilter with a 300 ms span and is
        /// queued on every filter edit.
        /// </summary>
        private readonly DelayedUpdate delayedRecordsFilterRefresh;
        private readonly DelayedUpdate delayedTemplatesFilterRefresh;

        /// <summary>
        /// Set only while a selection from the main context is pushed into the grid, so the grid's
        /// own SelectionChanged handler does not send it straight back.
        /// </summary>
        private readonly ScopeFlag hasExternalSelectionChange = new ScopeFlag();

        #endregion


        #region Constructors

        public RepositoryContentView()
        {
            // Services are resolved before InitializeComponent so they already exist when the XAML
            // is loaded.
            repository = ServiceManager.Instance.GetServiceInstance<IRepositoryService>();
            mainSelectionContext = Singleton<SelectionManager>.Instance.GetMainSelectionContext();

            InitializeComponent();

            var recordMapper = new ViewModelIdentityMapper<Record>();
            // The lambda reads the field at call time, so a new expression takes effect on the
            // next refresh without rebuilding the filter.
            var recordFilter = new FilterSetup<Record, Record>()
            {
                ViewModelFilter = (@record => Util.MatchRecord(@record, this.recordsFilterExpression))
            };
            this.records = new SynchronizedObservableCollection<ObservableSet<Record>, Record, Record>(recordMapper, recordFilter);
            // Created after the collection because it captures that collection's refresh method.
            this.delayedRecordsFilterRefresh = new DelayedUpdate(this.records.RefreshViewModelFilter, TimeSpan.FromMilliseconds(300));

            var templatesMapper = new ViewModelIdentityMapper<MasterRecord>();
            var templatesFilter = new FilterSetup<MasterRecord, MasterRecord>()
            {
                ViewModelFilter = (template => Util.MatchTemplate(template, this.templatesFilterExpression))
            };
            this.templates = new SynchronizedObservableCollection<ObservableSet<MasterRecord>, MasterRecord, MasterRecord>(templatesMapper, templatesFilter);
            this.delayedTemplatesFilterRefresh = new DelayedUpdate(this.templates.RefreshViewModelFilter, TimeSpan.FromMilliseconds(300));
        }

        #endregion


        #region IWpfToolWindow implementation

        public void Dispose()
        {
            // Unsubscribes and detaches both sources.
            Hide();
        }

        public void LoadSettings(string prefix, IUserSettings settings)
        {
        }

        public void SaveSettings(string prefix, IUserSettings settings)
        {
        }

        public string Title
        {
            get { return "All Records/Templates"; }
        }

        #endregion


        #region Plugin Integration

        public void Show()
        {
            // Sources are bound before subscribing, so a selection or reload event finds the
            // collections populated.
            BindContent();

            mainSelectionContext.SelectionChanged += OnExternalSelectionChange;
            // A reload rebinds both sources to whatever collections the repository exposes
            // afterwards.
            repository.RepositoryReloaded += RepositoryOnRepositoryReloaded;
        }

        public void Hide()
        {
            // Unsubscribing first keeps a reload from rebinding the sources after they are cleared
            // below.
            repository.RepositoryReloaded -= RepositoryOnRepositoryReloaded;
            mainSelectionContext.SelectionChanged -= OnExternalSelectionChange;

            UnbindContent();
        }

        #endregion


        #region DataSource/View Mapping

        private void RepositoryOnRepositoryReloaded()
        {
            BindContent();
        }

        private void BindContent()
        {
            this.records.Source = this.repository.Records;
            this.templates.Source = this.repository.MasterRecords;

            // Lets the XAML bindings resolve the Records and Templates properties on this view.
            DataContext = this;
        }

        private void UnbindContent()
        {
            // Clearing the sources detaches the collections from the repository sets while the
            // window is hidden.
            this.records.Source = null;
            this.templates.Source = null;
        }

        private void QueueRecordsFilterRefresh()
        {
            // InitializeComponent runs before the delayed refresh is created in the constructor,
            // so a TextChanged raised during XAML loading would find this field still null.
            if (this.delayedRecordsFilterRefresh != null)
            {
                this.delayedRecordsFilterRefresh.QueueUpdate();
            }
        }

        private void QueueTemplatesFilterRefresh()
        {
            if (this.delayedTemplatesFilterRefresh != null)
            {
                this.delayedTemplatesFilterRefresh.QueueUpdate();
            }
        }

        #endregion


        #region Dominant enumerations

        public IEnumerable<Record> Records
        {
            get { return this.records; }
        }

        public IEnumerable<MasterRecord> Templates
        {
            get { return this.templates; }
        }

        #endregion


        #region Property Changed

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is given.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion


        #region View logic

        private void OnExternalSelectionChange(IEnumerable<Type> changedSelectionTypes)
        {
            // Only record selections concern this view; the templates grid is not kept in step.
            if (!changedSelectionTypes.Contains(typeof(Record)))
            {
                // Bail out early on irrelevant changes.
                return;
            }

            // The flag stays set until the using block ends, covering the SelectionChanged that
            // SetSelectedItems raises on the grid.
            using (this.hasExternalSelectionChange.Set())
            {
                var newSelection = Singleton<SelectionManager>.Instance.GetMainSelection<Record>();
                RecordsGrid.SetSelectedItems(newSelection);
            }
        }

        private void RecordsGrid_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs selectionChangedEventArgs)
        {
            if (this.hasExternalSelectionChange)
            {
                return;
            }

            // Only Record items from the grid are published as the main selection.
            mainSelectionContext.SetSelection(RecordsGrid.SelectedItems.OfType<Record>());
        }

        #endregion


        #region Event Handlers: Filtering

        /// <summary>
        /// Same test as the records collection's view-model filter, against the current expression.
        /// </summary>
        private bool FilterRecords(Record record)
        {
            return Util.MatchRecord(record, this.recordsFilterExpression);
        }

        private bool FilterTemplates(MasterRecord template)
        {
            return Util.MatchTemplate(template, this.templatesFilterExpression);
        }

        private void RecordsFilterExpression_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Stores the new text atomically; the refresh then runs on the delayed update.
            Interlocked.Exchange(ref this.recordsFilterExpression, RecordsFilterTextBox.Text);
            QueueRecordsFilterRefresh();
        }
        
        private void RecordsClearAllFilters_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting Text also raises TextChanged, which stores the empty expression and queues a
            // refresh of its own.
            RecordsFilterTextBox.Text = string.Empty;
            QueueRecordsFilterRefresh();
        }

        private void TemplatesFilterExpression_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Interlocked.Exchange(ref this.templatesFilterExpression, TemplatesFilterTextBox.Text);
            QueueTemplatesFilterRefresh();
        }

        private void TemplatesClearAllFilters_OnClick(object sender, RoutedEventArgs e)
        {
            TemplatesFilterTextBox.Text = string.Empty;
            QueueTemplatesFilterRefresh();
        }

        #endregion


        private void RecordsGrid_OnCopyingRowClipboardContent(object sender, System.Windows.Controls.DataGridRowClipboardEventArgs e)
        {
            // Limits the copied clipboard content to the current cell rather than the whole row.
            RENNOTIX.Tools.WPF.UIUtility.Util.Grid_LeaveOnlyCurrentCellCopyPasteData(sender, e);
        }
    }

    internal static class Util
    {
        #region Private Data

        /// <summary>
        /// Terms split only on space, tab and newline, so a carriage return stays inside a term.
        /// </summary>
        private static readonly char[] SEPARATORS = new[] { ' ', '\t', '\n' };

        #endregion


        #region Filtering Logic

        public static bool MatchRecord(Record record, string filterExpression)
        {
            // A blank expression, as judged by IsNullOrWhiteSpace, matches every record.
            if (filterExpression.IsNullOrWhiteSpace())
            {
                return true;
            }

            // ID and master record type are searched alongside the property values; for example,
            // with ID 12 and type "Vehicle", the filter "12 veh" gives terms "12" and "veh", found
            // in "12" and, ignoring case, in "Vehicle".
            string[] records = new[]
            {
                record.ID_.ToString(),
                record.MasterRecordType
            };

            return MatchPropertyString(filterExpression, record, records);
        }

        public static bool MatchTemplate(MasterRecord masterRecord, string filterExpression)
        {
            if (filterExpression.IsNullOrWhiteSpace())
            {
                return true;
            }

            // The template's name is the only extra string searched besides its properties.
            return MatchPropertyString(filterExpression, masterRecord, masterRecord.Name_.SingleValue());
        }

        private static bool MatchPropertyString(string filterExpression, PropertyHolder holder, IEnumerable<string> additionalProperties)
        {
            // One term per separated word of the expression.
            var matchAgainstAces = filterExpression.Split(SEPARATORS);

            // This query is lazy, so it is enumerated again for each term tested below.
            var allProperties = holder.NonDefaultProperties.SelectMany(PropertyAsStrings).Concat(additionalProperties);
            // For each term, true if it appears, ignoring case, in at least one property string;
            // AllTrue then combines the per-term results.
            var matchResult = matchAgainstAces.Select(exp => allProperties.Any(ps => exp.IsContainedIn(ps, StringComparison.OrdinalIgnoreCase)));
            return matchResult.AllTrue();
        }

        private static IEnumerable<string> PropertyAsStrings(IProperty p)
        {
            // Set-valued properties contribute one string per element.
            if (p.IsSetOfValues)
            {
                // Unpack the collection properly, instead of returning IProperty value collection's ToString.
                return ((IEnumerable)p.Value).Cast<object>().Select(value => value.ToString());
            }

            // Any other value contributes its ToString as a single string.
            return p.Value.ToString().SingleValue();
        }

        private static bool IsContainedIn(this string match, string candidate, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {
            // Asserts that the candidate is not null before searching it.
            G2Debug.AssertNotNull(candidate);
            return candidate.Contains(match, comparison);
        }

        #endregion
    }
}
