/*
 * Tool window control that lists details of the records in the main selection. The constructor
 * fetches the repository service and the main selection context. Show sets the DataContext to the
 * control itself and subscribes to selection changes, Hide undoes both, and Dispose calls Hide.
 * Each relevant selection change rebuilds the observable list of record groups, one per master
 * record type. Each group's DataGrid builds its columns when loaded, and CustomBoundColumn chooses
 * a template per cell.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace RENNOTIX.Tools.Editor.Views.Repository
{
    using RENNOTIX.Apps.Editor.View.RepositoryDetailView;
    using RENNOTIX.Apps.Editor.View.WpfToolWindow;
    using RENNOTIX.Editor.Services;
    using RENNOTIX.Editor.Services.Repository;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Repository.Core;
    using RENNOTIX.Tools.Selection;
    using RENNOTIX.Tools.Trace;
    using RENNOTIX.ToolsBase.Model.PluginServices;
    using RENNOTIX.Tools.WPF.UIUtility;

    /// <summary>
    /// Interaction logic for RepositoryDetailView.xaml
    /// </summary>
    public sealed partial class RepositoryDetailView : UserControl, IWpfToolWindow
    {
        internal const string TRACE_CHANNEL = "RepositoryDetailView";
        readonly ScopeFlag hasExternalSelectionChange = new ScopeFlag();
        /// <summary>
        /// Observable so bound controls see the Clear and each Add during a rebuild; its contents
        /// persist across Hide and Show.
        /// </summary>
        readonly ObservableCollection<MultipleRecordsViewModel> selectedRecords = new ObservableCollection<MultipleRecordsViewModel>();

        readonly IRepositoryService repository;
        readonly SelectionContext mainSelectionContext;

        public RepositoryDetailView()
        {
            IServiceManager serviceManager = ServiceManager.Instance;
            repository = serviceManager.GetServiceInstance<IRepositoryService>();
            mainSelectionContext = Singleton<SelectionManager>.Instance.GetMainSelectionContext();

            InitializeComponent();
        }

        #region IWpfTool Implementation

        public void Dispose()
        {
            Hide();
        }

        /// <summary>
        /// The list is not refreshed here; it shows whatever the last handled selection change
        /// produced until the next one arrives.
        /// </summary>
        public void Show()
        {
            BindContent();
            mainSelectionContext.SelectionChanged += OnExternalSelectionChange;
        }

        public void Hide()
        {
            mainSelectionContext.SelectionChanged -= OnExternalSelectionChange;
            UnbindContent();
        }

        public string Title { get { return "Selected Record/Template Details"; } }

        public void LoadSettings(string prefix, IUserSettings settings)
        { }

        public void SaveSettings(string prefix, IUserSettings settings)
        { }
        
        #endregion

        public ObservableCollection<MultipleRecordsViewModel> SelectedRecords
        {
            get
            {
                return this.selectedRecords;
            }
        }

        private void BindContent()
        {
            DataContext = this;
        }

        private void UnbindContent()
        {
            DataContext = null;
        }

        /// <summary>
        /// Only changes that include the Record type trigger a rebuild. Example: selected records
        /// with master types A, A and B yield two groups, each constructed from the full selection
        /// plus one type.
        /// </summary>
        private void OnExternalSelectionChange(IEnumerable<Type> changedSelectionTypes)
        {
            bool contextRelevant = changedSelectionTypes.Contains(typeof(Record));
            if (!contextRelevant)
                return;

            // The flag's scope covers the whole clear and refill.
            using (hasExternalSelectionChange.Set())
            {
                selectedRecords.Clear();

                var records = Singleton<SelectionManager>.Instance.GetMainSelection<Record>();
                var reocordTypes = records.Select(r => r.MasterRecordType).ToHashSet();
                foreach (var recordType in reocordTypes)
                {
                    var newMultiRecord = new MultipleRecordsViewModel(repository, records, recordType);
                    this.selectedRecords.Add(newMultiRecord);
                }
            }
        }

        #region UI-Callbacks

        /// <summary>
        /// Runs for each DataGrid whose DataContext must be a group view model. The group builds
        /// its columns with the selector stored under the SinglePropertyTemplateSelector resource
        /// key.
        /// </summary>
        private void PropertiesDataGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            var dataGrid = (DataGrid)sender;
            var multipleRecordsViewModel = (MultipleRecordsViewModel)dataGrid.DataContext;
            multipleRecordsViewModel.BindDataGridToProperties(dataGrid, (PropertyTemplateSelector)Resources["SinglePropertyTemplateSelector"]);
        }

        private void PropertiesDataGrid_OnCopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
        {
            Util.Grid_LeaveOnlyCurrentCellCopyPasteData(sender, e);
        }
        #endregion
    }

    /// <summary>
    /// Column whose cells are ContentControls bound to the record's indexed property, with a
    /// template chosen per cell from that property's type.
    /// </summary>
    class CustomBoundColumn : DataGridBoundColumn
    {
        public PropertyTemplateSelector DataTemplateSelector { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // Reuses the column's binding path but sets the row item as Source explicitly; the
            // cast requires the column's Binding to be a plain Binding.
            string path = ((Binding)this.Binding).Path.Path;
            var overriddenBinding = new Binding(path)
            {
                Source = dataItem
            };

            var singleRecordViewModel = (SingleRecordViewModel)dataItem;
            // Indexer paths look like "[Tags]"; trimming the brackets gives "Tags", the name
            // looked up on the record's model.
            string propertyName = path.Trim('[', ']');
            var iproperty = singleRecordViewModel.model.AccessProperty(propertyName);
            Tools.Base.G2Debug.Ensure(iproperty.IsValid);
            
            // The property's payload goes through the IProperty branch of the selector, so its
            // ValueType and IsSetOfValues decide the template.
            var control = new ContentControl
            {
                ContentTemplate = DataTemplateSelector.SelectTemplate(iproperty.Payload)
            };
            control.SetBinding(ContentControl.ContentProperty, overriddenBinding);
            return control;
        }

        /// <summary>
        /// Editing uses the same element as display, so the column has no separate edit control.
        /// </summary>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }
    }
}
