using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// Maps .NET types to their G2 type names and back. The TypeInfoBase handlers of this assembly
	/// are known from the start; ScanForTypes adds the handlers and the [G2Type] types of every
	/// loaded assembly, RegisterRuntimeGeneratedType a type made at run time.
	/// </summary>
	public sealed class TypeManager
	{
		private static readonly TypeManager instance = new TypeManager();
		private const string TArrayPrefix = "TArray<";

		private readonly object lockObj = new object();
		private readonly Dictionary<string, TypeInfoBase> typeInfosByName = new Dictionary<string, TypeInfoBase>();
		private readonly Dictionary<Type, TypeInfoBase> typeInfosByType = new Dictionary<Type, TypeInfoBase>();
		private readonly HashSet<Assembly> scannedAssemblies = new HashSet<Assembly>();

		private TypeManager()
		{
			foreach (Type type in typeof(TypeManager).Assembly.GetTypes().Where(IsTypeInfoHandler))
			{
				Register((TypeInfoBase)Activator.CreateInstance(type, true));
			}
			// The type name of a null ZVariant (TypeID.VOID_TYPEID).
			Register(new NamedTypeInfo(typeof(void), "void"));
			// The engine's names of the primitive types.
			Register(new NamedTypeInfo(typeof(bool), "bool"));
			Register(new NamedTypeInfo(typeof(sbyte), "int8"));
			Register(new NamedTypeInfo(typeof(byte), "uint8"));
			Register(new NamedTypeInfo(typeof(short), "int16"));
			Register(new NamedTypeInfo(typeof(ushort), "uint16"));
			Register(new NamedTypeInfo(typeof(int), "int32"));
			Register(new NamedTypeInfo(typeof(uint), "uint32"));
			Register(new NamedTypeInfo(typeof(long), "int64"));
			Register(new NamedTypeInfo(typeof(ulong), "uint64"));
			Register(new NamedTypeInfo(typeof(float), "float32"));
			Register(new NamedTypeInfo(typeof(double), "float64"));
			// Repository ids on entities (the properties of RepositoryIdPropertyNames) hold Guids.
			Register(new NamedTypeInfo(typeof(Guid), "ZGuid"));
		}

		public static TypeManager Instance
		{
			get { return instance; }
		}

		public void ScanForTypes()
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				lock (lockObj)
				{
					// An assembly that another thread was defining by Reflection.Emit while Mono's
					// GetAssemblies ran can come back from it from then on as a plain one (IsDynamic
					// false) with no Location, and GetTypes on it aborts the process.
					if (assembly.IsDynamic || assembly.Location.Length == 0 || !scannedAssemblies.Add(assembly))
					{
						continue;
					}
				}

				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException ex)
				{
					types = ex.Types.Where(t => t != null).ToArray();
				}

				foreach (Type type in types)
				{
					try
					{
						if (type.Assembly != typeof(TypeManager).Assembly && IsTypeInfoHandler(type))
						{
							Register((TypeInfoBase)Activator.CreateInstance(type, true));
						}
						else if (GetG2TypeName(type) != null)
						{
							Register(new NamedTypeInfo(type, GetG2TypeName(type)));
						}
					}
					catch (TypeLoadException)
					{
						// An attribute of the type comes from an assembly this runtime lacks.
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}

		public void RegisterRuntimeGeneratedType(Type type)
		{
			string typeName = GetG2TypeName(type) ?? GetTypeName(type);
			Register(new NamedTypeInfo(type, typeName != "unknown" ? typeName : type.Name));
		}

		/// <summary>
		/// Null when no type is known under the name, also after the loaded assemblies are scanned.
		/// </summary>
		public TypeInfoBase GetTypeInfo(string typeName)
		{
			TypeInfoBase result;
			lock (lockObj)
			{
				if (typeInfosByName.TryGetValue(typeName, out result))
					return result;
			}
			ScanForTypes();
			lock (lockObj)
			{
				return typeInfosByName.TryGetValue(typeName, out result) ? result : null;
			}
		}

		/// <summary>
		/// Null when the type is not known.
		/// </summary>
		public TypeInfoBase GetTypeInfo(Type type)
		{
			lock (lockObj)
			{
				TypeInfoBase result;
				return typeInfosByType.TryGetValue(type, out result) ? result : null;
			}
		}

		/// <summary>
		/// The G2 type name, or "unknown". A List&lt;T&gt; (the editor type of the game's TArray&lt;T&gt;)
		/// is named TArray&lt;name of T&gt;.
		/// </summary>
		public string GetTypeName(Type type)
		{
			TypeInfoBase typeInfo = GetTypeInfo(type);
			if (typeInfo != null)
				return typeInfo.TypeName;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				string elementName = GetTypeName(type.GetGenericArguments()[0]);
				if (elementName != "unknown")
					return TArrayPrefix + elementName + ">";
			}
			return "unknown";
		}

		/// <summary>
		/// A G2 type name (TArray&lt;T&gt; gives List&lt;T&gt;), else a .NET type name (the List`1[[...]]
		/// editor type a template class instance is named by, ModuleInfo's ClassInfo.Instantiate); null
		/// for a name that is not known (an engine type the tools have no class for).
		/// </summary>
		public Type GetTypeFromName(string typeName)
		{
			TypeInfoBase typeInfo = GetTypeInfo(typeName);
			if (typeInfo == null && typeName.StartsWith(TArrayPrefix) && typeName.EndsWith(">"))
			{
				Type elementType = GetTypeFromName(typeName.Substring(TArrayPrefix.Length, typeName.Length - TArrayPrefix.Length - 1).Trim());
				return elementType != null ? typeof(List<>).MakeGenericType(elementType) : null;
			}
			return typeInfo != null ? typeInfo.Type : Type.GetType(typeName);
		}

		private void Register(TypeInfoBase typeInfo)
		{
			lock (lockObj)
			{
				// The first registration of a name or type keeps it, unless a handler with an XML
				// form of its own comes for one known by name only.
				TypeInfoBase existing;
				if (!typeInfosByName.TryGetValue(typeInfo.TypeName, out existing) || (!existing.HasOwnXmlForm && typeInfo.HasOwnXmlForm))
				{
					typeInfosByName[typeInfo.TypeName] = typeInfo;
				}
				if (!typeInfosByType.TryGetValue(typeInfo.Type, out existing) || (!existing.HasOwnXmlForm && typeInfo.HasOwnXmlForm))
				{
					typeInfosByType[typeInfo.Type] = typeInfo;
				}
			}
		}

		private static bool IsTypeInfoHandler(Type type)
		{
			return typeof(TypeInfoBase).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(NamedTypeInfo)
				&& type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		private static string GetG2TypeName(Type type)
		{
			var attribute = (G2TypeAttribute)type.GetCustomAttributes(typeof(G2TypeAttribute), false).FirstOrDefault();
			return attribute != null ? attribute.G2TypeName : null;
		}

		/// <summary>
		/// A type known by its name only; its XML is the serializer's own field-by-field form.
		/// </summary>
		private sealed class NamedTypeInfo : TypeInfoBase
		{
			public NamedTypeInfo(Type type, string typeName)
				: base(type, typeName)
			{
			}

			internal override bool HasOwnXmlForm
			{
				get { return false; }
			}

			public override object DeserializeXml(XmlNode node, G2XmlSerializer serializer)
			{
				throw new NotSupportedException(String.Format("{0} has no XML form of its own", TypeName));
			}

			public override void SerializeXml(object o, Type type, XmlWriter writer, G2XmlSerializer serializer)
			{
				throw new NotSupportedException(String.Format("{0} has no XML form of its own", TypeName));
			}
		}
	}
}
