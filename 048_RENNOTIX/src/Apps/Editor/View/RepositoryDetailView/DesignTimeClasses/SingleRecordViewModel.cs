/*
 * One sample record with Name, Hint and Tags slots; the constructor gives every instance the same
 * fixed TemplateType string.
 */
using System;
using System.ComponentModel;

namespace RENNOTIX.Apps.Editor.View.RepositoryDetailView.DesignTimeClasses
{
    internal class SingleRecordViewModel : IBaseRecord
    {
        public string TemplateType { get; set; }

        public SingleRecordViewModel()
        {
            TemplateType = "A Template Type";
        }

        public Property Name { get; set; }
        public Property Hint { get; set; }
        public Property Tags { get; set; }
    }
}
