/*
 * Lets code that goes through TypeConverter turn strings into ResourceID values, and turn
 * ResourceID values back into strings or RuntimeResourceID values. Each direction has a capability
 * check and a conversion method. Any conversion these methods do not handle falls through to a
 * NotSupportedException naming the types involved.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace RENNOTIX.Tools.G2Utility {
    public class ResourceIDConverter : TypeConverter {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            if (sourceType==typeof(string))
                return true;
            if (sourceType==typeof(ResourceID))
                return true;
            return false;
        }

        /// <summary>
        /// A string is parsed by the ResourceID constructor, and a ResourceID comes back as the
        /// same instance rather than a copy.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) {
            if (value is string) {
                return new ResourceID((string)value);
            } else if (value is ResourceID) {
                return value;
            }

            throw new NotSupportedException(String.Format("Unable to convert from {0} to ResourceID", value.GetType().Name));
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType) {
            if (destType==typeof(string))
                return true;

            if (destType==typeof(ResourceID))
                return true;
            
            if (destType==typeof(RuntimeResourceID))
                return true;
            return false;
        }
        
        /// <summary>
        /// CanConvertTo reports RuntimeResourceID as a target, but only a ResourceID source reaches
        /// RuntimeResourceID.FromResourceID. Other sources, including a RuntimeResourceID, throw at
        /// the end.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
            // String output uses each type's ToString, and a string passes through unchanged.
            if (destinationType==typeof(string)) {
                if (value is string) {
                    return value;
                } else if (value is ResourceID) {
                    return value.ToString();
                } else if (value is RuntimeResourceID) {
                    return value.ToString();
                }
            }

            if (destinationType==typeof(ResourceID) && value is ResourceID) {
                return value;
            }

            if (destinationType==typeof(RuntimeResourceID)) {
                ResourceID resourceID = value as ResourceID;
                if (resourceID != null) {
                    return RuntimeResourceID.FromResourceID(resourceID);
                }
            }

            throw new NotSupportedException(String.Format("Unable to convert from {0} to {1}", value.GetType().Name, destinationType.Name));
        }
    }
}
