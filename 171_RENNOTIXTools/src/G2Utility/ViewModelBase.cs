/*
 * Base for view models that relay property changes from a source object as their own
 * PropertyChanged events. A derived class binds a source, either through the constructor or later
 * through BindToSource. It also registers, in static setup, which of its own property names each
 * source property affects. OnPropertyChanged then turns each source notification into zero or more
 * raised events. It uses the mapping, or the RaiseUnmappedProperties switch for names with no
 * mapping.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{

    //__________________________________________________________________________
    //
    public class ViewModelBase<T_DERIVED> : INotifyPropertyChanged, IViewModel
    {
        #region IViewModel...

        //______________________________________________________________________
        //
        /// <summary>
        /// Default response: No
        /// Derived classes MUST override this method such that it correctly determines
        /// if the passed model can be viewed by this implementation of ViewModelBase!
        /// </summary>
        public virtual bool IsViewModelFor<T_MODEL>(T_MODEL model)
        {
            // The base cannot tell which models it views, so it never claims one; IsViewModelFor
            // in ViewModelMapper relies on overrides of this.
            return false;
        }

        #endregion

        #region INotifyPropertyChanged Members...

        //______________________________________________________________________
        //
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Static       ...

        /// <summary>
        /// Static fields of a generic class exist once per closed type, so each
        /// ViewModelBase&lt;T_DERIVED&gt; gets its own mapping, shared by all instances of that
        /// T_DERIVED.
        /// </summary>
        private static readonly MultiMap<string, string> propertyMapping = new MultiMap<string, string>();

        //______________________________________________________________________
        //
        protected static MultiMap<string, string> PropertyMapping
        {
            get { return propertyMapping; }
        }

        //______________________________________________________________________
        //
        protected static bool RaiseUnmappedProperties
        {
            // Defaults to false, so source properties with no mapping are dropped until a derived
            // type turns this on; like the mapping, it is per T_DERIVED.
            get;
            set;
        }

        //______________________________________________________________________
        //
        protected static void AddPropertyMapping(string propertyNameFrom, params string[] mappedPropertyNames)
        {
            // Appends to the list stored under the source name. Example:
            // AddPropertyMapping("Price", "Total", "PriceText") makes a source "Price" change
            // raise "Total" and then "PriceText".
            PropertyMapping[propertyNameFrom].AddRange(mappedPropertyNames);
        }

        #endregion

        #region Construction ...

        //______________________________________________________________________
        //
        protected ViewModelBase()
        {
        }

        //______________________________________________________________________
        //
        protected ViewModelBase(INotifyPropertyChanged source)
        {
            // Subscribing here means every instance built with a source is wired before any
            // derived constructor body runs.
            BindToSource(source);
        }

        //______________________________________________________________________
        //
        protected void BindToSource(INotifyPropertyChanged source)
        {
            G2Debug.AssertNotNull(source);

            // Subscribes OnPropertyChanged to the source through WeakPropertyHandler rather than
            // through a plain += on source.PropertyChanged.
            WeakPropertyHandler.AddHandler(source, OnPropertyChanged);                
        }

        #endregion

        #region Event Handling...

        //______________________________________________________________________
        //
        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A mapped name raises only its listed names; the source name itself is not re-raised
            // unless it is in its own list.
            if (PropertyMapping.ContainsKey(e.PropertyName))
            {
                // there are mapped properties that need update
                foreach (string associatedPropertyName in PropertyMapping[e.PropertyName])
                {
                    RaisePropertyChanged(associatedPropertyName);
                }
            }
                else
            {
                // forward original event only if allowed
                if (RaiseUnmappedProperties)
                {
                    // Forwards the source's name unchanged, so it only helps when this view model
                    // exposes a property with the same name.
                    RaisePropertyChanged(e.PropertyName);
                }
            }
        }

        //______________________________________________________________________
        //
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no argument, CallerMemberName fills in the calling member, so a property setter
            // can call RaisePropertyChanged() for itself.
            RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        //______________________________________________________________________
        //
        protected void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscribers the event field is null and nothing happens.
            PropertyChanged?.Invoke(this, e);
        }

        #endregion
    }
}
