/*
 * Finds plug-ins by reflecting over the executing assembly, creating an instance of each type that
 * both carries SweetPlugInAttribute and implements ISweetPlugin, and wrapping each instance in a
 * SweetPluginHost. The list is built on the first read of Plugins and kept in a static field, so
 * later reads return the same hosts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Plugin
{
    public static class SweetPluginFactory
    {
        /// <summary>
        /// List of registered external plug-ins hosts
        /// </summary>
        private static List<SweetPluginHost> plugins;

        /// <summary>
        /// Get list of plugins
        /// </summary>
        public static List<SweetPluginHost> Plugins
        {
            get
            {
                if (plugins == null)
                {
                    // Runs only while the cache is null; Load always leaves it non-null, so
                    // plug-ins are created once.
                    Load();
                }
                return plugins;
            }
        }

        /// <summary>
        /// Load all plug-ins
        /// </summary>
        static void Load()
        {
            if (plugins == null)
            {
                plugins = new List<SweetPluginHost>();
            }
            else
            {
                plugins.Clear();
            }
            List<ISweetPlugin> plugIns = GetPlugIns(Assembly.GetExecutingAssembly());
            foreach (ISweetPlugin plugIn in plugIns)
            {
                plugins.Add(new SweetPluginHost(plugIn));
            }
        }
        private static List<ISweetPlugin> GetPlugIns(Assembly currentAssembly)
        {
            List<Type> availableTypes = new List<Type>();
            // If any type fails to load, GetTypes throws before AddRange adds anything, so
            // availableTypes stays empty and no plug-ins are found.
            try
            {
                // AddRange expects an enumerable collection as the parameter
                availableTypes.AddRange(currentAssembly.GetTypes());
            }
            catch (ReflectionTypeLoadException)
            {
            }
            List<Type> pLuginTypes = availableTypes.FindAll(t =>
            {
                List<Type> interfaces = new List<Type>(t.GetInterfaces());
                object[] classInfoAttrs = t.GetCustomAttributes(typeof(SweetPlugInAttribute), true);
                // Both tests must pass; the attribute search also looks at base classes because
                // inherit is true.
                return classInfoAttrs != null && classInfoAttrs.Length > 0
                       && interfaces.Contains(typeof(ISweetPlugin));
            });
            // Each matching type needs a public parameterless constructor, or
            // Activator.CreateInstance throws.
            return pLuginTypes.ConvertAll<ISweetPlugin>(t => Activator.CreateInstance(t) as ISweetPlugin);
        }
    }
}
