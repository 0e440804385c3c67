/*
 * Converts a SerializedValue, whose content is XML text, into an instance of a CLR type built for
 * its DynamicType. GetConcreteTypeFor uses the CLR type of built-ins directly; for other types it
 * emits, or fetches from a cache keyed by GetTypeDescription, a type of its own. Enums become a
 * sealed class with a uint "value" field, structures a class with one public field per member, and
 * arrays a List<T>. ConvertToConcreteType recurses through structure fields and array elements,
 * maps enum names through the EnumType, and hands everything else to G2XmlSerializer.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using System.Text;

namespace RENNOTIX.Tools.TypeSystem {
	/// <summary>
	/// This class will work on converting a Serializedvalue object to a concrete .Net type.
	/// the main property of SerializedValue is the 'Content' property which is of type string. therefore, 
	/// the content is snmplistically represented as an XML. that XML is then converted by using 
	/// the serializer to create the final .Net object.
	/// </summary>
	public static class SerializedValueConverter {
		/// <summary>
		/// Created once in the static constructor. Every emitted type lives in one module, so type
		/// names must be unique, which is why a hash of the description is appended to each name.
		/// </summary>
		private static readonly AssemblyBuilder assemblyBuilder;
		private static readonly ModuleBuilder moduleBuilder;
		/// <summary>
		/// Keyed by the description string, so dynamic types with the same name and the same member
		/// layout share one emitted type, while a changed layout gets a new key and a new name.
		/// </summary>
		private static readonly Dictionary<string, Type> typesCache;

		static SerializedValueConverter() {
			assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("RuntimeGeneratedTypes"), AssemblyBuilderAccess.RunAndSave);
			moduleBuilder = assemblyBuilder.DefineDynamicModule("RuntimeGeneratedTypesSingleModule");
			typesCache = new Dictionary<string, Type>();
		}

		public static object ConvertToConcreteType(SerializedValue serializedValue, DynamicType dynType, PropertyInfoHelper propertyInfoHelper) {
			//get the type used to represent the serialized value's DynamicType, in CLR.
			var dataType = GetConcreteTypeFor(dynType, propertyInfoHelper);

			//get the XML as a string
			var x = serializedValue.Content;

			//if the type is just a class, then construct an XML that represents that value.
			if (dynType is StructureType) {
				var type = dynType as StructureType;

				//note: at this point, the content is an xml that holds values only in the TOP layer. the 'deeper' layers are still just gibberish.
				//		we count on recursion to fix that.
				var serializedFields = type.ToDictionary(serializedValue, propertyInfoHelper.GetDataDynamicType);

				//obj will hold the resulting object.
				var obj = Activator.CreateInstance(dataType);
				foreach (var serializedField in serializedFields) {

					//if the current value of the field is a SerializedValue, we need to convert it to a concrete type
					object concreteObject;
					if (serializedField.Value is SerializedValue) {
						//resolve the field ID to its true type, based on the current section in G2

						var fieldType = propertyInfoHelper.GetDataDynamicType(type.GetMemberPropertyInfo(serializedField.Key).DataTypeID);
						concreteObject = ConvertToConcreteType((SerializedValue)serializedField.Value, fieldType, propertyInfoHelper);
					} else {
						concreteObject = serializedField.Value;
					}

					// Works because the emitted structure type defines a public field named after
					// each member in MemberNames.
					dataType.GetField(serializedField.Key).SetValue(obj, concreteObject);
				}

				return obj;
			} else if (dynType is VariableSizeArrayType) {
				var type = dynType as VariableSizeArrayType;
				var id = type.GetElementTypeID();

				var elementType = propertyInfoHelper.GetDataDynamicType(id);
				// Arrays of built-in elements skip this branch and go to the XML fallback at the
				// end, deserialized straight into the List<T>.
				if ((elementType is EnumType) || (elementType is StructureType) || (elementType is VariableSizeArrayType)) {
					var result = (IList)Activator.CreateInstance(dataType);
					// The content is rewrapped under the array's name before being split into
					// per-element values.
					var serializedValues = type.ToList(new SerializedValue(dynType.Name, x), propertyInfoHelper.GetDataDynamicType);

					foreach (var serializedField in serializedValues) {
						var serializedValue2 = serializedField as SerializedValue;
						var concreteObject = ConvertToConcreteType(serializedValue2, elementType, propertyInfoHelper);

						result.Add(concreteObject);
					}

					return result;
				}
			} else if (dynType is EnumType) {
				var type = dynType as EnumType;

				uint elementValue;
				try {
					// Any failure to find the name is turned into a SerializationException that
					// names both the value and the enum.
					elementValue = type.ValueForName(x);
				} catch {
					throw new SerializationException(string.Format("'{0}' is not a valid value for enum '{1}'! was the enum changed?", x, type.Name));
				}

				object returnValue;
				// Editor enums are returned as a bare uint. Others are returned as an instance of
				// the emitted wrapper class with its "value" field set.
				if (type.IsEditorEnum) {
					returnValue = (uint)elementValue;
				} else {
					returnValue = Activator.CreateInstance(dataType);
					dataType.GetField("value").SetValue(returnValue, (uint)elementValue);
				}

				return returnValue;
			}

			// default deserialization with clr type
			return G2XmlSerializer.DefaultInstance.DeserializeFromString(String.Format("<root>{0}</root>", x), dataType);
		}

		/// <summary>
		/// Built-ins return their CLR type without caching or emitting. Other types are emitted
		/// only on a cache miss, and the result is then registered with TypeManager.
		/// </summary>
		private static Type GetConcreteTypeFor(DynamicType dynType, PropertyInfoHelper propertyInfoHelper) {
			if (dynType is BuiltinType) {
				return dynType.CLRType;
			}

			var typeDescription = GetTypeDescription(dynType, propertyInfoHelper);

			return typesCache.GetValue(typeDescription, () => {
				var typeDescriptionHash = new MD5(Encoding.ASCII.GetBytes(typeDescription)).GetULongHashCode();
				// For example, a type named "Game.Item" becomes "Game_Item_" followed by the hash
				// of its description.
				var typeName = string.Format("{0}_{1}", dynType.Name.Replace('.', '_'), typeDescriptionHash);

				Type type;
				if (dynType is EnumType) {
					
					var typeBuilder = moduleBuilder.DefineType(typeName, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.Serializable);

						typeBuilder.SetCustomAttribute(new CustomAttributeBuilder(typeof(G2TypeAttribute).GetConstructor(new[] { typeof(string) }), 
						new object[] { dynType.Name }));

					typeBuilder.DefineField("value", typeof(uint), FieldAttributes.Public);
					type = typeBuilder.CreateType();

				} else if (dynType is StructureType) {
					var typeBuilder = moduleBuilder.DefineType(typeName, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.Serializable);
					typeBuilder.SetCustomAttribute(new CustomAttributeBuilder(typeof(G2TypeAttribute).GetConstructor(new[] { typeof(string) }), 
						new object[] { dynType.Name }));

					var structType = dynType as StructureType;
					// Member types are resolved first, recursively, because DefineField needs a
					// finished Type for each field.
					foreach (var name in structType.MemberNames) {
						var nameDynType = propertyInfoHelper.GetDataDynamicType(structType.GetMemberResourceID(name));
						var concreteFieldType = GetConcreteTypeFor(nameDynType, propertyInfoHelper);

						var fieldBuilder = typeBuilder.DefineField(name, concreteFieldType, FieldAttributes.Public);
						// Tags each field with the member's dynamic type name.
						// ResourceIDToResourcePtrCustomSerializer reads this tag to spot
						// resource-pointer fields.
						fieldBuilder.SetCustomAttribute(new CustomAttributeBuilder(typeof(G2FieldTypeAttribute).GetConstructor(new[] { typeof(string) }),
							new object[] { nameDynType.Name }));
					}

					type = typeBuilder.CreateType();
				} else if (dynType is VariableSizeArrayType) {
					var arrayType = dynType as VariableSizeArrayType;

					// Arrays are not emitted. They become a closed List<T> over the element's
					// concrete type, which is still cached and registered.
					var templateType = typeof(List<>);
					var templateTypeArguments = new List<Type>();
					var typeArgDynamicType = propertyInfoHelper.GetDataDynamicType(arrayType.GetElementTypeID());
					if (typeArgDynamicType == null) {
						throw new SerializationException(String.Format("unable to serialize dynamic array type {0}", dynType.Name));
					}

					var concreteTypeArgType = GetConcreteTypeFor(typeArgDynamicType, propertyInfoHelper);
					G2Debug.Assert(concreteTypeArgType != null);

					templateTypeArguments.Add(concreteTypeArgType);

					type = templateType.MakeGenericType(templateTypeArguments.ToArray());
				} else {
					throw new SerializationException(String.Format("unexpected DynamicType {0}", dynType));
				}
				G2Debug.Assert(type != null);

				TypeManager.Instance.RegisterRuntimeGeneratedType(type);
				return type;
			});
		}

		/// <summary>
		/// Builds the structural key used for caching and hashing. For example, a structure Pt with
		/// an enum member x of type Axis and an array member items of Axis yields "Pt{Axis
		/// x;List&lt;Axis&gt; items;}".
		/// </summary>
		private static string GetTypeDescription(DynamicType dynType, PropertyInfoHelper propertyInfoHelper) {
			if (dynType is EnumType) {
				return dynType.Name;
			} else if (dynType is StructureType) {
				var structType = dynType as StructureType;
				var sb = new StringBuilder();
				sb.Append(dynType.Name + "{");
				foreach (var name in structType.MemberNames) {
					var concreteFieldType = propertyInfoHelper.GetDataDynamicType(structType.GetMemberResourceID(name));
					sb.AppendFormat("{0} {1};", GetTypeDescription(concreteFieldType, propertyInfoHelper), name);
				}

				sb.Append("}");

				return sb.ToString();
			} else if (dynType is BuiltinType) {
				var sb = new StringBuilder();
				if (dynType.CLRType != typeof(SerializedValue)) {
					return TypeManager.Instance.GetTypeName(dynType.CLRType);
				}

				var builtInType = dynType as BuiltinType;
				if (builtInType.TypeComponents.Count < 2) {
					throw new SerializationException(String.Format("unable to describe built in type {0} (missing type components)", dynType.Name));
				}
				var type0 = propertyInfoHelper.GetDataDynamicType(builtInType.TypeComponents[0]);
				if (type0 == null) {
					throw new SerializationException(String.Format("unable to describe built in type {0} (first type component is not a generic type)", dynType.Name));
				}

				// Requires a '<' in the built-in's name, since the text before it becomes the
				// generic base name.
				var baseName = builtInType.Name.Substring(0, builtInType.Name.IndexOf("<"));
				sb.Append(baseName + "<");

				for (var i = 1; i < builtInType.TypeComponents.Count; ++i) {
					var resType = builtInType.TypeComponents[i];
					var type = propertyInfoHelper.GetDataDynamicType(resType);
					if (type == null) {
						throw new SerializationException(String.Format("unable to describe built in type {0}", dynType.Name));
					}

					var str = GetTypeDescription(type, propertyInfoHelper);
					var sep = i == 1 ? "" : ",";
					sb.Append(sep + str);
				}
				sb.Append(">");

				return sb.ToString();
			} else if (dynType is VariableSizeArrayType) {
				// An array is described as List<…> around its element's description, for example
				// "List<Axis>".
				G2Debug.Assert(dynType.CLRType == typeof(SerializedValue));
				var arrType = dynType as VariableSizeArrayType;

				var innerType = propertyInfoHelper.GetDataDynamicType(arrType.GetElementTypeID());
				return String.Format("List<{0}>", GetTypeDescription(innerType, propertyInfoHelper));
			}

			// Any other kind of dynamic type reaches this point and yields an empty description.
			G2Debug.Fail("unsupported type");
			return "";
		}
	}
}
