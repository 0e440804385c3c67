using RENNOTIX.Editor.Services;
using System.Collections.Generic;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Editor.Model.RuntimeParameters
{
    /// <summary>
    /// Holds the parameters read from the active engine, keyed by name; user edits survive
    /// reconnects and are replayed to passive engines.
    /// </summary>
    public sealed class RuntimeParameterManager : Singleton<RuntimeParameterManager>
    {
        public delegate void RuntimeParameterListChangedHandler();
        public delegate void RuntimeParameterValueChangedHandler(RuntimeParameter parameter);

        // Event handlers for change in engine runtime parameters
        public event RuntimeParameterListChangedHandler RuntimeParameterListChanged;
        public event RuntimeParameterValueChangedHandler RuntimeParameterValueChanged;

        readonly Dictionary<string, RuntimeParameter> runtimeParameters = new Dictionary<string, RuntimeParameter>();
        readonly SafeAsyncOperation aop = SafeAsyncOperationManager.CreateOperation(null);
        readonly RuntimeParameterFavorites favorites = new RuntimeParameterFavorites();

        IEngineService engineService;

        /// <summary>
        /// Singleton
        /// The single instance is reached through Singleton&lt;RuntimeParameterManager&gt;.Instance,
        /// so the constructor stays private.
        /// </summary>
        RuntimeParameterManager()
        {
        }

        /// <summary>
        /// Connect to the engine's standard events
        /// </summary>
        public void AttachToEngineEvents()
        {
            // Connect up to the engine's connection events to refresh our own storage when an engine connects
            engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            // Later calls use engineService without a null check, so this must run before any
            // value is set.
            G2Debug.Assert(engineService != null);

            engineService.ActiveEngineConnectionStateChanged += OnActiveEngineConnectionStateChanged;
            engineService.PassiveEngineConnectionStateChanged += OnPassiveEngineConnectionStateChanged;
        }

        /// <summary>
        /// Unhook from the engine's standard events
        /// </summary>
        public void DetachFromEngineEvents()
        {
            G2Debug.Assert(engineService != null);

            engineService.ActiveEngineConnectionStateChanged -= OnActiveEngineConnectionStateChanged;
            engineService.PassiveEngineConnectionStateChanged -= OnPassiveEngineConnectionStateChanged;
        }

        /// <summary>
        /// Get all contained runtime parameters
        /// </summary>
        public IEnumerable<RuntimeParameter> RuntimeParameters
        {
            get
            {
                return runtimeParameters.Values;
            }
        }

        /// <summary>
        /// Get the list of favorite runtime parameters
        /// </summary>
        public RuntimeParameterFavorites Favorites
        {
            get
            {
                return favorites;
            }
        }

        /// <summary>
        /// Find a specific parameter in the collected list of runtime parameters
        /// </summary>
        /// <param name="parameterName">The name of the runtime parameter needing finding</param>
        /// <returns>Pointer to the found parameter, or null</returns>
        public RuntimeParameter FindParameter(string parameterName)
        {
            if (!runtimeParameters.ContainsKey(parameterName))
                return null;

            return runtimeParameters[parameterName];
        }

        /// <summary>
        /// Set a new value for a runtime parameter
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="newValue"></param>
        public void SetRuntimeParameterValue(string parameterName, object newValue)
        {
            var parameter = FindParameter(parameterName);
            if (parameter != null)
                SetRuntimeParameterValue(parameter, newValue);
        }

        /// <summary>
        /// Set the value of a specific runtime parameter on the connected engine
        /// </summary>
        /// <param name="parameter">Pointer to runtime parameter</param>
        /// <param name="newValue">the new value to set</param>
        public void SetRuntimeParameterValue(RuntimeParameter parameter, object newValue)
        {
            // These asserts ensure that we have correct use of this function
            G2Debug.Assert(parameter != null);

            parameter.Value = newValue;
            // The local value changes before the engine is told, so listeners see the new value
            // even if the engine ignores it.
            engineService.SetDebugVariable(parameter.Name, newValue);

            RaiseRuntimeParameterValueChanged(parameter);
        }

        /// <summary>
        /// Event handler raising - runtime parameter list changed
        /// </summary>
        void RaiseRuntimeParameterListChanged()
        {
            if (RuntimeParameterListChanged != null)
            {
                RuntimeParameterListChanged();
            }
        }

        /// <summary>
        /// Event handler raising - single runtime parameter value changed
        /// </summary>
        void RaiseRuntimeParameterValueChanged(RuntimeParameter parameter)
        {
            if (RuntimeParameterValueChanged != null)
            {
                RuntimeParameterValueChanged(parameter);
            }
        }

        /// <summary>
        /// Event handler - passive engine connection state changed
        /// </summary>
        void OnPassiveEngineConnectionStateChanged(IEngineController engine, bool isConnected)
        {
            if (isConnected)
                ApplyParametersToEngine(engine);
        }

        /// <summary>
        /// If any runtime parameters were loaded before, modified, then save out the changed value to the engine
        /// </summary>
        /// <param name="engine"></param>
        void ApplyParametersToEngine(IEngineController engine)
        {
            // Only edited values are sent, so a passive engine keeps its own defaults for
            // everything else; values go through engineService, not the passed engine.
            foreach (var runtimeParameter in runtimeParameters)
            {
                // If it has been changed, send the changed value
                if (runtimeParameter.Value.DiffersFromInitial)
                    engineService.SetDebugVariable(runtimeParameter.Key, runtimeParameter.Value.Value);
            }
        }

        /// <summary>
        /// Event handler - active engine connection state changed
        /// </summary>
        void OnActiveEngineConnectionStateChanged(IEngineController engine, bool isConnected)
        {
            if (isConnected)
                UpdateFromEngine(engine);
        }

        /// <summary>
        /// Load the available runtime parameters from the engine.
        ///  Typically called after a connection has been established.
        /// </summary>
        void UpdateFromEngine(IEngineController engine)
        {
            // Remember our old list of parameters
            var oldParameters = new Dictionary<string, RuntimeParameter>(runtimeParameters);

            // Populate our list with the latest from the engine.
            runtimeParameters.Clear();
            var parameterStrings = engine.GetRuntimeParametersAsStringList();
            // A null list from the engine leaves the collection empty, which counts as a change if
            // anything was loaded before.
            if (parameterStrings != null)
            {
                foreach (var parameterString in parameterStrings)
                {
                    var parameter = RuntimeParameter.Parse(parameterString);

                    // Copy the value if the parameter already exists, and set in engine
                    if (oldParameters.ContainsKey(parameter.Name))
                    {
                        var oldParameter = oldParameters[parameter.Name];
                        // Keeps the user's edit while InitialValue stays the engine's new value,
                        // so DiffersFromInitial still reports the edit afterwards.
                        parameter.Value = oldParameter.Value;
                        // Pushes the kept value back every reconnect, even when it equals what the
                        // engine just reported.
                        engineService.SetDebugVariable(parameter.Name, parameter.Value);
                    }

                    // Add if non-existent
                    if (!runtimeParameters.ContainsKey(parameter.Name))
                        runtimeParameters[parameter.Name] = parameter;
                }
            }

            // Check if we need to fire a change in the parameters (removed parameters count as a change)
            bool fireUpdate = runtimeParameters.Count != oldParameters.Count;
            foreach (var newParameter in runtimeParameters)
            {
                // New parameter?
                if (!oldParameters.ContainsKey(newParameter.Key))
                {
                    fireUpdate = true;
                    break;
                }

                // Check modified parameter
                var oldParameter = oldParameters[newParameter.Key];
                // Old parameters carry their values forward, so this mostly catches type changes
                // or values the engine sent that differ from the old ones.
                if (!newParameter.Value.HasSameValue(oldParameter))
                {
                    fireUpdate = true;
                    break;
                }
            }

            // Notify changes
            if (fireUpdate)
            {
                // Drop favorites that no longer exist on the engine
                favorites.PruneInvalidParameters();

                // Updated list
                RaiseRuntimeParameterListChanged();
            }
        }
    }
}
