/*
 * Plain field holders for packed entity data. EntityTemplate, EntitySceneFile and
 * CppEntityTemplate gather everything about an entity, a scene or a C++ type. The G2Type-tagged
 * classes are the shapes written, with per-instance data (TemplateEntity, TemplateSubEntity,
 * CppEntity) kept apart from the blueprint classes. Since field order is the binary layout,
 * reordering, adding or removing a public field in a tagged class changes what is written.
 */
using System;
using System.Collections.Generic;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.EntityTemplate
{
	// Packed runtime format of template entities, blueprints and C++ entities. The bulk binary
	// serializer writes the public fields in declaration order.

	[Serializable]
	[G2Type("SEntityTemplateReference")]
	public class EntityTemplateReference
	{
		/// <summary>
		/// A new reference has both indices at -1 and entityID at ulong.MaxValue;
		/// EntityTemplate.logicalParent starts as such a reference.
		/// </summary>
		public int entityIndex = -1;
		public string exposedEntity = "";
		public int externalSceneIndex = -1;
		public ulong entityID = ulong.MaxValue;
	}

	[Serializable]
	[G2Type("SEntityTemplateProperty")]
	public class EntityTemplateProperty
	{
		public uint propertyID;
		public object value;
	}

	[Serializable]
	[G2Type("SEntityTemplatePropertyOverride")]
	public class EntityTemplatePropertyOverride
	{
		public EntityTemplateReference propertyOwner;
		public EntityTemplateProperty propertyValue;
	}

	[Serializable]
	[G2Type("SEntityTemplatePinConnection")]
	public class EntityTemplatePinConnection
	{
		/// <summary>
		/// Ends are given as an int plus a pin name. EntitySceneFile and TemplateEntityBlueprint
		/// use this one class for connections and for input and output forwardings.
		/// </summary>
		public int fromID;
		public string fromPinName;
		public int toID;
		public string toPinName;
	}

	[Serializable]
	[G2Type("SEntityTemplatePropertyAlias")]
	public class EntityTemplatePropertyAlias
	{
		public string aliasName;
		public int entityID;
		public string propertyName;
	}

	[Serializable]
	[G2Type("SEntityTemplateEntitySubset")]
	public class EntityTemplateEntitySubset
	{
		public List<int> entities = new List<int>();
	}

	/// <summary>
	/// One entity of a scene file as gathered by the packer; split into a TemplateSubEntity and a
	/// TemplateSubEntityBlueprint when written.
	/// </summary>
	[Serializable]
	public class EntityTemplate
	{
		/// <summary>
		/// Unlike the written classes, EntityTemplate and EntitySceneFile start with every
		/// reference and list filled, so gathering code can add to them without null checks.
		/// </summary>
		public EntityTemplateReference logicalParent = new EntityTemplateReference();
		/// <summary>
		/// logicalParent and entityTypeResourceIndex appear in both TemplateSubEntity and
		/// TemplateSubEntityBlueprint. The property lists match TemplateSubEntity, while entityId,
		/// entityName and the alias, exposed and subset lists match TemplateSubEntityBlueprint.
		/// </summary>
		public int entityTypeResourceIndex;
		public ulong entityId;
		public string entityName;
		public List<EntityTemplateProperty> propertyValues = new List<EntityTemplateProperty>();
		public List<EntityTemplateProperty> postInitPropertyValues = new List<EntityTemplateProperty>();
		public List<EntityTemplatePropertyAlias> propertyAliases = new List<EntityTemplatePropertyAlias>();
		public List<KeyValuePair<string, EntityTemplateReference>> exposedEntities = new List<KeyValuePair<string, EntityTemplateReference>>();
		public List<KeyValuePair<string, int>> exposedInterfaces = new List<KeyValuePair<string, int>>();
		public List<KeyValuePair<string, EntityTemplateEntitySubset>> entitySubsets = new List<KeyValuePair<string, EntityTemplateEntitySubset>>();
	}

	/// <summary>
	/// Everything gathered from one scene, template or brick before it is written.
	/// </summary>
	[Serializable]
	public class EntitySceneFile
	{
		/// <summary>
		/// subType and rootEntityIndex appear in both TemplateEntity and TemplateEntityBlueprint.
		/// propertyOverrides matches TemplateEntity, while the pin lists and overrideDeletes match
		/// TemplateEntityBlueprint.
		/// </summary>
		public int subType;
		public int rootEntityIndex;
		public List<EntityTemplate> entityTemplates = new List<EntityTemplate>();
		public List<EntityTemplatePropertyOverride> propertyOverrides = new List<EntityTemplatePropertyOverride>();
		public List<EntityTemplatePinConnection> pinConnections = new List<EntityTemplatePinConnection>();
		public List<EntityTemplatePinConnection> inputPinForwardings = new List<EntityTemplatePinConnection>();
		public List<EntityTemplatePinConnection> outputPinForwardings = new List<EntityTemplatePinConnection>();
		public List<EntityTemplateReference> overrideDeletes = new List<EntityTemplateReference>();
	}

	[Serializable]
	[G2Type("STemplateSubEntity")]
	public class TemplateSubEntity
	{
		/// <summary>
		/// These fields have no initializers, so logicalParent and the lists stay null until they
		/// are assigned.
		/// </summary>
		public EntityTemplateReference logicalParent;
		public int entityTypeResourceIndex;
		public List<EntityTemplateProperty> propertyValues;
		public List<EntityTemplateProperty> postInitPropertyValues;
	}

	[Serializable]
	[G2Type("STemplateEntity")]
	public class TemplateEntity
	{
		public int subType;
		public int blueprintIndexInResourceHeader;
		public int rootEntityIndex;
		public List<TemplateSubEntity> entityTemplates;
		public List<EntityTemplatePropertyOverride> propertyOverrides;
		/// <summary>
		/// The only list in TemplateEntity with an initializer: it starts empty, while the other
		/// lists start null.
		/// </summary>
		public List<int> externalSceneTypeIndicesInResourceHeader = new List<int>();
	}

	[Serializable]
	[G2Type("STemplateSubEntityBlueprint")]
	public class TemplateSubEntityBlueprint
	{
		public EntityTemplateReference logicalParent;
		public int entityTypeResourceIndex;
		public ulong entityId;
		public string entityName;
		public List<EntityTemplatePropertyAlias> propertyAliases;
		public List<KeyValuePair<string, EntityTemplateReference>> exposedEntities;
		public List<KeyValuePair<string, int>> exposedInterfaces;
		public List<KeyValuePair<string, EntityTemplateEntitySubset>> entitySubsets;
	}

	[Serializable]
	[G2Type("STemplateEntityBlueprint")]
	public class TemplateEntityBlueprint
	{
		public int subType;
		public int rootEntityIndex;
		public List<TemplateSubEntityBlueprint> entityTemplates;
		/// <summary>
		/// As in TemplateEntity, this list alone starts empty; the pin lists and overrideDeletes
		/// start null.
		/// </summary>
		public List<int> externalSceneTypeIndicesInResourceHeader = new List<int>();
		public List<EntityTemplatePinConnection> pinConnections;
		public List<EntityTemplatePinConnection> inputPinForwardings;
		public List<EntityTemplatePinConnection> outputPinForwardings;
		public List<EntityTemplateReference> overrideDeletes;
	}

	/// <summary>
	/// A C++ entity type as gathered by the packer; split into a CppEntity and a
	/// CppEntityBlueprint when written.
	/// </summary>
	public class CppEntityTemplate
	{
		/// <summary>
		/// CppEntityTemplate carries neither [Serializable] nor G2Type. typeName and subsets match
		/// CppEntityBlueprint and propertyValues matches CppEntity, while moduleName is in neither.
		/// </summary>
		public string moduleName;
		public TypeName typeName;
		public List<CppEntitySubsetInfo> subsets;
		public List<EntityTemplateProperty> propertyValues;
	}

	[Serializable]
	[G2Type("SCppEntitySubsetInfo")]
	public class CppEntitySubsetInfo
	{
		public string name;
		public uint flags;
	}

	[Serializable]
	[G2Type("SCppEntity")]
	public class CppEntity
	{
		public int blueprintIndexInResourceHeader;
		public List<EntityTemplateProperty> propertyValues;
	}

	[Serializable]
	[G2Type("SCppEntityBlueprint")]
	public class CppEntityBlueprint
	{
		public TypeName typeName;
		public List<CppEntitySubsetInfo> subsets;
	}
}
