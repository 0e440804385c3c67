/*
 * Sample name and value pair with a flag telling whether the value is a default; the constructor
 * sets all three.
 */
using System.ComponentModel;

namespace RENNOTIX.Apps.Editor.View.RepositoryDetailView.DesignTimeClasses
{
    internal class Property
    {
        public Property(string name, string value, bool isDefaultValue)
        {
            Name = name;
            Value = value;
            IsDefaultValue = isDefaultValue;
        }

        public string Name { get; set; }
        public string Value { get; set; }
        public bool IsDefaultValue { get; set; }
    }
}
