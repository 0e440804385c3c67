/*
 * Presents a group of IProperty objects as one editable entry. Reads come from the first property
 * in the group, while a written Value is pushed to every property. The constructor binds the base
 * view model to that first property. For an empty group nothing is bound, and the getters fall
 * back to placeholder text, false, or the string type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Apps.Editor.View.RepositoryDetailView
{
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Repository.Core;

    /// <summary>
    /// A master record works as well as a copy for the property binding between the RENNOTIX.Tools.Repository.Core.IProperty and Dynamic DataGrid Columns.
    /// </summary>
    public class MasterPropertyViewModel : ViewModelBase<IProperty>
    {
        #region Fields
        readonly IEnumerable<IProperty> properties;
        readonly IProperty firstProperty;
        #endregion

        public MasterPropertyViewModel(IEnumerable<IProperty> properties)
        {
            G2Debug.AssertNotNull(properties);

            firstProperty = properties.FirstOrDefault();
            // Binding, mapping and storing the sequence happen only when a first element exists;
            // otherwise the properties field stays null.
            if (firstProperty != null)
            {
                BindToSource(firstProperty);
                this.properties = properties;
                AddPropertyMapping(nameof(Value), nameof(Value));
            }
        }

        public object Value
        {
            get
            {
                if (firstProperty != null)
                    return firstProperty.Value;
                else
                    return "<Property not found on this Record>";
            }
            set
            {
                G2Debug.AssertNotNull(value);

                // The first property is included in the loop, so with three properties a write of
                // "x" makes three Set("x") calls.
                foreach (IProperty child in properties)
                    child.Set(value);
            }
        }

        public string Name
        {
            get
            {
                if (firstProperty != null)
                    return firstProperty.Name;
                else
                    return "<Property not found on this Record>";
            }
        }

        public bool IsSetOfValues
        {
            get { return firstProperty != null && firstProperty.IsSetOfValues; }
        }

        public Type ValueType
        {
            get
            {
                // This string fallback, together with IsSetOfValues returning false, makes
                // PropertyTemplateSelector pick StringTemplate for an empty group.
                if(firstProperty != null)
                    return firstProperty.ValueType;
                else
                    return typeof(string);
            }
        }
    }
}
