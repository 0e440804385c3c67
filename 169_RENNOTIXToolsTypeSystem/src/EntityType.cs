/*
 * Describes an entity type: its name, its runtime type and blueprint resource IDs, a source
 * template, supported type names, property, input and output pin and exposed-entity descriptors,
 * referenced types, and a multimap of attribute overrides. Serialize and Deserialize write and
 * read these fields in one fixed order, so the two must change together. The static
 * FlattenAttributeOverrides and MergeAttributeOverrides resolve keys prefixed with '+' or '-'. The
 * Attributes and IsHidden views are computed from the stored overrides on each access. Display
 * names come from the source template when one is set and from the type name otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Exchange;

namespace RENNOTIX.Tools.TypeSystem
{
	[Serializable]
	[G2Type("SEntityTypeDescriptor")]
	public sealed class EntityType : IEntityContract
	{
		public static readonly ResourceID SCENE_TYPE_RESOURCE = new ResourceID("$Scene");
		public static readonly ResourceID BRICK_TYPE_RESOURCE = new ResourceID("[modules:/runtime.entity.moduleinfo?ZBrickEntity.class].entitytype");

		private string typeName;
		/// <summary>
		/// Keys may carry a '+' or '-' prefix; the raw entries are kept here and resolved by
		/// FlattenAttributeOverrides only when Attributes is read.
		/// </summary>
		private MultiMap<string, string> attributeOverrides = new MultiMap<string, string>();
		private ResourceID typeSourceTemplate = new ResourceID();
		private ResourceID runtimeType = new ResourceID();
		private ResourceID runtimeBlueprint = new ResourceID();
		private List<string> supportedTypes = new List<string>();
		private List<PropertyInfo> properties = new List<PropertyInfo>();
		private List<PinInfo> inputPins = new List<PinInfo>();
		private List<PinInfo> outputPins = new List<PinInfo>();
		private List<ExposedEntityInfo> exposedEntities = new List<ExposedEntityInfo>();
		private List<ResourceID> referencedEntityTypes = new List<ResourceID>();

		#region Constructors

		/// <summary>
		/// Leaves typeName null until TypeName is set or Deserialize fills it in.
		/// </summary>
		public EntityType()
		{

		}

		public EntityType(string typeName)
		{
			this.typeName = typeName;
		}

		public override string ToString()
		{
			return typeName;
		}

		#endregion // Constructors

		#region Serialization

		/// <summary>
		/// Returns null for a null stream. Every collection is replaced with a fresh instance
		/// before being filled, so nothing from the field initialisers survives.
		/// </summary>
		public static EntityType Deserialize(Stream stream)
		{
			if (stream == null) return null;

			EntityType entityType = new EntityType();
			entityType.typeName = SerializationHelper.DeserializeString(stream);

			entityType.attributeOverrides = new MultiMap<string, string>();
			// The delegate's own stream argument is not used; key and value are read from the
			// outer stream, key first, matching the order Serialize writes them.
			SerializationHelper.DeserializeIntoCollection(stream, entityType.attributeOverrides, delegate(Stream dummy)
			{
				string key = SerializationHelper.DeserializeString(stream);
				string value = SerializationHelper.DeserializeString(stream);
				return new KeyValuePair<string, string>(key, value);
			});

			entityType.typeSourceTemplate = SerializationHelper.DeserializeResourceID(stream);
			entityType.runtimeType = SerializationHelper.DeserializeResourceID(stream);
			entityType.runtimeBlueprint = SerializationHelper.DeserializeResourceID(stream);
			entityType.supportedTypes = new List<string>();
			SerializationHelper.DeserializeIntoCollection(stream, entityType.supportedTypes, SerializationHelper.DeserializeString);
			entityType.properties = new List<PropertyInfo>();
			SerializationHelper.DeserializeIntoCollection(stream, entityType.properties, PropertyInfo.Deserialize);
			entityType.inputPins = new List<PinInfo>();
			SerializationHelper.DeserializeIntoCollection(stream, entityType.inputPins, PinInfo.Deserialize);
			entityType.outputPins = new List<PinInfo>();
			SerializationHelper.DeserializeIntoCollection(stream, entityType.outputPins, PinInfo.Deserialize);
			entityType.exposedEntities = new List<ExposedEntityInfo>();
			SerializationHelper.DeserializeIntoCollection(stream, entityType.exposedEntities, ExposedEntityInfo.Deserialize);
			entityType.referencedEntityTypes = new List<ResourceID>();
			SerializationHelper.DeserializeIntoCollection(stream, entityType.referencedEntityTypes, SerializationHelper.DeserializeResourceID);

			return entityType;
		}

		/// <summary>
		/// Writes fields in the exact order Deserialize reads them. Adding, removing or reordering
		/// a field here needs the same change there, or every later field is read from the wrong
		/// bytes.
		/// </summary>
		public static void Serialize(Stream stream, EntityType entityType)
		{
			SerializationHelper.SerializeString(stream, entityType.typeName);
			SerializationHelper.SerializeCollection(stream, entityType.attributeOverrides, delegate(Stream dummy, KeyValuePair<string, string> kvp)
			{
				SerializationHelper.SerializeString(stream, kvp.Key);
				SerializationHelper.SerializeString(stream, kvp.Value);
			});
			SerializationHelper.SerializeResourceID(stream, entityType.typeSourceTemplate);
			SerializationHelper.SerializeResourceID(stream, entityType.runtimeType);
			SerializationHelper.SerializeResourceID(stream, entityType.runtimeBlueprint);
			SerializationHelper.SerializeCollection(stream, entityType.supportedTypes, SerializationHelper.SerializeString);
			SerializationHelper.SerializeCollection(stream, entityType.properties, PropertyInfo.Serialize);
			SerializationHelper.SerializeCollection(stream, entityType.inputPins, PinInfo.Serialize);
			SerializationHelper.SerializeCollection(stream, entityType.outputPins, PinInfo.Serialize);
			SerializationHelper.SerializeCollection(stream, entityType.exposedEntities, ExposedEntityInfo.Serialize);
			SerializationHelper.SerializeCollection(stream, entityType.referencedEntityTypes, SerializationHelper.SerializeResourceID);
		}

		#endregion // Serialization

		#region Properties

		public bool IsHidden
		{
			// Reads the flattened view, so a "HIDDEN" or "+HIDDEN" override makes the type hidden,
			// while a "-HIDDEN" entry on its own does not.
			get { return Attributes.ContainsKey("HIDDEN"); }
		}

		public IList<string> SupportedTypes
		{
			// Returns the live list, so changes made by callers alter this entity type directly.
			get { return supportedTypes; }
		}

		#endregion // Properties
		#region Operations (Pin)

		/// <summary>
		/// Returns the live list. The Try, Get and Has lookups below all match on an exact,
		/// case-sensitive Name compared with string ==.
		/// </summary>
		public IList<PinInfo> InputPinInfos
		{
			get { return inputPins; }
		}

		public bool TryGetInputPinInfo(string name, out PinInfo value)
		{
			return InputPinInfos.TryGetValue(out value, delegate(PinInfo p) { return p.Name == name; });
		}

		public PinInfo GetInputPinInfo(string name)
		{
			return InputPinInfos.GetValue(delegate(PinInfo p) { return p.Name == name; });
		}

		public bool HasInputPinInfo(string name)
		{
			return InputPinInfos.Contains(delegate(PinInfo p) { return p.Name == name; });
		}

		public IList<PinInfo> OutputPinInfos
		{
			// Returns the live list; the output-pin lookups follow the same exact-name rule as the
			// input pins.
			get { return outputPins; }
		}

		public bool TryGetOutputPinInfo(string name, out PinInfo value)
		{
			return OutputPinInfos.TryGetValue(out value, delegate(PinInfo p) { return p.Name == name; });
		}

		public PinInfo GetOutputPinInfo(string name)
		{
			return OutputPinInfos.GetValue(delegate(PinInfo p) { return p.Name == name; });
		}

		public bool HasOutputPinInfo(string name)
		{
			return OutputPinInfos.Contains(delegate(PinInfo p) { return p.Name == name; });
		}

		#endregion
		#region Operations (Property)

		public IList<PropertyInfo> PropertyInfos
		{
			// Returns the live list; property lookups match on exact, case-sensitive Name.
			get { return properties; }
		}

		public bool TryGetPropertyInfo(string name, out PropertyInfo value)
		{
			return PropertyInfos.TryGetValue(out value, delegate(PropertyInfo p) { return p.Name == name; });
		}

		public PropertyInfo GetPropertyInfo(string name)
		{
			return PropertyInfos.GetValue(delegate(PropertyInfo p) { return p.Name == name; });
		}

		public bool HasPropertyInfo(string name)
		{
			return PropertyInfos.Contains(delegate(PropertyInfo p) { return p.Name == name; });
		}


		#endregion
		#region Operations (ExposedEntity)

		public IList<ExposedEntityInfo> ExposedEntityInfos
		{
			// Returns the live list; exposed-entity lookups match on exact, case-sensitive Name.
			get { return exposedEntities; }
		}

		public bool TryGetExposedEntityInfo(string name, out ExposedEntityInfo value)
		{
			return ExposedEntityInfos.TryGetValue(out value, delegate(ExposedEntityInfo e) { return e.Name == name; });
		}

		public ExposedEntityInfo GetExposedEntityInfo(string name)
		{
			return ExposedEntityInfos.GetValue(delegate(ExposedEntityInfo e) { return e.Name == name; });
		}

		public bool HasExposedEntityInfo(string name)
		{
			return ExposedEntityInfos.Contains(delegate(ExposedEntityInfo p) { return p.Name == name; });
		}

		#endregion

		public string TypeName
		{
			get { return typeName; }
			set { typeName = value; }
		}

		public ResourceID RuntimeType
		{
			get { return runtimeType; }
			set { runtimeType = value; }
		}

		public ResourceID RuntimeBlueprint
		{
			get { return runtimeBlueprint; }
			set { runtimeBlueprint = value; }
		}

		#region Properties (Derived)

		public string GetShortDisplayName()
		{
			// Without a template, the method returns the last dot-separated segment of the type
			// name; for example, "a.b.Door" gives "Door".
			if (typeSourceTemplate.IsEmpty)
			{
				return typeName.Split('.').Last();
			}

			string shortDisplayName = "";

			// the true type source template is never a derived type
			ResourceID trueTypeSourceTemplate = typeSourceTemplate.IsDerived ? typeSourceTemplate.SourceResourceID : typeSourceTemplate;

			// Splits the resolved template's root parameters on commas, using the "()[]" bracket
			// set, and takes the first piece with one leading '/' removed; a first piece of
			// "/Door" yields "Door". If there are no pieces, the type name is used.
			string[] entityInfoParameters = StringUtil.SplitWithParentheses(trueTypeSourceTemplate.RootParameters, 0, ',', "()[]");
			if (entityInfoParameters.Length > 0)
			{
				shortDisplayName = entityInfoParameters[0];
				if (shortDisplayName.StartsWith("/")) shortDisplayName = shortDisplayName.Substring(1);
			}
			else
			{
				shortDisplayName = typeName;
			}

			return shortDisplayName;
		}

		public string GetLongDisplayName()
		{
			// Returns the full template string when a template is set, otherwise the plain type
			// name.
			if (typeSourceTemplate.IsEmpty)
			{
				return typeName;
			}

			return typeSourceTemplate.ToString();
		}

		/// <summary>
		/// flattens the attribute overrides
		/// </summary>
		/// <param name="attributeOverrides">attribute overrides</param>
		/// <returns> flattened overrides (i.e. a set of results after processing all the '+' and '-' overrides to generate overrides by name)</returns>
		public static MultiMap<string, string> FlattenAttributeOverrides(IEnumerable<KeyValuePair<string, string>> attributeOverrides)
		{
			// Builds a new map and leaves the input unchanged. A '+key' entry is stored under key,
			// a '-key' entry is dropped, and an unprefixed entry is copied as it is. For example,
			// ("+TAG","a"), ("-TAG","b") and ("COLOR","red") give TAG=a and COLOR=red.
			MultiMap<string, string> overrides = new MultiMap<string, string>();

			foreach (KeyValuePair<string, string> o in attributeOverrides)
			{
				if (o.Key.StartsWith("+"))
				{
					string key = o.Key.Substring(1);
					overrides.Add(key, o.Value);
				}
				else if (o.Key.StartsWith("-"))
				{
					// can't subtract when we have no base... don't do anything
				}
				else
				{
					overrides.Add(o);
				}
			}

			return overrides;
		}

		/// <summary>
		/// merges attribute overrides
		/// </summary>
		/// <param name="baseAttributeOverrides"> base overrides</param>
		/// <param name="attributeOverrides">override attributes to merge</param>
		public static void MergeAttributeOverrides(MultiMap<string, string> baseAttributeOverrides, IEnumerable<KeyValuePair<string, string>> attributeOverrides)
		{
			// Changes baseAttributeOverrides in place and applies entries in order, so later
			// entries win. An exact key/value pair that is already present is skipped.
			foreach (KeyValuePair<string, string> o in attributeOverrides)
			{
				if (o.Key.StartsWith("+"))
				{
					// add if it's not already there
					if (!baseAttributeOverrides.Contains(o))
					{
						// For a '+' entry, the same value is removed under the plain key and under
						// the '-' key, and then the '+' pair is stored. For example, a base
						// holding ("-TAG","a") merged with ("+TAG","a") ends up holding only
						// ("+TAG","a").
						string key = o.Key.Substring(1);

						// remove any negatives or previous pluses first
						baseAttributeOverrides.Remove(key, o.Value);
						baseAttributeOverrides.Remove('-' + key, o.Value);

						baseAttributeOverrides.Add(o);
					}
				}
				else if (o.Key.StartsWith("-"))
				{
					// add if it's not already there
					if (!baseAttributeOverrides.Contains(o))
					{
						// Mirrors the '+' case: the same value is removed under the plain key and
						// under the '+' key, and then the '-' pair is stored.
						string key = o.Key.Substring(1);

						// remove any positives or previous negatives first
						baseAttributeOverrides.Remove(key, o.Value);
						baseAttributeOverrides.Remove('+' + key, o.Value);

						baseAttributeOverrides.Add(o);
					}
				}
				else
				{
					// remove any pluses or negatives or previous values
					string key = o.Key;
					// An unprefixed entry calls the single-argument Remove, which takes no value,
					// for the '+', '-' and plain forms of the key before adding itself.
					baseAttributeOverrides.Remove('+' + key);
					baseAttributeOverrides.Remove('-' + key);
					baseAttributeOverrides.Remove(key);

					baseAttributeOverrides.Add(o);
				}
			}
		}

		public MultiMap<string, string> Attributes
		{
			get
			{
				// Flattened afresh into a new map on every read, so edits made to the result are
				// not stored; write through AttributeOverrides instead.
				return FlattenAttributeOverrides(attributeOverrides);
			}
		}

		public MultiMap<string, string> AttributeOverrides
		{
			get { return attributeOverrides; }
			set { attributeOverrides = value; }
		}

		public ResourceID TypeSourceTemplate
		{
			get { return typeSourceTemplate; }
			set { typeSourceTemplate = value; }
		}

		public List<ResourceID> ReferencedEntityTypes
		{
			// Returns the live list, so callers can add or remove references in place.
			get { return referencedEntityTypes; }
		}

		#endregion // Properties (Derived)

		/// <summary>
		/// Copies each collection into a new container, so adding or removing entries on the clone
		/// leaves the original's collections untouched. The elements and ResourceID values
		/// themselves are carried over as they are.
		/// </summary>
		public EntityType Clone()
		{
			return new EntityType
			{
				typeName = this.typeName,
				attributeOverrides = new MultiMap<string, string>(attributeOverrides),
				typeSourceTemplate = this.typeSourceTemplate,
				runtimeType = this.runtimeType,
				runtimeBlueprint = this.runtimeBlueprint,
				supportedTypes = new List<string>(supportedTypes),
				properties = new List<PropertyInfo>(properties),
				inputPins = new List<PinInfo>(inputPins),
				outputPins = new List<PinInfo>(outputPins),
				exposedEntities = new List<ExposedEntityInfo>(exposedEntities),
				referencedEntityTypes = new List<ResourceID>(referencedEntityTypes)
			};
		}

		/// <summary>
		/// Updates the typeinfo and entitybp resource IDs if it was actually an entity resource ID
		/// </summary>
		/// <param name="entityTypeInfoID"></param>
		public void SetRuntimeTypeAndBlueprint(ResourceID entityTypeInfoID)
		{
			// The whole ID is lowercased before both derived IDs are built. RuntimeType and
			// RuntimeBlueprint therefore differ only in the extension passed to
			// ReplacePlatformNeutralExtension.
			entityTypeInfoID = new ResourceID(entityTypeInfoID.ToString().ToLowerInvariant());
			this.RuntimeType = entityTypeInfoID.ReplacePlatformNeutralExtension("entitytype");
			this.RuntimeBlueprint = entityTypeInfoID.ReplacePlatformNeutralExtension("entityblueprint");
		}
	}
}
