/*
 * Turns XML elements into typed RalbetroItem objects, choosing the class by element name from a
 * registry that is built once, on the first call, by scanning this assembly for the
 * RalbetroXmlItem attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    public class RalbetroFactory
    {
        /// <summary>
        /// Null until the first CreateItem call; keys are element local names, such as "Folder" for
        /// VirtualFolder.
        /// </summary>
        static Dictionary<string, System.Type> classRegistry = null;

        /// <summary>
        /// Maps an element name to its type through the RalbetroXmlItem attribute. Unknown names
        /// become UnknownItem.
        /// </summary>
        public static RalbetroItem CreateItem(XElement element)
        {
            if (classRegistry == null)
            {
                BuildClassRegistry();
            }
            System.Type type;
            // Lookup uses the local name, so an XML namespace on the element does not affect the
            // match.
            if (classRegistry.ContainsKey(element.Name.LocalName))
            {
                type = classRegistry[element.Name.LocalName];
            }
            else
                type = typeof(UnknownItem);
            // Each registered type is constructed with the element as its only argument, so it
            // needs a constructor that takes an XElement.
            RalbetroItem item = Activator.CreateInstance(type, new object[] { element }) as RalbetroItem;
            // Covers a registered type that is not a RalbetroItem.
            return item ?? new UnknownItem(element);
        }

        private static void BuildClassRegistry()
        {
            classRegistry = new Dictionary<string, System.Type>();
            var ralbetroItemTypesWithAttribute =
                Assembly.GetExecutingAssembly().GetTypes()
                .Where(type => type.GetCustomAttribute(typeof(RalbetroXmlItem)) != null);
            foreach (var type in ralbetroItemTypesWithAttribute)
            {
                var ralbetroElementAttribute = type.GetCustomAttribute(typeof(RalbetroXmlItem)) as RalbetroXmlItem;
                // Dictionary.Add throws ArgumentException if two attributed types declare the same
                // element name.
                classRegistry.Add(ralbetroElementAttribute.ElementName, type);
            }
        }
    }
}
