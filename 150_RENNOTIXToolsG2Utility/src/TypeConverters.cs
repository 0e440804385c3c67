/*
 * Returns a TypeConverter for any type, adding support for generic collections, nullables and
 * enums on top of TypeDescriptor. GetTypeConverterType picks a converter type, recursing into
 * collection element types, and GetTypeConverter builds it with a parameterless constructor.
 * Collections convert to and from ';'-joined text with each item escaped inside braces, plain ';'
 * lists are also accepted, and TryParse runs all of this on invariant text.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
    public static class TypeConverters
    {
        /// <summary>
        /// Returns the first matching interface in GetInterfaces order, or null when there is none.
        /// </summary>
        public static Type GetGenericInterface(Type type, Type genericInterface)
        {
            foreach(var @interface in type.GetInterfaces())
            {
                if(@interface.IsGenericType && @interface.GetGenericTypeDefinition() == genericInterface)
                {
                    return @interface;
                }
            }

            return null;
        }

        /// <summary>
        /// Converts a whole collection by passing each member through the element converter;
        /// TCollectionType needs a public parameterless constructor for the new result.
        /// </summary>
        private class CollectionTypeConverter<TElementType, TCollectionType, TElementTypeConverter> : TypeConverter
          where TCollectionType : ICollection<TElementType>, new()
          where TElementTypeConverter : TypeConverter, new()
        {
            private TypeConverter elementTypeConverter = new TElementTypeConverter();

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                // Strings are accepted only when the element converter accepts strings.
                if(sourceType == typeof(string))
                {
                    return this.elementTypeConverter.CanConvertFrom(context, sourceType);
                }

                return base.CanConvertFrom(context, sourceType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                if(value is string)
                {
                    string str = (string)value;
                    var result = new TCollectionType();

                    // An empty string gives an empty collection.
                    if(str.Length != 0)
                    {
                        if(str[0] != '{')
                        {
                            // The plain form splits at every ';' with no escaping, and spaces stay
                            // part of the members: "a; b" passes " b" on.
                            string[] collectionMembers = ((string)value).Split(';');

                            // A single blank member means an empty collection instead of one blank
                            // element.
                            if(collectionMembers.Length != 1 || !StringUtil.IsNullOrWhiteSpace(collectionMembers[0]))
                            {
                                foreach(var collectionMember in collectionMembers)
                                {
                                    result.Add((TElementType)elementTypeConverter.ConvertFrom(context, culture, collectionMember));
                                }
                            }
                        }
                        else
                        {
                            // The braced form is "{a};{b}" with optional whitespace around each
                            // item. For "{1};{2}" the loop reads "1", and then the loop's ++i
                            // steps past '}' before the ';' check.
                            for(int i = 0; i < str.Length; ++i)
                            {
                                if(i != 0)
                                {
                                    while(i < str.Length && char.IsWhiteSpace(str[i]))
                                    {
                                        ++i;
                                    }

                                    if(i >= str.Length)
                                    {
                                        break;
                                    }

                                    if(str[i++] != ';')
                                    {
                                        throw new FormatException("Invalid collection format string");
                                    }
                                }

                                while(i < str.Length && char.IsWhiteSpace(str[i]))
                                {
                                    ++i;
                                }

                                if(i >= str.Length || str[i++] != '{')
                                {
                                    throw new FormatException("Invalid collection format string");
                                }

                                int memberStart = i;

                                while(i < str.Length && str[i] != '}')
                                {
                                    // A backslash skips the next character, so an escaped "\}"
                                    // does not end the member.
                                    if(str[i] == '\\')
                                    {
                                        ++i;
                                    }

                                    ++i;
                                }

                                if(i >= str.Length)
                                {
                                    throw new FormatException("Invalid collection format string");
                                }

                                // Reverses ConvertTo's escaping of braces and backslashes.
                                var collectionMember = str.Substring(memberStart, i - memberStart).Replace(@"\}", "}").Replace(@"\{", "{").Replace(@"\\", @"\");

                                result.Add((TElementType)elementTypeConverter.ConvertFrom(context, culture, collectionMember));
                            }
                        }
                    }

                    return result;
                }

                return base.ConvertFrom(context, culture, value);
            }

            /// <summary>
            /// Always writes the braced form, even for one item; items are separated by ';' and an
            /// empty collection gives "". Example: items "a" and "{b}" give "{a};{\{b\}}".
            /// </summary>
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if(destinationType == typeof(string))
                {
                    var collection = (TCollectionType)value;
                    var builder = new StringBuilder(1024);
                    bool first = true;

                    foreach(var item in collection)
                    {
                        if(!first)
                        {
                            builder.Append(';');
                        }

                        var itemString = (string)elementTypeConverter.ConvertTo(context, culture, item, destinationType);

                        // The backslash is escaped first, so the backslashes added for braces are
                        // not doubled.
                        itemString = itemString.Replace(@"\", @"\\").Replace(@"{", @"\{").Replace(@"}", @"\}");

                        builder.Append('{');
                        builder.Append(itemString);
                        builder.Append('}');

                        first = false;
                    }

                    return builder.ToString();
                }

                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        public static TypeConverter GetTypeConverter(Type type)
        {
            return (TypeConverter)GetTypeConverterType(type).GetConstructor(new Type[] { }).Invoke(new object[] { });
        }

        public static TypeConverter GetTypeConverter(object o)
        {
            return (TypeConverter)GetTypeConverterType(o.GetType()).GetConstructor(new Type[] { }).Invoke(new object[] { });
        }

        /// <summary>
        /// The collection check comes first, so a type that implements ICollection&lt;T&gt; is
        /// handled as a collection. Element types recurse: List&lt;List&lt;int&gt;&gt; gets a
        /// collection converter whose element converter is also a collection converter.
        /// </summary>
        public static Type GetTypeConverterType(Type type)
        {
            Type genericCollection = GetGenericInterface(type, typeof(ICollection<>));

            if(genericCollection != null)
            {
                Type elementType = genericCollection.GetGenericArguments()[0];
                return typeof(CollectionTypeConverter<,,>).MakeGenericType(elementType, type, GetTypeConverterType(elementType));
            }
            else if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                return typeof(NullableConverter<>).MakeGenericType(type);
            }
            else if(type.BaseType == typeof(Enum))
            {
                return typeof(EnumConverter<>).MakeGenericType(type);
            }
            else
            {
                return TypeDescriptor.GetConverter(type).GetType();
            }
        }

        /// <summary>
        /// Wraps the framework converter, whose constructor needs a Type, with a parameterless
        /// constructor that GetTypeConverter can call through reflection; EnumConverter&lt;T&gt;
        /// below does the same for enums.
        /// </summary>
        private sealed class NullableConverter<T> : NullableConverter
        {
            public NullableConverter() : base(typeof(T)) {}
        }
        private sealed class EnumConverter<T> : System.ComponentModel.EnumConverter
        {
            public EnumConverter() : base(typeof(T)) {}
        }

        /// <summary>
        /// Any exception from the conversion gives false and default(T), so callers never see a
        /// parse error.
        /// </summary>
        public static bool TryParse<T>(string text, out T value)
        {
            TypeConverter converter = TypeConverters.GetTypeConverter(typeof(T));

            try
            {
                value = (T)converter.ConvertFromInvariantString(text);

                return true;
            }
            catch(Exception _x)
            {
                G2Debug.UnreferencedParams(_x);
                value = default(T);

                return false;
            }
        }
    }
}
