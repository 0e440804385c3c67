// Stand-in for the game's own type-info tools, which are not in the code base: packs
// "[modules:/<module>.moduleinfo?<type>.class].pc_typeinfo" from the module info, as the
// XML form DynamicType.LoadTypeInfo reads. An enum becomes an EnumType, a class that the tools' type
// manager names the builtin type of that name, any other class a StructureType of its properties. An
// instance of a template class ("tarray<zresourceid >.class", its parameters the type-info IDs that
// TypeCollection.GetResourceID derives the target with) is the builtin type of the editor type
// ClassInfo.Instantiate makes (List<T> of a builtin element), else a VariableSizeArrayType.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Moduleinfo;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;

namespace GameTypeInfoPacker
{
	public class TypeInfoPacker : IResourcePacker
	{
		// The type manager knows the [G2Type] types of the loaded assemblies only; 147's EntityReference
		// (ZEntityRef) is named before any type is packed, whether or not 147 is loaded yet.
		static TypeInfoPacker()
		{
			TypeManager.Instance.RegisterRuntimeGeneratedType(typeof(EntityReference));
		}

		public bool PackResource(IResourcePackerContext context, ResourceID sourceID, ResourceID targetID, Dictionary<string, string> options)
		{
			var types = new ModuleInfoTypeCollection(sourceID.Root);
			TypeInfo info = types[sourceID];
			string name = sourceID.RootParameters.Substring(0, sourceID.RootParameters.LastIndexOf('.'));
			string baseName = TypeCollection.DecomposeTypeName(name, out List<string> parameterNames);
			DynamicType type;
			if (info == null && parameterNames.Count > 0 && types.FindClassInfo(baseName) != null)
			{
				var parameters = targetID.Parameters.Select(p => new ResourceID(p.Trim())).ToList();
				var instance = (ClassInfo)types.FindClassInfo(baseName).Instantiate(parameters, new Set<ResourceID>());
				if (instance != null)
					type = new BuiltinType(name, instance.editortype, new[] { types.GetResourceID(baseName) }.Concat(parameters).ToList());
				else
					type = new VariableSizeArrayType(name, parameters[0]);
			}
			else if (info is EnumInfo enumInfo)
			{
				type = new EnumType(enumInfo.name, enumInfo.items.Select(i => i.name).ToList(), enumInfo.items.Select(i => i.value).ToList(),
					enumInfo.items.Select(i => i.displayname ?? i.name).ToList(), enumInfo.taggedForFullParsing);
			}
			else if (info is ClassInfo classInfo && classInfo.entity == null)
			{
				if (TypeManager.Instance.GetTypeInfo(classInfo.name) != null)
					type = new BuiltinType(classInfo.name, classInfo.name);
				else
					type = new StructureType(classInfo.name, (classInfo.properties ?? new List<RENNOTIX.Tools.Moduleinfo.PropertyInfo>()).ToDictionary(p => p.Name,
						p => new RENNOTIX.Tools.TypeSystem.PropertyInfo(p.Name, types.GetResourceID(p.Type), new Dictionary<string, string>())), "");
			}
			else
			{
				context.ReportError(string.Format("{0}: no struct or enum named {1} in the module", sourceID, name));
				return false;
			}

			using (var stream = Singleton<ResourceDatabase>.Instance.CreateResource(targetID))
			using (XmlWriter writer = XmlWriter.Create(stream))
				G2XmlSerializer.DefaultInstance.SerializeWithName(typeof(object), type, "root", writer);
			Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(types.ModuleInfoList.ToList());
			return true;
		}
	}
}
