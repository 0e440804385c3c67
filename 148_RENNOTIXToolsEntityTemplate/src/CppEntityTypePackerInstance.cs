using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Moduleinfo;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PropertyInfo = RENNOTIX.Tools.TypeSystem.PropertyInfo;

namespace RENNOTIX.Tools.EntityTemplate
{
	class CppEntityTypePackerInstance
	{
		private Set<ResourceID> dynamicDependencies;
		private PropertyInfoHelper propertyInfoHelper;

		public bool PackResource
			(
				IResourcePackerContext context,
				ResourceID idSource,
				ResourceID idTarget,
				Dictionary<string, string> options
			)
		{
			bool bOutputBlueprint = options.ContainsKey("outputBlueprint");

			// read the platform to compile for
			string platform;
			// When no "t" option is given the platform defaults to pc, and its endianness drives
			// all of the output.
			if (!options.TryGetValue("t", out platform)) platform = "pc";
			bool littleEndian = Singleton<TargetPlatformFactory>.Instance[platform].LittleEndian;

			// read all module info's that are needed to get the requested data
			var collectedTypes = new ModuleInfoTypeCollection(idSource.Root);

			string moduleName = string.Empty;
			try
			{
				// determine the module name for the given type
				moduleName = collectedTypes.FindModuleName(idSource.Root);
			}
			catch (KeyNotFoundException)
			{
				context.ReportError(string.Format("Module '{0}' not found in the list of loaded modules", idSource.Root));
				return false;
			}
			
			// this should never happen
			if (string.IsNullOrEmpty(moduleName)) { return false; }
			
			// find the class from the resource path (the resource id is currently broken by module info plugins)
			var subResourcePath = idSource.RootParameters.ToLowerInvariant();
			// Only ".class" sub-resources can be packed; for anything else the pack fails without
			// reporting an error.
			if (!subResourcePath.EndsWith(".class")) 
			{
				return false;	// template is not supported for types other than class
			}
			subResourcePath = subResourcePath.Substring(0, subResourcePath.LastIndexOf('.'));


			// These are reset for every pack, and propertyInfoHelper adds to this set while
			// default values are resolved.
			dynamicDependencies = new Set<ResourceID>();
			propertyInfoHelper  = new PropertyInfoHelper(dynamicDependencies);

			// convert the module information into an entity type instance ( this is what a class so much more than 
			// its module info )
			EntityType entityType = GetEntityType(context, idSource, collectedTypes);
			if (entityType == null)
			{
				return false;
			}

			//Do not pack abstract types... or should we?
			if (entityType.Attributes.ContainsKey("ABSTRACT"))
			{
				context.ReportError(string.Format("Abstract type : '{0}'", idSource));
				return false;
			}

			CppEntityTemplate template = new CppEntityTemplate();
			template.moduleName		= moduleName;
			template.typeName		= (TypeName)subResourcePath;

			// determine all the values of all the properties of the type
			EntitySubsetUtil.EntitySubsetData subsetData = EntitySubsetUtil.GetEntitySubsetData(entityType.Attributes);
			if (subsetData == null)
			{
				return false;
			}
			template.subsets = new List<CppEntitySubsetInfo>(BuildSubsetInfos(subsetData).Values);

			string extension = bOutputBlueprint ? "CBLU" : "CPPT";
			ResourceHeader resourceHeader = new ResourceHeader(extension, platform);

			Dictionary<SerializedValue, DynamicType> serializedValuesMap = new Dictionary<SerializedValue, DynamicType>();
			if (!InitProperties(template, entityType, resourceHeader, context, serializedValuesMap, bOutputBlueprint))
			{
				return false;
			}

			SerializedValueConverterWithTypeOverride converterWithTypeOverride = new SerializedValueConverterWithTypeOverride(serializedValuesMap);

			// Serialized values can be converted only after InitProperties has recorded each
			// value's dynamic type in the map.
			foreach (EntityTemplateProperty prop in template.propertyValues)
			{
				if (prop.value is SerializedValue)
				{
					prop.value = converterWithTypeOverride.ConvertToConcreteType((SerializedValue)prop.value, propertyInfoHelper);
				}
			}

			object serializableObject = null;
			if (bOutputBlueprint)
			{
				//We are outputting a blueprint
				serializableObject = BuildBlueprint(template);
			}
			else
			{
				//We are outputting an entity pointing at a blueprint
				ResourceID idBlueprint = idSource.CreateDerivedResourceID("entityblueprint"); 
				// The idBlueprint argument is not stored; the blueprint link is made through the
				// header index set just below.
				serializableObject = BuildEntity(template, idBlueprint);

				//The blueprint is marked as a static resource
				int iIDBlueprint = resourceHeader.AddReferencedResource(idBlueprint, ResourceHeader.EResourceReferenceFlags.Mandatory);
				(serializableObject as CppEntity).blueprintIndexInResourceHeader = iIDBlueprint;
			}
			//Serialize the templateObject based on the reflected data in the EntityTemplate and CppEntity class.
			BinarySerializationHelper.BinaryBulkSerializer instance = BinarySerializationHelper.GetStockBinaryBulkSerializer();
			// The serializer writes into resourceHeader, so DataSize is set and the header written
			// only after serialization.
			byte[] data = instance.Serialize(serializableObject, littleEndian ? Endianness.Little : Endianness.Big, resourceHeader, null);
			BinarySerializationHelper.ReleaseStockBinaryBulkSerializer(ref instance);
			resourceHeader.DataSize = data.Length;

			//Write to the stream
			using (Stream resource = Singleton<ResourceDatabase>.Instance.CreateResource(idTarget))
			{
				using (Stream stream = resource)
				{
					resourceHeader.WriteToStream(stream, littleEndian);
					stream.Write(data, 0, data.Length);
					stream.Flush();
				}
			}

			var allDependencies = new List<ResourceID>();
			allDependencies.AddRange(collectedTypes.ModuleInfoList);
			allDependencies.AddRange(this.dynamicDependencies);
			Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(allDependencies);
			return true;
		}

		//
		//  Private member functions:
		//
		private uint ComputePropertyIDFromPropertyName(string propertyName)
		{
			// Property ids are the CRC32 of the ASCII name, so two names with the same hash would
			// share an id.
			return CRC32.Compute(Encoding.ASCII.GetBytes(propertyName));
		}

		/// <summary>
		/// Builds an entity instance
		/// </summary>
		/// <param name="idBlueprint">The id of the blueprint that this entity inherits from.</param>
		public CppEntity BuildEntity(CppEntityTemplate cppEntity, ResourceID idBlueprint)
		{
			return new CppEntity()
			{
				propertyValues = cppEntity.propertyValues
			};
		}

		/// <summary>
		/// Creates a CppEntityBlueprint corresponding to the passed in cpp entity template.
		/// </summary>
		public CppEntityBlueprint BuildBlueprint(CppEntityTemplate cppEntity)
		{
			return new CppEntityBlueprint()
			{
				typeName	= cppEntity.typeName,
				subsets		= cppEntity.subsets
			};
		}
		
		private EntityType GetEntityType(IResourcePackerContext context, ResourceID sourceID, ModuleInfoTypeCollection collectedTypes)
		{
			try
			{
				var classInfo = collectedTypes[sourceID] as ClassInfo;

				if (classInfo == null)
				{
					context.ReportError(string.Format("Unknown type '{0}'", sourceID));
					return null;
				}
				else
				{
					return TypeConverter.ConvertToEntityType(classInfo, collectedTypes);
				}
			}
			catch (ConvertException)
			{
				context.ReportError(string.Format("Failed to convert {0} to EntityType", sourceID));
				return null;
			}
		}

		private bool InitProperties(CppEntityTemplate template, EntityType entityType, ResourceHeader resourceHeader, IResourcePackerContext context, Dictionary<SerializedValue, DynamicType> serializedValuesMap, bool bOutputBlueprint)
		{
			// set the property values of the type
			template.propertyValues = new List<EntityTemplateProperty>();
			foreach (PropertyInfo property in entityType.PropertyInfos)
			{
				EntityTemplateProperty entry = new EntityTemplateProperty();
				entry.propertyID	= ComputePropertyIDFromPropertyName(property.Name);
				entry.value			= propertyInfoHelper.GetDefaultValue(property);
				template.propertyValues.Add(entry);

				// Runtime resource ids are replaced with an empty ResourceID, which the validity
				// check below then skips.
				if (entry.value is RuntimeResourceID)
                {
                    entry.value = new ResourceID();
                }
                
                // only add dependencies if the resource property is an actual file
				if (entry.value is ResourceID)
				{

					bool bStreamable			= property.Streamable;
					bool bMediaStreamable		= property.MediaStreamable;
					bool bResourcePtr			= property.DataTypeID.ToString().ToLower().Contains("resourceptr");
					// Media-streamable takes precedence over streamable; when neither is set, the
					// default flags are used.
					ResourceHeader.EResourceReferenceFlags RResourceFlags = bMediaStreamable ?
						ResourceHeader.EResourceReferenceFlags.MediaStreamed :
						(
							bStreamable ?
							ResourceHeader.EResourceReferenceFlags.StateStreamed : 
							default(ResourceHeader.EResourceReferenceFlags)
						);

					// A resource pointer that can't be edited at run time, nor is constant after
					// start, is rejected.
					if (!property.IsRunTimeEditableOrConstAfterStart)
					{
						if (bResourcePtr)
						{
							context.ReportError(string.Format("Resource ptr property {0} can not be DESIGNONLY.", property.Name));
							return false;
						}
					}

					ResourceID v = (ResourceID)entry.value;
					// Only valid, derived ids become header references.
					if (v.IsValid && v.IsDerived)
					{
						resourceHeader.AddReferencedResource(v, RResourceFlags);
					}
				}

				if (entry.value is SerializedValue)
				{
					// The map is keyed by value, and the first property's dynamic type wins for
					// values that are equal.
					if (!serializedValuesMap.ContainsKey((SerializedValue)entry.value))
					{
						serializedValuesMap.Add(((SerializedValue)entry.value), propertyInfoHelper.GetDataDynamicType(property));
					}
				}
			}

			return true;
		}

		private void AddToSubsetInfo(Dictionary<string, CppEntitySubsetInfo> subsetInfos, HashSet<string> attributeInfo, uint flag)
		{
			CppEntitySubsetInfo info;
			foreach (string name in attributeInfo)
			{
				if (subsetInfos.TryGetValue(name, out info))
				{
					// A subset name that appears in several lists gets the access flags of each
					// list combined with OR.
					info.flags |= (flag);
				}
				else
				{
					info = new CppEntitySubsetInfo();
					info.name = name;
					info.flags = flag;
					subsetInfos.Add(name, info);
				}
			}
		}

		private Dictionary<string, CppEntitySubsetInfo> BuildSubsetInfos(EntitySubsetUtil.EntitySubsetData subsetData)
		{
			var subsetInfos = new Dictionary<string, CppEntitySubsetInfo>();

			AddToSubsetInfo(subsetInfos, subsetData.belongsTo,		(uint)EntitySubsetUtil.EntitySubsetAccess.Member);
			AddToSubsetInfo(subsetInfos, subsetData.exposes,		(uint)EntitySubsetUtil.EntitySubsetAccess.Exposed);
			AddToSubsetInfo(subsetInfos, subsetData.exposesChildSet,(uint)EntitySubsetUtil.EntitySubsetAccess.ExposedChildSet);

			return subsetInfos;
		}

		private static void Write(Stream stream, string value)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(value);
			stream.Write(bytes, 0, bytes.Length);
			stream.Write(_terminator, 0, 1);
		}


		private static readonly byte[] _terminator = new byte[1];
	}
}
