/*
 * Keeps a list of named viewport profiles and pushes the active one into the running engine. The
 * constructor first merges parameter mappings read from editor settings XML, then loads the saved
 * profiles or builds two defaults, picks a design and a play-mode profile by stored index, and
 * applies whichever one matches the current play mode. The active profile is applied by sending
 * each of its runtime parameter strings to the runtime parameter manager and its size to the
 * engine service. A PropertyBag describing every mapped parameter plus the browsable profile
 * properties is rebuilt for a property grid whenever an engine connects. The mapping classes are
 * the XML shape of that configuration, and ViewportSettings stores one string value per mapped
 * target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Editor.Services;
using System.Xml.Serialization;
using System.Xml;
using System.Drawing.Design;
using System.ComponentModel;
using RENNOTIX.Editor.Model.RuntimeParameters;
using RENNOTIX.Tools.Base;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using System.Reflection;

namespace RENNOTIX.Tools.Editor.Views.Engine
{
    internal class ViewportController : RENNOTIX.Tools.G2Utility.DisposableUtil.StrictDisposable
    {
        private readonly IEngineService engineService;
        private readonly IUserSettingsService userSettingsService;

        public event EventHandler<ViewportEventArgs> ViewportApplied;
        public event EventHandler<ViewportEventArgs> ViewportAdded;
        public event EventHandler<ViewportEventArgs> ViewportRemoved;
        public event EventHandler<ViewportEventArgs> ViewportPropertyChanged;

        private List<ViewportSettings> viewports = new List<ViewportSettings>();
        private ViewportSettings activeViewport;
        private ViewportSettings designViewport;
        private ViewportSettings playmodeViewport;

        private readonly ViewportRuntimeParameterMappings viewportRuntimeParameterMappings = new ViewportRuntimeParameterMappings();

        private readonly ObservableProperty<PropertyBag> viewportSettingsProperties
            = new ObservableProperty<PropertyBag>();

        private readonly SafeAsyncOperation aop = SafeAsyncOperationManager.CreateOperation(null);

        public ViewportController()
        {
            engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            userSettingsService = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();

            // Mappings must be loaded before the profiles, because LoadViewportSettings fills and
            // trims every profile against them and writes parameter keys that only exist once the
            // mappings define them.
            LoadViewportRuntimeParameterMappings();
            LoadViewportSettings();

            engineService.PlayModeChanged += new PlayModeChangedHandler(engineService_PlayModeChanged);
            engineService.ActiveEngineConnectionStateChanged += new ConnectionStateChangedHandler(engineService_ConnectionStateChanged);

            // Runs after the handlers are attached so the profile matching the current play mode
            // is applied once at startup; later switches come through
            // engineService_PlayModeChanged.
            ResolvePropertyInterdependencies();
            // Update the Viewport Settings Properties.
            // This Property is used for updating the PropertyGrid
            UpdateViewportSettingsProperties();
        }

        /// <summary>
        /// Only drops the references to the chosen profiles; the profile list itself is left as is.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                activeViewport = null;
                designViewport = null;
                playmodeViewport = null;
            }
        }

        public ViewportRuntimeParameterMappings ViewportRuntimeParameterMappings
        {
            get { return viewportRuntimeParameterMappings; }
        }

        public ReadOnlyObservableProperty<PropertyBag> ViewportSettingsProperties
        {
            get { return viewportSettingsProperties; }
        }

        public ViewportSettings CreateDefaultViewportSettings()
        {
            var newSettings = new ViewportSettings();
            newSettings.UpdateMappings(viewportRuntimeParameterMappings);
            return newSettings;
        }

        /// <summary>
        /// Copies the active profile's parameter values and size, then UpdateMappings adds defaults
        /// for targets it lacks and drops keys that are no longer mapped. Name and
        /// SynchronizeEditorCamera are not copied, so the clone keeps its defaults, and an active
        /// profile is expected to exist.
        /// </summary>
        public ViewportSettings CreateClonedViewportSettings()
        {
            var newSettings = new ViewportSettings();
            newSettings.CloneSettings(activeViewport);
            newSettings.UpdateMappings(viewportRuntimeParameterMappings);
            return newSettings;
        }

        /// <summary>
        /// Appends a counter that rises once per full pass, not once per hit, and loops until a
        /// pass finds no clash. With profiles "Edit" and "Edit 1", asking for "Edit" gives "Edit 1"
        /// in pass one, "Edit 2" in pass two, and pass three returns "Edit 2". A name with no clash
        /// comes back unchanged, and the comparison is case sensitive.
        /// </summary>
        public string GetUniqueName(string wantedName)
        {
            var name = wantedName;
            var ix = 0;
            bool duplicate = true;
            while (duplicate)
            {
                duplicate = false;
                ++ix;
                foreach (var viewport in Viewports)
                {
                    if (name == viewport.Name)
                    {
                        duplicate = true;
                        name = wantedName + " " + ix;
                    }
                }
            }
            return name;
        }

        public ViewportSettings[] Viewports
        {
            // Returns a fresh array so callers cannot change the list, but the profile objects
            // themselves are shared.
            get { return viewports.ToArray(); }
        }

        public void AddViewport(ViewportSettings newViewport)
        {
            // No name or duplicate check happens here; the new profile goes to the end, which sets
            // its place in cycling and in the stored indexes.
            viewports.Add(newViewport);
            if (ViewportAdded != null)
            {
                ViewportAdded(this, new ViewportEventArgs(newViewport));
            }
        }

        public void RemoveViewport(ViewportSettings viewportToRemove)
        {
            // Both checks are debug assertions only: the active profile must not be removed, and
            // at least one profile must remain.
            G2Debug.Assert(ActiveViewport != viewportToRemove);
            G2Debug.Assert(viewports.Count > 1);

            viewports.Remove(viewportToRemove);
            if (ViewportRemoved != null)
            {
                ViewportRemoved(this, new ViewportEventArgs(viewportToRemove));
            }
        }

        /// <summary>
        /// Advances to the next profile in list order and wraps around: with three profiles and the
        /// third one active, the index becomes 3 and resets to 0. A profile not in the list gives
        /// IndexOf -1, so cycling starts at the first one. Design and play-mode choices are
        /// untouched, so the next play-mode change or setter call picks the active profile again.
        /// </summary>
        public void CycleActiveViewport()
        {
            if (viewports.Count == 0)
            {
                return;
            }
            if (activeViewport == null)
            {
                ActiveViewport = viewports[0];
            }
            else
            {
                int index = viewports.IndexOf(activeViewport) + 1;
                if (index >= viewports.Count)
                {
                    index = 0;
                }
                ActiveViewport = viewports[index];
            }
        }

        public ViewportSettings ActiveViewport
        {
            get { return activeViewport; }
            private set
            {
                // A profile is applied only when the reference changes; ReApplyActiveViewport
                // exists to push the same profile again. Setting null clears the field without
                // applying anything.
                if (activeViewport != value)
                {
                    activeViewport = value;
                    ApplyViewport(activeViewport);
                }
            }
        }

        public ViewportSettings DesignViewport
        {
            get { return designViewport; }
            set
            {
                designViewport = value;
                // Choosing the design profile while the engine is playing does not change the
                // active profile; it takes effect once play mode returns to Stopped.
                ResolvePropertyInterdependencies();
            }
        }

        public ViewportSettings PlaymodeViewport
        {
            get { return playmodeViewport; }
            set
            {
                playmodeViewport = value;
                ResolvePropertyInterdependencies();
            }
        }

        /// <summary>
        /// Play mode decides which of the two chosen profiles is active: Stopped uses the design
        /// profile, and every other mode uses the play-mode profile.
        /// </summary>
        internal void ResolvePropertyInterdependencies()
        {
            if (engineService.PlayMode == EditorPlayMode.Stopped)
            {
                ActiveViewport = DesignViewport;
            }
            else
            {
                ActiveViewport = PlaymodeViewport;
            }
        }

        public void StoreSettings()
        {
            // The whole list is stored, and the two chosen profiles are stored by position in it.
            // A missing choice is written as -1, which the clamp in LoadViewportSettings later
            // turns into index 0.
            userSettingsService.UserSettings.SetUserSetting("Viewports", viewports);
            var designIndex = -1;
            if (DesignViewport != null)
            {
                designIndex = viewports.IndexOf(DesignViewport);
            }
            userSettingsService.UserSettings.SetUserSetting("DesignViewportIndex", designIndex);
            var playModeIndex = -1;
            if (PlaymodeViewport != null)
            {
                playModeIndex = viewports.IndexOf(PlaymodeViewport);
            }
            userSettingsService.UserSettings.SetUserSetting("PlaymodeViewportIndex", playModeIndex);
        }

        public void ReApplyActiveViewport()
        {
            ApplyViewport(activeViewport);
        }

        internal IEngineControllerList EngineControllerList
        {
            get { return engineService.Master; }
        }

        /// <summary>
        /// Only raises the event; it does not apply the changed profile to the engine.
        /// </summary>
        internal void RaisePropertyChanged(ViewportSettings viewport)
        {
            if (ViewportPropertyChanged != null)
            {
                ViewportPropertyChanged(this, new ViewportEventArgs(viewport));
            }
        }

        private void engineService_PlayModeChanged(EditorPlayMode currentPlayMode, EditorPlayMode oldPlayMode)
        {
            ResolvePropertyInterdependencies();
        }

        private void engineService_ConnectionStateChanged(IEngineController engine, bool isConnected)
        {
            // if our needed engine is connected, update the ViewportSettingsProperties
            if (isConnected)
            {
                UpdateViewportSettingsProperties();
            }
        }

        #region Create/Update Viewport Settings Properties

        /// <summary>
        /// Builds two lookups keyed by parameter name; if a name is registered twice, the last
        /// entry wins.
        /// </summary>
        PropertyBag CreateViewportSettingsProperties()
        {
            // get all the registered RuntimeParameters
            var runtimeParameters = Singleton<RuntimeParameterManager>.Instance.RuntimeParameters;
            var runtimeParamTypeMap = new Dictionary<string, Type>();
            var runtimeParamDescriptions = new Dictionary<string, string>();
            foreach (var runtimeParam in runtimeParameters)
            {
                runtimeParamTypeMap[runtimeParam.Name] = runtimeParam.GetValueType();
                runtimeParamDescriptions[runtimeParam.Name] = runtimeParam.Description;
            }

            var props = new PropertyBag();

            // add runtime parameters to the property grid
            foreach (var runtimeParamGroup in viewportRuntimeParameterMappings.Groups)
            {
                foreach (var runtimeParamMapping in runtimeParamGroup.Mappings)
                {
                    Type runtimeParamType;
                    string description;
                    // Mapped targets that the runtime does not report still get a grid entry, only
                    // with placeholder text. Found descriptions are trimmed and end with a period,
                    // so a target "ShowGrid" described as "Shows grid" ends up as "Shows
                    // grid.\n(Runtime parameter: 'ShowGrid')".
                    if (runtimeParamTypeMap.TryGetValue(runtimeParamMapping.Target, out runtimeParamType))
                    {
                        G2Debug.Assert(runtimeParamType == typeof(int) || runtimeParamType == typeof(float));
                        description = runtimeParamDescriptions[runtimeParamMapping.Target].Trim();
                        if (!description.EndsWith(".")) description += ".";
                    }
                    else
                    {
                        // default label text
                        description = "(Parameter not found in runtime. No description available.)";
                    }

                    // append the runtime parameter to the description
                    description += String.Format("\n(Runtime parameter: '{0}')", runtimeParamMapping.Target);

                    string category = null;
                    string label = null;

                    String typeConverterTypeName = null;
                    
                    // A mapping with EnumValue options is shown as a string picked from the option
                    // display names, using the converter named by its assembly-qualified type
                    // name.
                    if (runtimeParamMapping.MappedType == RuntimeParameterType.ECLASS_STRING)
                    {
                        // dynamic enum object uses a PropertyGridTypeConverter to parse the Viewport RuntimeParameterMapping data's object value 
                        // which is an array of possible enum values.
                        typeConverterTypeName = typeof (MultipleChoiceTypeConverter).AssemblyQualifiedName;
                    }
                    
                    // The group name sits in the argument position that the reflected properties
                    // below fill with their category, and the default comes from MappedDefault,
                    // which is a display name for choice mappings.
                    var prop = new PropertySpec(
                        runtimeParamMapping.Target, 
                        runtimeParamMapping.PropertyGridType, 
                        runtimeParamGroup.Name, 
                        description, 
                        runtimeParamMapping.MappedDefault,
                        category,
                        typeConverterTypeName);
                    // Append some properties manually
                    prop.Attributes = new Attribute[] { new DisplayNameAttribute(runtimeParamMapping.DisplayName), };
                    props.Properties.Add(prop);
                }
            }

            // add some accessibility properties

            ViewportSettings settings = new ViewportSettings();
            var settingsType = typeof(ViewportSettings);

            foreach (PropertyInfo info in settingsType.GetProperties())
            {
                // Skipping indexed properties leaves out the string indexer; together with the
                // Browsable(false) checks this leaves Name, ViewportSize and
                // SynchronizeEditorCamera as the reflected entries.
                if (info.GetIndexParameters().Length == 0)
                {
                    var browsable = true;
                    string category = null;
                    string description = null;
                    string displayName = null;
                    foreach (var attribute in info.GetCustomAttributes(true))
                    {
                        if (attribute is CategoryAttribute)
                        {
                            category = ((CategoryAttribute)attribute).Category;
                        }
                        else if (attribute is DescriptionAttribute)
                        {
                            description = ((DescriptionAttribute)attribute).Description;
                            // A property without a DescriptionAttribute keeps a null description
                            // and never reaches this check.
                            if (!description.EndsWith(".")) description += ".";
                        }
                        else if (attribute is BrowsableAttribute)
                        {
                            browsable = ((BrowsableAttribute)attribute).Browsable;
                        }
                        else if (attribute is DisplayNameAttribute)
                        {
                            displayName = ((DisplayNameAttribute)attribute).DisplayName;
                        }
                    }
                    if (browsable)
                    {
                        var prop = new PropertySpec(info.Name, info.PropertyType, category, description, info.GetValue(settings, null));
                        if (displayName != null)
                        {
                            prop.Attributes = new Attribute[] { new DisplayNameAttribute(displayName) };
                        }
                        props.Properties.Add(prop);
                    }
                }
            }

           
            // The controller is stored on the bag so code holding only the bag can reach it.
            props.Tag = this;
            return props;
        }

        private void UpdateViewportSettingsProperties()
        {
            viewportSettingsProperties.Value = CreateViewportSettingsProperties();
        }

        #endregion

        private void ApplyViewport(ViewportSettings viewport)
        {
            if (viewport == null)
            {
                return;
            }

            // Every value goes to the runtime as the stored string, for example "0" or "1"; choice
            // mappings store the option value, not its display name.
            foreach (var runtimeParamName in viewport.DefinedRuntimeParameters)
            {
                Singleton<RuntimeParameterManager>.Instance.SetRuntimeParameterValue(runtimeParamName, viewport[runtimeParamName]);
            }

            engineService.SetViewportSize(viewport.ViewportSize);

            // Listeners hear about it only after the parameters and size have been sent.
            if (ViewportApplied != null)
            {
                ViewportApplied(this, new ViewportEventArgs(viewport));
            }
        }

        /// <summary>
        /// One shared serializer is kept because building an XmlSerializer for a type is costly.
        /// </summary>
        private static XmlSerializer viewportRuntimeParameterMappingsSerializer =
                new XmlSerializer(typeof(ViewportRuntimeParameterMappings));

        private void LoadViewportRuntimeParameterMappings()
        {
            var editorSettingsService = ServiceManager.Instance.GetServiceInstance<IEditorSettingsService>();
            // Every node under this path is read as its own mapping set and merged in order, so a
            // later set that names an existing target replaces that mapping.
            var nodeLists = editorSettingsService.GetEditorSettingsNodes("/Settings/ViewportRuntimeParameters");
            foreach (var nodeList in nodeLists)
            {
                foreach (XmlNode node in nodeList.Nodes)
                {
                    var nodeReader = new XmlNodeReader(node);
                    var currentMap = (ViewportRuntimeParameterMappings)viewportRuntimeParameterMappingsSerializer.Deserialize(nodeReader);
                    viewportRuntimeParameterMappings.Merge(currentMap);
                }
            }
        }

        private void LoadViewportSettings()
        {
            // With nothing stored, two profiles are built: "Edit" with mapping defaults, and
            // "Game" with debug text, gizmos, grid and the listed debug channels set to "0".
            if (!userSettingsService.UserSettings.TryGetSetting("Viewports", out viewports))
            {
                viewports = new List<ViewportSettings>();
                var clonedViewport = CreateDefaultViewportSettings();
                clonedViewport.Name = "Edit";
                viewports.Add(clonedViewport);
                var gameViewport = CreateDefaultViewportSettings();
                // The indexer refuses unknown keys, so each of these targets must be present in
                // the loaded mappings or the constructor throws IndexOutOfRangeException.
                gameViewport["Render_ShowDebugTextLayer"] = "0";
                gameViewport["debug_showGizmos"] = "0";
                gameViewport["ShowGrid"] = "0";
                gameViewport["debugchannel_drawdefault"] = "0";
                gameViewport["debugchannel_drawlight"] = "0";
                gameViewport["debugchannel_drawparticles"] = "0";
                gameViewport["debugchannel_drawpartitioning"] = "0";
                gameViewport["debugchannel_drawsimpledebug"] = "0";
                gameViewport["debugchannel_drawsound"] = "0";
                gameViewport.Name = "Game";
                viewports.Add(gameViewport);
            }
            // Brings stored profiles in line with the current mappings: new targets get their
            // default value and targets that are no longer mapped are dropped.
            foreach(var vs in viewports) { vs.UpdateMappings(viewportRuntimeParameterMappings); }
            {
                int playModeIndex;
                if (!userSettingsService.UserSettings.TryGetSetting("PlaymodeViewportIndex", out playModeIndex))
                {
                    playModeIndex = 1;
                }
                // The stored index is clamped to the list: with two profiles, 5 becomes 1 and -1
                // becomes 0. The default of 1 selects "Game" on a fresh setup, and the design
                // default of 0 selects "Edit". Fields are set directly so nothing is applied until
                // the constructor resolves the active profile.
                playmodeViewport = viewports[G2Math.Clamp(playModeIndex, 0, viewports.Count - 1)];
                {
                    int designIndex;
                    if (!userSettingsService.UserSettings.TryGetSetting("DesignViewportIndex", out designIndex))
                    {
                        designIndex = 0;
                    }
                    designViewport = viewports[G2Math.Clamp(designIndex, 0, viewports.Count - 1)];
                }
            }

        }
    }

    /// <summary>
    /// One XML Group element: a Name attribute and its Mapping children, shown together under one
    /// heading in the grid.
    /// </summary>
    public sealed class ViewportRuntimeParameterGroup
    {
        private string name;
        private List<ViewportRuntimeParameterMapping> mappings;
        [XmlAttribute]
        public string Name { get { return name; } set { name = value; } }
        [XmlElement("Mapping")]
        public List<ViewportRuntimeParameterMapping> Mappings { get { return mappings; } set { mappings = value; } }
    }

    /// <summary>
    /// Describes how one runtime parameter appears in the grid. Its kind comes only from whether
    /// EnumValue options are present: with options it is a choice shown as text, without them a
    /// plain integer.
    /// </summary>
    public sealed class ViewportRuntimeParameterMapping
    {
        private string defaultValue;
        private List<ViewportRuntimeParameterOption> options;

        [XmlAttribute]
        public string DisplayName { get; set; }
        [XmlAttribute]
        public string Target { get; set; }
        [XmlAttribute]
        public string Default { get { return defaultValue; } set { defaultValue = value; } }
        /// <summary>
        /// Default is parsed as an integer in both cases; a failed parse only trips a debug
        /// assertion and leaves 0. For a choice, the number is turned into a display name, so
        /// options Off=0 and On=1 with Default "1" give "On".
        /// </summary>
        public object MappedDefault
        {
            get
            {
                int defaultInt;
                var parsed = int.TryParse(defaultValue, out defaultInt);
                G2Debug.Assert(parsed);
                if (MappedType == RuntimeParameterType.ECLASS_STRING)
                {
                    return GetDisplayName(defaultInt);
                }
                else
                {
                    return defaultInt;
                }
            }
        }
        public RuntimeParameterType MappedType
        {
            get
            {
                if (options == null)
                {
                    return RuntimeParameterType.ECLASS_INT;
                }
                else
                {
                    return RuntimeParameterType.ECLASS_STRING;
                }
            }
        }
        public Type PropertyGridType
        {
            get
            {
                switch (MappedType)
                {
                    case RuntimeParameterType.ECLASS_STRING:
                        return typeof(string);
                    case RuntimeParameterType.ECLASS_INT:
                        return typeof(int);
                    default:
                        G2Debug.Fail("Unsupported dynamic type.");
                        return null;
                }
            }
        }
        public ViewportRuntimeParameterRange Range { get; set; }
        [XmlElement("EnumValue")]
        public List<ViewportRuntimeParameterOption> Options { get { return options; } set { options = value; } }

        /// <summary>
        /// Gives an empty list when there are no options; otherwise the names follow the XML order.
        /// </summary>
        public List<string> OptionDisplayNames
        {
            get
            {
                if (options == null)
                {
                    return new List<string>();
                }
                else
                {
                    return options.Select((option) => { return option.DisplayName; }).ToList();
                }
            }
        }

        /// <summary>
        /// Turns a grid value into the stored string: an int 5 becomes "5", and a choice "On"
        /// becomes its option value as text, such as "1". An unknown display name throws
        /// IndexOutOfRangeException.
        /// </summary>
        public string FromPropertyValue(object value)
        {
            switch (MappedType)
            {
                case RuntimeParameterType.ECLASS_INT:
                    var intVal = (int)value;
                    return intVal.ToString();

                case RuntimeParameterType.ECLASS_STRING:
                    return GetValue((string)value).ToString();

                default:
                    G2Debug.Fail("Parsing of this dynamic type is not supported.");
                    return null;
            }
        }

        /// <summary>
        /// The reverse of FromPropertyValue: "1" becomes the int 1, or "On" for a choice. Text that
        /// is not a number makes Int32.Parse throw.
        /// </summary>
        public object ToPropertyValue(string stringValue)
        {
            switch (MappedType)
            {
                case RuntimeParameterType.ECLASS_INT:
                    return Int32.Parse(stringValue);

                case RuntimeParameterType.ECLASS_STRING:
                    return GetDisplayName(Int32.Parse(stringValue));

                default:
                    G2Debug.Fail("Parsing of this dynamic type is not supported.");
                    return null;
            }
        }

        /// <summary>
        /// Returns the first option with that value and throws when none matches.
        /// </summary>
        private string GetDisplayName(int value)
        {
            foreach (var option in options)
            {
                if (option.Value == value)
                {
                    return option.DisplayName;
                }
            }
            throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// When two options share a display name, the first one in the list wins.
        /// </summary>
        private int GetValue(string optionDisplayName)
        {
            foreach (var option in options)
            {
                if (option.DisplayName == optionDisplayName)
                {
                    return option.Value;
                }
            }
            throw new IndexOutOfRangeException();
        }

    }

    /// <summary>
    /// Root of the XML configuration: a list of Group elements. Merge is how several such documents
    /// become one.
    /// </summary>
    [XmlRoot("ViewportRuntimeParameters")]
    public sealed class ViewportRuntimeParameterMappings
    {
        private List<ViewportRuntimeParameterGroup> groups = new List<ViewportRuntimeParameterGroup>();

        [XmlElement("Group")]
        public List<ViewportRuntimeParameterGroup> Groups { get { return groups; } set { groups = value; } }

        public ViewportRuntimeParameterMapping GetMapping(string target)
        {
            ViewportRuntimeParameterGroup location;
            return GetMapping(target, out location);
        }

        /// <summary>
        /// Linear search through groups in order; the first mapping with that target wins, and
        /// location reports its group. On a miss both the result and location are null.
        /// </summary>
        public ViewportRuntimeParameterMapping GetMapping(string target, out ViewportRuntimeParameterGroup location)
        {
            foreach (var group in groups)
            {
                foreach (var map in group.Mappings)
                {
                    if (map.Target == target)
                    {
                        location = group;
                        return map;
                    }
                }
            }
            location = null;
            return null;
        }

        public ViewportRuntimeParameterGroup GetGroup(string name)
        {
            foreach (var group in groups)
            {
                if (group.Name == name)
                {
                    return group;
                }
            }
            return null;
        }

        /// <summary>
        /// Works in two passes. Removing first lets an incoming mapping move a target into another
        /// group; for example, target A in "Debug" is dropped when the other set lists A under
        /// "Render".
        /// </summary>
        public void Merge(ViewportRuntimeParameterMappings other)
        {
            // First remove mappings to support overrides
            foreach (var group in other.Groups)
            {
                foreach (var map in group.Mappings)
                {
                    ViewportRuntimeParameterGroup location;
                    var existingMap = GetMapping(map.Target, out location);
                    if (existingMap != null)
                    {
                        location.Mappings.Remove(existingMap);
                    }
                }
            }

            // Groups that are new are added by reference, so they are shared with the other
            // object; groups that already exist get the incoming mappings appended at the end.
            foreach (var group in other.Groups)
            {
                var existing = GetGroup(group.Name);
                if (existing == null)
                {
                    groups.Add(group);
                }
                else
                {
                    existing.Mappings.AddRange(group.Mappings);
                }
            }
        }
    }

    /// <summary>
    /// One XML EnumValue choice: the integer sent to the runtime and the name shown in the grid.
    /// </summary>
    public sealed class ViewportRuntimeParameterOption
    {
        private int value;
        private string displayName;
        [XmlAttribute]
        public string DisplayName { get { return displayName; } set { displayName = value; } }
        [XmlAttribute]
        public int Value { get { return this.value; } set { this.value = value; } }
    }

    /// <summary>
    /// Min and Max read from XML attributes.
    /// </summary>
    public sealed class ViewportRuntimeParameterRange
    {
        private int min;
        private int max;
        [XmlAttribute]
        public int Min { get { return min; } set { min = value; } }
        [XmlAttribute]
        public int Max { get { return max; } set { max = value; } }
    }

    /// <summary>
    /// One named profile: a size, a camera-sync flag and one string per mapped runtime parameter,
    /// keyed by mapping target.
    /// </summary>
    public class ViewportSettings
    {
        private string name = "";
        private ViewportSize viewportSize;
        private bool synchronizeEditorCamera = true;
        private readonly Dictionary<string, string> runtimeParameters = new Dictionary<string, string>();

        /// <summary>
        /// Existing values are kept. With stored {A:"1", Old:"3"} and mappings A (default "0") and
        /// B (default "2"), the result is {A:"1", B:"2"}: keys still mapped are removed from
        /// currentKeys, and whatever remains there is deleted.
        /// </summary>
        public void UpdateMappings(ViewportRuntimeParameterMappings mappings)
        {
            var currentKeys = new Set<string>(runtimeParameters.Keys);

            foreach (var group in mappings.Groups)
            {
                foreach (var map in group.Mappings)
                {
                    if (!runtimeParameters.ContainsKey(map.Target))
                    {
                        runtimeParameters[map.Target] = map.Default;
                    }
                    currentKeys.Remove(map.Target);
                }
            }
            foreach (var oldKey in currentKeys)
            {
                runtimeParameters.Remove(oldKey);
            }
        }

        /// <summary>
        /// Overwrites or adds the other profile's parameters and size but does not clear extra
        /// keys; Name and SynchronizeEditorCamera are left as they are.
        /// </summary>
        public void CloneSettings(ViewportSettings settings)
        {
            G2Debug.Assert(this != settings);
            foreach (var item in settings.runtimeParameters)
            {
                runtimeParameters[item.Key] = item.Value;
            }
            ViewportSize = settings.ViewportSize;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Reading an unknown key throws KeyNotFoundException from the dictionary, and writing one
        /// throws IndexOutOfRangeException. New keys therefore only come from UpdateMappings or the
        /// RuntimeParameters setter.
        /// </summary>
        public string this[string key]
        {
            get
            {
                return runtimeParameters[key];
            }
            set
            {
                if (!runtimeParameters.ContainsKey(key))
                {
                    throw new IndexOutOfRangeException(String.Format("Runtime parameter {0} not defined.", key));
                }
                runtimeParameters[key] = value;
            }
        }

        [XmlIgnore, Browsable(false)]
        public IEnumerable<string> DefinedRuntimeParameters
        {
            get { return runtimeParameters.Keys; }
        }

        /// <summary>
        /// Wraps the dictionary so it can be serialized with the stored profiles; it is hidden from
        /// the reflected grid entries. The setter replaces every value, and null leaves the profile
        /// empty.
        /// </summary>
        [Browsable(false)]
        [XmlElement(IsNullable = true)]
        public DictionarySerializationWrapper<string, string> RuntimeParameters
        {
            get
            {
                return new DictionarySerializationWrapper<string, string>(runtimeParameters);
            }
            set
            {
                runtimeParameters.Clear();
                if (value != null)
                {
                    foreach (var item in value.Dictionary)
                    {
                        runtimeParameters[item.Key] = item.Value;
                    }
                }

            }
        }

        [Category("Accessibility"), Description("Descriptive name of the viewport settings profile")]
        public string Name { get { return name; } set { name = value; } }

        [DisplayName("Viewport Size"), Description("Preferred output size."
           + " This will only take effect if the engineview is in float state."), Category("Accessibility")]
        public ViewportSize ViewportSize { get { return viewportSize; } set { viewportSize = value; } }

        [DisplayName("Synchronize Editor Camera"),
        Description("Set to synchronize the editor camera"
           + " with the game camera and vice versa."),
        Category("Accessibility")]
        public bool SynchronizeEditorCamera { get { return synchronizeEditorCamera; } set { synchronizeEditorCamera = value; } }
    }
}
