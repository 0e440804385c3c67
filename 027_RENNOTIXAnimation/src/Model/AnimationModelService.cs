/*
 * Central service of the animation model, exported through MEF and imported by the model classes.
 * It loads the event, track and take type lists lazily from fixed config resources. It creates,
 * reads and writes animation metadata and animation sets as indented JSON. It resolves engine data
 * types, caching by resource ID each type that loads and each property definition list that is
 * built. From an animation event and its engine structure type it builds the engine's event data,
 * either as a SerializedValue for a given platform or as a plain dictionary, and fills absent
 * members with the type's defaults. It also turns a resource's scan data into AnimationTakeInfo
 * records, which AnimationMetadata uses to sync its takes.
 */
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RENNOTIX.Animation.Model
{
    [Export]
    public class AnimationModelService
    {
        private List<string> _reviewTags;
        /// <summary>
        /// Only loads that succeed are stored, so a type that fails to load is tried again, and
        /// logged again, on each later request.
        /// </summary>
        private Dictionary<ResourceID, DynamicType> _engineTypes;
        /// <summary>
        /// Built once per engine type; the same list object is handed to every caller for that
        /// type.
        /// </summary>
        private Dictionary<ResourceID, List<AnimationPropertyDefinition>> _propertyDefinitions;
        /// <summary>
        /// These three lists stay null until first read through their property or through
        /// LoadTypeInformation.
        /// </summary>
        private List<AnimationEventType> _eventTypes;
        private List<AnimationEventTrackType> _trackTypes;
        private List<AnimationTakeType> _takeTypes;

        [Import]
        private Windows.LogService _logService = null;

        public AnimationModelService()
        {
            // Fixed tag set; AnimationMetadata.UpdateReviewStatus adds and removes entries to
            // match it.
            _reviewTags = new List<string>()
            { 
                "Animation",
                "Sound",
                "Gameplay",
            };

            _engineTypes = new Dictionary<ResourceID, DynamicType>();
            _propertyDefinitions = new Dictionary<ResourceID, List<AnimationPropertyDefinition>>();
        }

        // Public API
        public IReadOnlyList<string> AnimationReviewTags
        {
            get { return _reviewTags; }
        }

        public IReadOnlyList<AnimationEventType> AnimationEventTypes
        {
            get
            {
                // First access loads the whole list. During that load each event type's
                // OnDeserialized asks the model service for property definitions.
                if (_eventTypes == null)
                {
                    LoadEventTypeInformation();
                }

                return _eventTypes;
            }
        }

        public IReadOnlyList<AnimationEventTrackType> AnimationEventTrackTypes
        {
            get
            {
                if (_trackTypes == null)
                {
                    LoadTrackTypeInformation();
                }

                return _trackTypes;
            }
        }

        public IReadOnlyList<AnimationTakeType> AnimationTakeTypes
        {
            get
            {
                if (_takeTypes == null)
                {
                    LoadTakeTypeInformation();
                }

                return _takeTypes;
            }
        }

        /// <summary>
        /// Loads up front whichever of the three lists is not loaded yet; lists already loaded are
        /// left alone.
        /// </summary>
        public void LoadTypeInformation()
        {
            if (_eventTypes == null)
            {
                LoadEventTypeInformation();
            }

            if (_trackTypes == null)
            {
                LoadTrackTypeInformation();
            }

            if (_takeTypes == null)
            {
                LoadTakeTypeInformation();
            }
        }

        public AnimationMetadata CreateAnimation(string path)
        {
            // The ID is looked up for the .XMD file of the same name, not for path itself; an
            // empty ID means the database does not know that file.
            ResourceID animationResourceID = Singleton<Tools.Resource.ResourceDatabase>.Instance.ConvertFilePathToResourceID(Path.ChangeExtension(path, ".XMD"));
            if (animationResourceID.IsEmpty)
            {
                throw new ApplicationException("Invalid path: " + path);
            }

            AnimationMetadata animation = new AnimationMetadata();
            // Syncs the new metadata with the resource's takes and the review tags before
            // returning it.
            animation.UpdateResourceID(animationResourceID);
            return animation;
        }

        public AnimationMetadata DeserializeAnimation(string path)
        {
            ResourceID animationResourceID = Singleton<Tools.Resource.ResourceDatabase>.Instance.ConvertFilePathToResourceID(Path.ChangeExtension(path, ".XMD"));
            if (animationResourceID.IsEmpty)
            {
                throw new ApplicationException("Invalid path: " + path);
            }

            AnimationMetadata animation = null;
            // The JSON is read from path as given, while the metadata is tied to the .XMD ID; for
            // a/run.json the ID is looked up for a/run.XMD.
            using (FileStream fs = File.OpenRead(path))
            {
                animation = DeserializeAnimation(fs);
                animation.UpdateResourceID(animationResourceID);
                return animation;
            }
        }

        public AnimationMetadata DeserializeAnimation(Stream s)
        {
            AnimationMetadata animation = null;
            // Disposing the StreamReader also closes s. The metadata returned here has no resource
            // ID and unsynced takes until UpdateResourceID is called.
            using (StreamReader r = new StreamReader(s))
            {
                JsonSerializer serializer = new JsonSerializer();
                animation = serializer.Deserialize(r, typeof(AnimationMetadata)) as AnimationMetadata;
            }

            return animation;
        }

        public void SerializeAnimation(AnimationMetadata animation, Stream s)
        {
            // Disposing the writers flushes the JSON and closes s, so the caller cannot write to
            // the stream afterwards.
            using (StreamWriter w = new StreamWriter(s))
            using (JsonWriter r = new JsonTextWriter(w))
            {
                r.Formatting = Formatting.Indented;

                JsonSerializer serializer = new JsonSerializer();
                serializer.Serialize(r, animation);
            }
        }

        public AnimationSet CreateAnimationSet()
        {
            return AnimationSet.CreateAnimationSet();
        }

        public AnimationSet DeserializeAnimationSet(string path)
        {
            // Unlike DeserializeAnimation, the path is used as it is, without changing its
            // extension.
            ResourceID animationResourceID = Singleton<Tools.Resource.ResourceDatabase>.Instance.ConvertFilePathToResourceID(path);
            // An unknown path throws because this check sits outside the try; read and parse
            // failures below are logged and give null.
            if (animationResourceID.IsEmpty)
            {
                throw new ApplicationException("Invalid path: " + path);
            }

            try
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    return DeserializeAnimationSet(fs);
                }
            }
            catch (Exception e)
            {
                _logService.LogException("Could not deserialize model", e, false);
                return null;
            }
        }

        public AnimationSet DeserializeAnimationSet(Stream s)
        {
            using (StreamReader r = new StreamReader(s))
            {
                JsonSerializer serializer = new JsonSerializer();
                var animation = serializer.Deserialize(r, typeof(AnimationSet)) as AnimationSet;
                return animation;
            }
        }

        public void SerializeAnimationSet(AnimationSet animationSet, Stream s)
        {
            using (StreamWriter w = new StreamWriter(s))
            using (JsonWriter r = new JsonTextWriter(w))
            {
                r.Formatting = Formatting.Indented;

                JsonSerializer serializer = new JsonSerializer();
                serializer.Serialize(r, animationSet);
            }
        }

        /// <summary>
        /// Resolves the event's engine structure type into t and builds a dictionary of member
        /// values, converted per member kind. It then turns that dictionary into a SerializedValue,
        /// and every resource ID written into the dictionary is also recorded in
        /// referencedResources. It returns null after logging when the type cannot be loaded or is
        /// not a structure.
        /// </summary>
        public SerializedValue ConstructEngineEventDataSerializedValue(AnimationEvent e, out DynamicType t, string platform, out List<ResourceID> referencedResources)
        {
            // Set before any early return, so the out list is empty, not null, when the method
            // returns null.
            referencedResources = new List<ResourceID>();

            // Find the event's type
            t = GetEngineType(e.EventType.EngineDataType);

            if (t == null)
            {
                _logService.LogMessage("COULD NOT LOAD ENGINE DATA TYPE!");
                return null;
            }

            // Make sure it's of structure type (it should be!)
            StructureType eventDataType = t as StructureType;
            if (eventDataType == null)
            {
                _logService.LogMessage("TYPE IS NOT STRUCTURE TYPE!");
                return null;
            }

            // Hash all properties into a dictionary
            var properties = new Dictionary<string, object>();

            // A repeated property name keeps its last value.
            foreach (var property in e.Properties)
            {
                properties[property.Name] = property.Value;
            }

            // Collect all property's data
            var data = new Dictionary<string, object>();

            foreach (string memberName in eventDataType.MemberNames)
            {
                PropertyInfo memberPropertyInfo = eventDataType.GetMemberPropertyInfo(memberName);
                DynamicType memberDynamicType = GetEngineType(memberPropertyInfo.DataTypeID);

                object value = null;

                // Members the event does not set take the member's default value.
                if (properties.Keys.Contains(memberName))
                {
                    value = properties[memberName];
                }
                else
                {
                    value = memberPropertyInfo.GetDefaultValue(GetEngineType);
                }

                // Queue any referenced resources for referencing
                if (value is ResourceID)
                {
                    ResourceID resourceID = value as ResourceID;
                    // Invalid resource IDs are left out of data and out of referencedResources.
                    if (resourceID.IsValid)
                    {
                        var properties2 = memberPropertyInfo.ParsedConstraintText;
                        string val;
                        if (properties2.TryGetValue("ResourceType", out val))
                        {
                            // ResourceType holds comma-separated pairs of source and target
                            // extension. With "a,b,c,d", an ID with extension c is derived as d
                            // for the platform. An unpaired last item is skipped by the Length - 1
                            // bound.
                            var resourceTypes = val.Split(',');

                            for (int i = 0; i < resourceTypes.Length - 1; i += 2)
                            {
                                if (resourceTypes[i].Equals(resourceID.Extension, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    resourceID = resourceID.CreateDerivedResourceID(resourceTypes[i + 1], null, platform);
                                }
                            }
                        }

                        // An ID not derived through the pairs is derived for the platform with its
                        // own extension, so every recorded ID is a derived one.
                        if (!resourceID.IsDerived)
                        {
                            resourceID = resourceID.CreateDerivedResourceID(resourceID.Extension, null, platform);
                        }

                        data[memberName] = resourceID;

                        referencedResources.Add(resourceID);
                    }
                }

                // Romp up enum values
                else if (memberDynamicType is EnumType)
                {
                    EnumType enumType = memberDynamicType as EnumType;
                    // A null enum value leaves the member out of data.
                    if (value != null)
                    {

                        data[memberName] = enumType.SerializedValueFromString(value as string);
                    }
                }

                // Just take builtin values
                else if (memberDynamicType is BuiltinType)
                {
                    // Builtin values go in unconverted.
                    data[memberName] = value;
                }

                // Lastly, compound types
                else
                {
                    // Reached for structure members and also when the member's type failed to
                    // load, because a null type matches none of the branches above.
                    throw new System.IO.InvalidDataException("Nested structure types are not supported yet!");
                }
            }

            // GetEngineType is passed as the resolver for member types.
            SerializedValue eventDataInstance = eventDataType.FromDictionary(data, GetEngineType);
            return eventDataInstance;
        }

        /// <summary>
        /// Works like ConstructEngineEventDataSerializedValue but returns a plain dictionary and
        /// always derives resource IDs for "pc". engineTypeName stays null when the type cannot be
        /// resolved or is not a structure.
        /// </summary>
        public Dictionary<string, object> ConstructEngineEventDataInstance(AnimationEvent e, out string engineTypeName)
        {
            engineTypeName = null;

            // Find the event's type
            DynamicType t = GetEngineType(e.EventType.EngineDataType);

            if (t == null)
            {
                _logService.LogMessage("COULD NOT LOAD ENGINE DATA TYPE!");
                return null;
            }

            // Make sure it's of structure type (it should be!)
            StructureType eventDataType = t as StructureType;
            if (eventDataType == null)
            {
                _logService.LogMessage("TYPE IS NOT STRUCTURE TYPE!");
                return null;
            }

            engineTypeName = eventDataType.Name;

            // Hash all properties into a dictionary
            var properties = new Dictionary<string, object>();

            foreach (var property in e.Properties)
            {
                // Null property values are dropped, so those members fall back to their defaults.
                if (property.Value != null)
                {
                    properties[property.Name] = property.Value;
                }
            }

            // Collect all property's data
            var data = new Dictionary<string, object>();

            foreach (string memberName in eventDataType.MemberNames)
            {
                PropertyInfo memberPropertyInfo = eventDataType.GetMemberPropertyInfo(memberName);
                DynamicType memberDynamicType = GetEngineType(memberPropertyInfo.DataTypeID);

                object value = null;

                if (properties.Keys.Contains(memberName))
                {
                    value = properties[memberName];
                }
                else
                {
                    value = memberPropertyInfo.GetDefaultValue(GetEngineType);
                }

                // Queue any referenced resources for referencing
                if (value is ResourceID)
                {
                    // There is no IsValid check here, so every ResourceID value, invalid ones
                    // included, is derived.
                    ResourceID resourceID = value as ResourceID;

                    var properties2 = memberPropertyInfo.ParsedConstraintText;
                    string val;
                    if (properties2.TryGetValue("ResourceType", out val))
                    {
                        var resourceTypes = val.Split(',');

                        for (int i = 0; i < resourceTypes.Length - 1; i += 2)
                        {
                            if (resourceTypes[i].Equals(resourceID.Extension, StringComparison.InvariantCultureIgnoreCase))
                            {
                                resourceID = resourceID.CreateDerivedResourceID(resourceTypes[i + 1], null, "pc");
                            }
                        }
                    }

                    if (!resourceID.IsDerived)
                    {
                        resourceID = resourceID.CreateDerivedResourceID(resourceID.Extension, null, "pc");
                    }

                    value = resourceID;
                }

                // Romp up enum values
                else if (memberDynamicType is EnumType)
                {
                    EnumType enumType = memberDynamicType as EnumType;
                    // Non-string enum values are kept unchanged.
                    if (value is string)
                    {

                        value = enumType.SerializedValueFromString(value as string);
                    }
                }

                // Every member gets an entry, even when its value is null or its type is neither
                // builtin nor enum.
                data[memberName] = value;
            }

            return data;
        }

        // Internal API
        internal List<AnimationPropertyDefinition> GetPropertyDefintionsFromEngineType(ResourceID engineType)
        {
            List<AnimationPropertyDefinition> definitions;
            // A cache hit returns the same list object each time, so a change to it is seen by
            // every later caller.
            if (_propertyDefinitions.TryGetValue(engineType, out definitions))
            {
                return definitions;
            }

            definitions = new List<AnimationPropertyDefinition>();

            DynamicType t = GetEngineType(engineType);

            if (t == null)
            {
                _logService.LogMessage("COULD NOT LOAD ENGINE DATA TYPE!");
                return null;
            }

            // Make sure it's of structure type (it should be!)
            StructureType eventDataType = t as StructureType;
            if (eventDataType == null)
            {
                _logService.LogMessage("TYPE IS NOT STRUCTURE TYPE!");
                return null;
            }

            // Store all members
            foreach (string memberName in eventDataType.MemberNames)
            {
                PropertyInfo memberPropertyInfo = eventDataType.GetMemberPropertyInfo(memberName);

                string displayName = memberPropertyInfo.DisplayName;
                // Empty category and help text are replaced with "Properties" and "(No
                // description)"; only the empty string is replaced.
                string category = memberPropertyInfo.Category != "" ? memberPropertyInfo.Category : "Properties";
                string description = memberPropertyInfo.HelpText != "" ? memberPropertyInfo.HelpText : "(No description)";

                DynamicType memberDynamicType = GetEngineType(memberPropertyInfo.DataTypeID);

                List<string> resourceTypes = new List<string>();

                // For builtin types we convert get the CLR type and the default value and forget about the rest
                if (memberDynamicType is BuiltinType)
                {
                    BuiltinType builtinType = memberDynamicType as BuiltinType;

                    Type type;
                    // Both float and double members are exposed as double.
                    if (builtinType.CLRType == typeof(float) || builtinType.CLRType == typeof(double))
                    {
                        type = typeof(double);
                    }
                    else
                    {
                        if (builtinType.CLRType == typeof(ResourceID))
                        {
                            var properties = memberPropertyInfo.ParsedConstraintText;
                            string val;
                            if (properties.TryGetValue("ResourceType", out val))
                            {
                                var types = val.Split(',');

                                // Keeps only the source extensions at even positions: "a,b,c,d"
                                // gives [a, c].
                                for (int i = 0; i < types.Length - 1; i += 2)
                                {
                                    resourceTypes.Add(types[i]);
                                }
                            }
                        }

                        type = builtinType.CLRType;
                    }

                    // ResourceTypes is set only when the constraint listed at least one extension;
                    // otherwise a builtin member gets neither options nor resource types.
                    if (resourceTypes.Count > 0)
                    {
                        definitions.Add(new AnimationPropertyDefinition(memberName, displayName, category, description, type, builtinType.DefaultValue, resourceTypes));
                    }
                    else
                    {
                        definitions.Add(new AnimationPropertyDefinition(memberName, displayName, category, description, type, builtinType.DefaultValue));
                    }
                }

                // For enum we store all names and get a default value (don't look into submember right now)
                else if (memberDynamicType is EnumType)
                {
                    EnumType enumType = memberDynamicType as EnumType;
                    var serializedValue = enumType.DefaultValue as SerializedValue;
                    // The enum default is the Content of its SerializedValue, or an empty string
                    // when the default is not one.
                    string defaultValue = (serializedValue != null) ? serializedValue.Content : "";

                    // Enums are exposed as string properties whose allowed values are the enum's
                    // item names.
                    definitions.Add(new AnimationPropertyDefinition(memberName, displayName, category, description, typeof(string), defaultValue, enumType.ItemNames));
                }

                // Structures for now are not supported
                else
                {
                    // Thrown for structure members and for members whose type failed to load
                    // (null). Nothing is cached, so the next call for this type retries and throws
                    // again.
                    throw new NotImplementedException("Only builtin types and enums are currently supported!");
                }
            }

            // The list is cached only after every member was handled.
            _propertyDefinitions[engineType] = definitions;
            return definitions;
        }

        // Private Helpers 
        private void LoadEventTypeInformation()
        {
            // Each event type read here runs its own OnDeserialized. A nameless event type makes
            // that hook throw out of this load, and _eventTypes then stays null.
            using (var s = Singleton<Tools.Resource.ResourceDatabase>.Instance.LoadResource(new ResourceID("assembly:/_PRO/Animation/eventtypes.at2_config"), 100))
            using (StreamReader r = new StreamReader(s))
            {
                JsonSerializer serializer = new JsonSerializer();
                _eventTypes = serializer.Deserialize(r, typeof(List<AnimationEventType>)) as List<AnimationEventType>;
            }
        }

        private void LoadTrackTypeInformation()
        {
            using (var s = Singleton<Tools.Resource.ResourceDatabase>.Instance.LoadResource(new ResourceID("assembly:/_PRO/Animation/tracktypes.at2_config"), 100))
            using (StreamReader r = new StreamReader(s))
            {
                JsonSerializer serializer = new JsonSerializer();
                _trackTypes = serializer.Deserialize(r, typeof(List<AnimationEventTrackType>)) as List<AnimationEventTrackType>;
            }
        }

        private void LoadTakeTypeInformation()
        {
            using (var s = Singleton<Tools.Resource.ResourceDatabase>.Instance.LoadResource(new ResourceID("assembly:/_PRO/Animation/taketypes.at2_config"), 100))
            using (StreamReader r = new StreamReader(s))
            {
                JsonSerializer serializer = new JsonSerializer();
                _takeTypes = serializer.Deserialize(r, typeof(List<AnimationTakeType>)) as List<AnimationTakeType>;
            }
        }

        /// <summary>
        /// Returns a cached type or loads one. On failure the exception is logged and null is
        /// returned, with nothing cached.
        /// </summary>
        private DynamicType GetEngineType(ResourceID typeID)
        {
            DynamicType t = null;
            if (!_engineTypes.TryGetValue(typeID, out t))
            {
                try
                {
                    t = DynamicType.LoadTypeInfo(typeID);
                    if (t == null)
                    {
                        // A null result is turned into an exception so that it is logged the same
                        // way as a load error.
                        throw new ApplicationException("Type is null!");
                    }

                    _engineTypes[typeID] = t;
                }
                catch (Exception e)
                {
                    _logService.LogException("Could not load type", e, false);
                }
            }

            return t;
        }

        /// <summary>
        /// Yields one AnimationTakeInfo per sub-resource whose properties hold parseable
        /// DurationSeconds and FPS values; other sub-resources are logged and skipped. Missing scan
        /// data gives an empty list, never null.
        /// </summary>
        public List<AnimationTakeInfo> GetAnimationTakeInfo(ResourceID resourceID)
        {
            var takeInfo = new List<AnimationTakeInfo>();

            Tools.Resource.ResourceScanData scanData = Singleton<Tools.Resource.ResourceDatabase>.Instance.GetResourceScanData(resourceID);
            if (scanData != null)
            {
                foreach (Tools.Resource.SubResourceScanData d in scanData.subResources)
                {
                    double duration = 0;
                    double fps = 30.0;

                    string durationProperty = "DurationSeconds";
                    string fpsProperty = "FPS";

                    // Values are parsed with the invariant culture, which matches the dot decimal
                    // separator used in the scan data.
                    if (!d.properties.ContainsKey(durationProperty) || !double.TryParse(d.properties[durationProperty], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out duration))
                    {
                        _logService.LogMessage("ANIMATION TAKE SCANDATA DOESN'T CONTAIN DURATION!");
                        continue;
                    }

                    if (!d.properties.ContainsKey(fpsProperty) || !double.TryParse(d.properties[fpsProperty], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fps))
                    {
                        _logService.LogMessage("ANIMATION TAKE SCANDATA DOESN'T CONTAIN FPS!");
                        continue;
                    }

                    // d.id is the sub-resource ID from which AnimationTakeInfo parses the take
                    // name.
                    takeInfo.Add(new AnimationTakeInfo(d.id, duration, fps));
                }
            }

            return takeInfo;
        }
    }

    /// <summary>
    /// Read-only record of one take: its sub-resource ID, its duration in seconds, its frame rate
    /// and its name.
    /// </summary>
    public class AnimationTakeInfo
    {
        public AnimationTakeInfo(ResourceID resourceID, double duration, double fps)
        {
            ResourceID = resourceID;
            Duration = duration;
            FPS = fps;

            string rootParameters = resourceID.RootParameters;
            // The name is the text between the first character and ".xmdtake". For example, a
            // RootParameters value of "/walk.xmdtake" gives "walk".
            int index = rootParameters.IndexOf(".xmdtake");

            if (index != -1)
            {
                rootParameters = rootParameters.Substring(1, index - 1);

                Name = rootParameters;
            }
            else
            {
                // Without the marker every such take is named "[ERROR]". AnimationMetadata, which
                // matches takes by name, then maps all of these to one take object.
                Name = "[ERROR]";
            }
        }

        public ResourceID ResourceID
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public double Duration
        {
            get; 
            private set;
        }

        public double FPS
        {
            get;
            private set;
        }
    }
}
