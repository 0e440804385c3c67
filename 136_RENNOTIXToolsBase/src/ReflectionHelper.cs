/*
 * Reflection lookups: entry-assembly location and attributes, concrete subclasses of a type,
 * string-to-typed-value conversion, and type resolution by name across loaded and referenced
 * assemblies. Methods with an optional assembly fall back to the entry assembly and return an
 * empty or null result when there is none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Linq;
using JetBrains.Annotations;

namespace RENNOTIX.Tools.Base
{
    public static class ReflectionHelper
    {
        public static string GetAssemblyLocation(Assembly assembly = null)
        {
            if (assembly == null)
            {
                // GetEntryAssembly can be null, for example when the process was started from
                // unmanaged code.
                assembly = Assembly.GetEntryAssembly();

                if (assembly == null)
                    return "";
            }

            return assembly.Location;
        }

        public static string GetAssemblyPath(Assembly assembly = null)
        {
            if (assembly == null)
            {
                assembly = Assembly.GetEntryAssembly();

                if (assembly == null)
                    return "";
            }

            return Path.GetDirectoryName(assembly.Location);
        }

        public static T GetAttribute<T>(Assembly assembly = null) where T: Attribute
        {
            if (assembly == null)
            {
                assembly = Assembly.GetEntryAssembly();

                if (assembly == null)
                    return null;
            }

            // Only attributes declared directly on the target are read (inherit false); if there
            // are several, the first one returned is used.
            var attributes = assembly.GetCustomAttributes(typeof (T), false);

            return attributes.Length > 0
                ? (T) attributes[0]
                : null;
        }

        public static T GetAttribute<T>(Type type) where T : Attribute
        {
            if(type == null)
                throw new ArgumentNullException("type");

            var attributes = type.GetCustomAttributes(typeof (T), false);

            return attributes.Length > 0
                ? (T) attributes[0]
                : null;
        }

        public static string GetAssemblyTitle(Assembly assembly = null)
        {
            var attribute = GetAttribute<AssemblyTitleAttribute>(assembly);

            return attribute == null 
                ? "" 
                : attribute.Title;
        }

        public static IEnumerable<Type> GetDerivedTypes(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // Only the type's own assembly is scanned, and IsSubclassOf matches classes deriving
            // from a class, not classes implementing an interface. ToList runs the scan now, so a
            // type-load failure throws here rather than during enumeration.
            return type.Assembly.GetTypes()
                .Where(x => x.IsClass && !x.IsAbstract && x.IsSubclassOf(type))
                .ToList();
        }

        public static IEnumerable<Type> GetDerivedTypes<T>() where T: class
        {
            return GetDerivedTypes(typeof (T));
        }

        public static object GetTypedValue(Type type, [NotNull] string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // Null, object and string targets get the text unchanged; GetTypedValue(typeof(int),
            // "42") goes on to the Int32 converter and yields a boxed 42.
            if (type == null || type == typeof (object) || type == typeof (string))
                return value;

            // List types bypass TypeDescriptor and go to ConverterHelper.StringToList with ",," as
            // its third argument.
            if (typeof (IList).IsAssignableFrom(type))
            {
                return ConverterHelper.StringToList(type, value, ",,");
            }

            var converter = TypeDescriptor.GetConverter(type);

            if (converter == null || !converter.CanConvertFrom(typeof (string)))
                throw new InvalidOperationException("Cannot convert from string to " + type.FullName);

            return converter.ConvertFrom(value);
        }

        public static Type GetType([NotNull] string typeName, bool deepSearch = true)
        {
            if (typeName == null)
                throw new ArgumentNullException("typeName");

            // Try Type.GetType() first
            var type = Type.GetType(typeName);

            // Then search all the assemblies loaded in the current domain
            if (type == null)
            {
                // Types that an assembly cannot load are skipped, and the search goes on with
                // the rest.
                type = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(x => GetLoadableTypes(x))
                    .FirstOrDefault(x => x.FullName == typeName);
            }

            // Then search the assemblies referenced by this one
            if (type == null & deepSearch)
            {
                // With deepSearch, the assemblies referenced by the executing assembly are loaded
                // by name; Assembly.Load throws if one of them cannot be found.
                type = Assembly.GetExecutingAssembly().GetReferencedAssemblies()
                    .Select(x => Assembly.Load(x))
                    .SelectMany(x => GetLoadableTypes(x))
                    .FirstOrDefault(x => x.FullName == typeName);
            }

            // Finally look for a generic type of that name
            if (type == null & deepSearch)
            {
                // The last step matches generic definitions by name: "Ns.Box" finds "Ns.Box`1",
                // because the character right after the name must be a backtick followed by at
                // least one more character.
                type = Assembly.GetExecutingAssembly().GetReferencedAssemblies()
                    .Select(x => Assembly.Load(x))
                    .SelectMany(x => GetLoadableTypes(x))
                    .FirstOrDefault(x => x.FullName.StartsWith(typeName)
                                         && x.FullName.Length > typeName.Length + 1
                                         && x.FullName[typeName.Length] == '`');
            }

            return type;
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // On a partial load failure, the types that did load are kept and the null slots
                // are dropped.
                return e.Types.Where(t => t != null);
            }
        }

        public static object GetDefaultValue(Type type)
        {
            // Value types get their zeroed default boxed, for example 0 for int; reference types
            // get null.
            return type.IsValueType
                ? Activator.CreateInstance(type)
                : null;
        }
    }
}
