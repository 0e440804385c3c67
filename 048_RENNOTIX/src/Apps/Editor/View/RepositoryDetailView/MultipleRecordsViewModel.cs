/*
 * Builds a view model for several repository records shown together. The constructor keeps only
 * the records whose master record type matches the requested template type and wraps each one in a
 * SingleRecordViewModel. It then builds one MasterPropertyViewModel per property of the first kept
 * record, gathering that property from every kept record. BindDataGridToProperties turns these
 * into DataGrid columns: an Id column, then one indexer-bound column per master property.
 * Properties named DateCreated_ or DateModified_ are left out in both steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Views.Repository;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.WPF.UIUtility;

namespace RENNOTIX.Apps.Editor.View.RepositoryDetailView
{
    public class MultipleRecordsViewModel : INotifyPropertyChanged
    {
        #region Constructor
        public MultipleRecordsViewModel(
            IRepositoryService repository,
            IEnumerable<Record> records,
            string templateTypeToSelect)
        {
            G2Debug.AssertNotNull(repository);
            G2Debug.AssertNotNull(records);
            G2Debug.AssertHasValue(templateTypeToSelect);

            this.repository = repository;
            // String == compares ordinally and case-sensitively. If no record matches, the list is
            // empty and no master properties are created.
            this.records = records.Where(r => r.MasterRecordType == templateTypeToSelect)
                                  .Select(r => new SingleRecordViewModel(r))
                                  .ToList();

            SingleRecordViewModel firstSingleRecord = this.records.FirstOrDefault();

            if (firstSingleRecord != null)
            {
                // The first matching record alone decides which properties become columns and in
                // what order.
                CreateMasterProperties(firstSingleRecord.model);
            }

            // An empty property name tells WPF bindings that every property of this object may
            // have changed.
            RaiseAllPropertiesChanged();
        }
        #endregion

        #region Master Properties

        private readonly List<MasterPropertyViewModel> masterProperties = new List<MasterPropertyViewModel>();

        /// <summary>
        /// The set ignores case, so a property named datecreated_ is omitted too.
        /// </summary>
        private static readonly HashSet<string> PROPERTY_NAMES_TO_OMIT = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "DateCreated_", "DateModified_" };

        #endregion

        #region Public Properties

        public int Count
        {
            get { return records.Count; }
        }

        public bool IsMoreThanOneItemSelected
        {
            get { return records.Count > 1; }
        }

        public IEnumerable<SingleRecordViewModel> Records
        {
            get { return records; }
        }

        public IEnumerable<MasterPropertyViewModel> MasterProperties
        {
            get { return this.masterProperties; }
        }

        public string TemplateType
        {
            get
            {
                SingleRecordViewModel result = this.records.FirstOrDefault();
                // An empty record set gives this placeholder text rather than null.
                return (result != null)
                        ? result.model.MasterRecordType
                        : "<Can't get TemplateType on empty set of Records>";
            }
        }

        #endregion

        #region Bind DataGrid

        internal void BindDataGridToProperties(DataGrid dataGrid, PropertyTemplateSelector templateSelector)
        {
            // The Id column always comes first. Its clipboard content binds straight to the row's
            // Id.
            dataGrid.Columns.Add(new DataGridTemplateColumn
            {
                Header = "Id",
                Width = DataGridLength.SizeToCells,
                CellTemplate = templateSelector.RepositoryIdTemplate,
                ClipboardContentBinding = new System.Windows.Data.Binding("Id")
            });

            foreach (MasterPropertyViewModel property in this.MasterProperties)
            {
                if (PROPERTY_NAMES_TO_OMIT.Contains(property.Name))
                {
                    continue;
                }

                // A property named Title gives the path "[Title]", so each row item's indexer
                // resolves the cell value by name.
                string indexerPath = string.Format("[{0}]", property.Name);
                var bindingPath = new System.Windows.Data.Binding(indexerPath);
                
                // The clipboard binding reuses the same indexer path and passes the value through
                // PropertyStringConverter.
                dataGrid.Columns.Add(new CustomBoundColumn
                {
                    Header = property.Name,
                    Binding = bindingPath,
                    DataTemplateSelector = templateSelector,
                    ClipboardContentBinding = new System.Windows.Data.Binding(bindingPath.Path.Path)
                                              {
                                                  Converter = PropertyStringConverter.Instance
                                              }
                });
            }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private Functions

        /// <summary>
        /// Columns follow the first record's data properties (own, then inherited) and keep their order.
        /// </summary>
        private void CreateMasterProperties(PropertyHolder firstRecord)
        {
            foreach (IProperty prop in firstRecord.Properties)
            {
                if (PROPERTY_NAMES_TO_OMIT.Contains(prop.Name))
                {
                    continue;
                }

                var list = new List<IProperty>();
                foreach (SingleRecordViewModel record in records)
                {
                    // A record without this property is skipped, so the list can be shorter than
                    // Count. For example, with three records where one lacks Title, the Title list
                    // holds two properties.
                    Result<IProperty> result = record.model.AccessProperty(prop.Name);

                    if (result.IsValid)
                    {
                        list.Add(result.Payload);
                    }
                }
                masterProperties.Add(new MasterPropertyViewModel(list));
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the delegate to a local means a handler removed after the null check cannot
            // make the call fail.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void RaiseAllPropertiesChanged()
        {
            OnPropertyChanged(string.Empty);
        }

        #endregion

        #region Fields

        private readonly IRepositoryService repository;
        private readonly List<SingleRecordViewModel> records;

        #endregion
    }
}
