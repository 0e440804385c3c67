/*
 * Wraps one ISweetPlugin instance, reading its name and description from the SweetPlugInAttribute
 * on its runtime type and passing script and execute calls through to it. Every member handles a
 * null plug-in by returning null or false, or by doing nothing.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Plugin
{
    /// <summary>
    /// Wrapper class of plug-in
    /// </summary>
    public class SweetPluginHost
    {
        private ISweetPlugin m_plugin;
        public string Name
        {
            get
            {
                if (m_plugin == null)
                {
                    return null;
                }
                // The attribute is read by reflection on each access and is not cached. Attributes
                // inherited from base classes count, and the first match supplies the value.
                object[] classInfoAttrs = m_plugin.GetType().GetCustomAttributes(
                    typeof(SweetPlugInAttribute), true);
                if (classInfoAttrs != null &&
                    classInfoAttrs.Length > 0)
                {
                    return ((SweetPlugInAttribute)classInfoAttrs[0]).Name;
                }
                return null;
            }
        }

        public string Description
        {
            get
            {
                if (m_plugin == null)
                {
                    return null;
                }
                object[] classInfoAttrs = m_plugin.GetType().GetCustomAttributes(
                    typeof(SweetPlugInAttribute), true);
                if (classInfoAttrs != null &&
                    classInfoAttrs.Length > 0)
                {
                    return ((SweetPlugInAttribute)classInfoAttrs[0]).Description;
                }
                return null;
            }
        }

        public SweetPluginHost(ISweetPlugin plugin)
        {
            m_plugin = plugin;
        }

        /// <summary>
        /// Execute plugin.
        /// </summary>
        public bool Execute()
        {
            // Returns the plug-in's own result, or false when no plug-in is wrapped.
            return m_plugin != null ? m_plugin.Execute() : false;
        }

        public void SetScript(ScriptModel script)
        {
            if (m_plugin != null)
            {
                m_plugin.SetScript(script);
            }
        }

        public bool IsImplementing(Type classType)
        {
            if (m_plugin == null)
            {
                return false;
            }
            // Compares against the interfaces of the runtime type, including those it inherits. A
            // class type passed as classType therefore never matches.
            List<Type> l = new List<Type>(m_plugin.GetType().GetInterfaces());
            return l.Contains(classType);
        }

        public ISweetArgumentPlugin CastToArgumentPlugin()
        {
            ISweetArgumentPlugin ret = m_plugin as ISweetArgumentPlugin;
            // Null when no plug-in is wrapped or it does not implement ISweetArgumentPlugin.
            return ret != null ?  ret : null;
        }
    }
}
