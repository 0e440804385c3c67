/*
 * Chooses a cell DataTemplate from a property's value type and from whether it holds a set of
 * values. Callers assign the template properties, and two dictionaries map each supported Type to
 * a lambda that reads the matching template property. SelectTemplate routes
 * MasterPropertyViewModel and IProperty items through the same lookup and returns StringTemplate
 * for anything else.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENNOTIX.Apps.Editor.View.RepositoryDetailView
{
    using System;
    using System.Collections.Generic;
    using Tools.Repository.Core;

    class PropertyTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StringTemplate { get; set; }
        public DataTemplate SetOfStringTemplate { get; set; }
        
        public DataTemplate BoolTemplate { get; set; }
        public DataTemplate SetOfBoolTemplate { get; set; }

        public DataTemplate GuidTemplate { get; set; }
        public DataTemplate SetOfGuidTemplate { get; set; }
        
        public DataTemplate NumberTemplate { get; set; }
        public DataTemplate SetOfNumberTemplate { get; set; }

        public DataTemplate DateTimeTemplate { get; set; }

        public DataTemplate RepositoryIdTemplate { get; set; }

        /// <summary>
        /// These hold lambdas rather than template values because the template properties are
        /// assigned after the constructor runs. Values captured here would still be null, while
        /// each lambda reads the current property at lookup time.
        /// </summary>
        readonly Dictionary<Type, Func<DataTemplate>> DataTemplateFromValue;
        readonly Dictionary<Type, Func<DataTemplate>> DataTemplateFromSetOfValue;

        public PropertyTemplateSelector()
        {
            DataTemplateFromValue = new Dictionary<Type, Func<DataTemplate>>
            {
                {typeof(string),   () => StringTemplate},
                {typeof(bool),     () => BoolTemplate},
                {typeof(Guid),     () => GuidTemplate},
                {typeof(decimal),  () => NumberTemplate},
                {typeof(DateTime), () => DateTimeTemplate}
            };

            // The set dictionary has no DateTime entry, so a set of DateTime values finds no match
            // and gets null.
            DataTemplateFromSetOfValue = new Dictionary<Type, Func<DataTemplate>>
            {
                {typeof(string),   () => SetOfStringTemplate},
                {typeof(bool),     () => SetOfBoolTemplate},
                {typeof(Guid),     () => SetOfGuidTemplate},
                {typeof(decimal),  () => SetOfNumberTemplate}
            };
        }

        public DataTemplate SelectTemplate(object item)
        {
            return SelectTemplate(item, null);
        }

        /// <summary>
        /// MasterPropertyViewModel is tested before IProperty so it takes its own path; a null item
        /// or any other type falls through to StringTemplate.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            MasterPropertyViewModel masterProperty = item as MasterPropertyViewModel;
            if (masterProperty != null)
                return TemplateFromMasterProperty(masterProperty);

            IProperty property = item as IProperty;
            if (property != null)
                return TemplateFromProperty(property);

            return StringTemplate;
        }

        /// <summary>
        /// Example: IsSetOfValues true with ValueType Guid picks the set dictionary and returns
        /// SetOfGuidTemplate.
        /// </summary>
        private DataTemplate TemplateFromMasterProperty(MasterPropertyViewModel property)
        {
            //Get correct dictionary which keys representing the property data type 
            var dataTemplateFromValueType = property.IsSetOfValues ? DataTemplateFromSetOfValue : DataTemplateFromValue;

            return GetValueOrDefault(dataTemplateFromValueType, property.ValueType);
        }

        private DataTemplate TemplateFromProperty(IProperty property)
        {
            //Get correct dictionary which keys representing the property data type 
            var dataTemplateFromValueType = property.IsSetOfValues ? DataTemplateFromSetOfValue : DataTemplateFromValue;

            return GetValueOrDefault(dataTemplateFromValueType, property.ValueType);
        }

        /// <summary>
        /// Keys match by exact Type equality, so an int ValueType finds nothing because only
        /// decimal is registered as a number. A miss returns null instead of throwing.
        /// </summary>
        private static DataTemplate GetValueOrDefault(Dictionary<Type, Func<DataTemplate>> dataTemplateFromValueType, Type valueType)
        {
            Func<DataTemplate> function;
            if (!dataTemplateFromValueType.TryGetValue(valueType, out function))
                return null;
            return function();
        }
    }
}
