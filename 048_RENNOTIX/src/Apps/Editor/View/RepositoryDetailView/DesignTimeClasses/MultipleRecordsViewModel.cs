/*
 * A list of sample records that also carries the group's master properties; the template type and
 * selection count are read from the list itself.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RENNOTIX.Apps.Editor.View.RepositoryDetailView.DesignTimeClasses
{
    internal class MultipleRecordsViewModel : List<SingleRecordViewModel>
    {
        public MultipleRecordsViewModel(IEnumerable<Property> masterProperties)
        {
            MasterProperties = masterProperties;
        }

        /// <summary>
        /// First() throws on an empty list.
        /// </summary>
        public string TemplateType => this.First().TemplateType;
        public IEnumerable<SingleRecordViewModel> Records => this;
        public bool IsMoreThanOneItemSelected => Records.Count() > 1;
        public IEnumerable<Property> MasterProperties { get; set; }
    }
}
