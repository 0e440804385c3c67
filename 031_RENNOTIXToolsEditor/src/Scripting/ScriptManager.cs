using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;

using LuaInterface;

using RENNOTIX.Editor.Controls;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Scripting
{
    /// <summary>
    /// The scripting manager provides a lightweight lua scripting interface
    /// for the asset tools.
    /// </summary>
    public sealed class ScriptManager : DisposableSingleton<ScriptManager>
    {
        private LuaInterface.Lua lua = null;

        // Assemblies loaded within the scripting engine
        private readonly Dictionary<string, bool> loadedAssemblies = new Dictionary<string,bool>();

        /// <summary>
        /// Constructor
        /// </summary>
        public ScriptManager()
        {
            // Don't create our scripting engine if running x64
            if(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") == "x86")
            {
                // The engine is created only when PROCESSOR_ARCHITECTURE is exactly "x86".
                // Otherwise lua stays null, and every member below returns null or 0 or does
                // nothing.
                lua = new LuaInterface.Lua();

                // lua is assigned before these calls, so IsScriptingEnabled is already true and
                // the base assemblies really load.
                RunString( "luanet.load_assembly('mscorlib')" );
                RunString( "luanet.load_assembly('System.Drawing')" );
                RunString( "luanet.load_assembly('System.Windows.Forms')" );
            }
        }

        public bool IsScriptingEnabled
        {
            get { return (lua != null); }
        }

        /// <summary>
        /// Imports the given types assembly into the scripting environment
        /// </summary>
        public void ImportAssemblyForType( Type type )
        {
            string assemblyName = type.Assembly.GetName().Name;
            // Keyed by simple assembly name. The three assemblies loaded in the constructor are
            // not recorded here, so importing a type from one of them loads it again.
            if(loadedAssemblies.ContainsKey(assemblyName) == false)
            {
                RunString( "luanet.load_assembly('{0}')", assemblyName );
                // Recorded even when scripting is disabled, so the name is never retried later.
                loadedAssemblies.Add(assemblyName, true);
            }
        }

        /// <summary>
        /// Runs a script formatted string command
        /// </summary>
        public object[] RunString( string format, params object[] args )
        {
            // The command goes through string.Format, so a literal brace in format must be
            // doubled, e.g. "{{".
            return RunString( string.Format(format, args) );
        }

        /// <summary>
        /// Runs a script command
        /// </summary>
        public object[] RunString( string command )
        {
            if (!IsScriptingEnabled)
                return null;

             return lua.DoString( command );
        }

        /// <summary>
        /// Runs a scriptfile
        /// </summary>
        public object[] RunFile( string fileName )
        {
            if (!IsScriptingEnabled)
                return null;

            return lua.DoFile( fileName );
        }

        /// <summary>
        /// Registers a named lua function that executes a method call
        /// </summary>
        public LuaFunction RegisterFunction( string name, object instance, MethodInfo methodInfo )
        {
            if (!IsScriptingEnabled)
                return null;

            return lua.RegisterFunction( name, instance, methodInfo );
        } 

        /// <summary>
        /// Gets a script variable
        /// </summary>
        public double GetNumber(string name)
        {
            // Returns 0 when scripting is disabled, which callers cannot tell apart from a real
            // zero.
            if (!IsScriptingEnabled)
                return 0;

            return lua.GetNumber( name );
        }

        /// <summary>
        /// Registers static script methods as global scoped methods
        /// </summary>
        public void RegisterScriptMethodsAsFunctions( Type type )
        {
            foreach(MethodInfo method in type.GetMethods())
            {
                // AllowMultiple=false means at most one attribute per method. Inherited attributes
                // are not considered.
                foreach(Attribute attr in method.GetCustomAttributes(typeof(ScriptMethodAttribute), false))
                {
                    ScriptMethodAttribute scriptMethod = attr as ScriptMethodAttribute;
                    // Throws on the first non-static marked method. Methods registered before it
                    // in this loop stay registered.
                    if(method.IsStatic == false)
                        throw new InvalidOperationException( String.Format("trying to register non-static method {0}.{1} as script function {2}", type.Name, method.Name, scriptMethod.Name) );

                    // The static check runs before this test, so a marked instance method throws
                    // even when scripting is disabled.
                    if (IsScriptingEnabled)
                    {
                        lua.RegisterFunction( scriptMethod.Name, null, method );
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the script manager
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                DisposableUtil.DisposeAndNull(ref lua);

            base.Dispose(disposing);
        }
    }
    /// <summary>
    /// Identifies a method to be registered as script method
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=false)]
    public class ScriptMethodAttribute : Attribute
    {
        private string m_name;
        public string Name { get { return m_name; } }

        public ScriptMethodAttribute(string scriptName )
        {
            m_name = RENNOTIX.Editor.Controls.Helpers.AssignAndThrowIfEmpty(scriptName);
        }
    }
}
