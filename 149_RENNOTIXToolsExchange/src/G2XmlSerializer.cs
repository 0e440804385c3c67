/*
 * Writing starts at SerializeToString or SerializeWithName, which opens the element and hands the
 * value to WriteContent; WriteContent calls SerializeWithName again for every entry, item and
 * field, so the graph is walked depth first. Reading mirrors this: DeserializeFromString or
 * DeserializeWithName finds the element, DeserializeNode handles the null and type attributes, and
 * ReadContent rebuilds the value, recursing through DeserializeNode. Both directions consult the
 * shared TypeManager singleton first. The two directions must agree on element names, so both pass
 * every name through XmlConvert.EncodeLocalName.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// Writes a .NET object graph as XML and reads it back. Each value is one element: types with a
	/// TypeInfoBase handler (TypeManager) write their own content, primitives, enums and Guids their
	/// text, lists one "item" element per entry, dictionaries "item" elements holding "key" and
	/// "value", and other types one element per instance field. A value whose type differs from the
	/// declared one carries its type in a "type" attribute; null carries null="true".
	/// </summary>
	public class G2XmlSerializer
	{
		private const string TypeAttribute = "type";
		private const string NullAttribute = "null";
		private const string ItemElement = "item";

		/// <summary>
		/// The class has no instance fields, so this one shared instance holds no state between
		/// calls.
		/// </summary>
		private static readonly G2XmlSerializer defaultInstance = new G2XmlSerializer();

		public static G2XmlSerializer DefaultInstance
		{
			get { return defaultInstance; }
		}

		public string SerializeToString<T>(T value)
		{
			// The writer must be disposed before text.ToString() so that its buffered output
			// reaches the StringWriter.
			var text = new StringWriter(CultureInfo.InvariantCulture);
			using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				// The declared type is T, so a value whose runtime type differs from T gets a type
				// attribute on the root. DeserializeFromString reads the document element whatever
				// its name.
				SerializeWithName(typeof(T), value, "root", writer);
			}
			return text.ToString();
		}

		public T DeserializeFromString<T>(string xml)
		{
			// A root marked null="true" yields null, which only a reference or nullable T can
			// take.
			return (T)DeserializeFromString(xml, typeof(T));
		}

		public object DeserializeFromString(string xml, Type type)
		{
			var document = new XmlDocument();
			document.LoadXml(xml);
			return DeserializeNode(type, document.DocumentElement);
		}

		public void SerializeWithName(Type type, object value, string name, XmlWriter writer)
		{
			// Names that are not valid XML names are escaped here. The read side encodes the same
			// way before comparing names, so both must stay in step.
			writer.WriteStartElement(XmlConvert.EncodeLocalName(name));
			if (value == null)
			{
				writer.WriteAttributeString(NullAttribute, "true");
			}
			else
			{
				Type actualType = value.GetType();
				// Example: a field declared as object that holds 5 writes type= the
				// assembly-qualified name of Int32, because int is registered only by name and
				// GetTypeName gives the G2 name only to handlers with their own XML form.
				if (actualType != type)
				{
					writer.WriteAttributeString(TypeAttribute, GetTypeName(actualType));
				}
				// The actual type is used, so fields of a derived class are written too.
				WriteContent(actualType, value, writer);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads the child element of the given name (the document element when parent is a
		/// document); null when there is none.
		/// </summary>
		public object DeserializeWithName(Type type, string name, XmlNode parent)
		{
			string localName = XmlConvert.EncodeLocalName(name);
			// For a document the root element is taken whatever its name, but the check on the
			// next line still rejects it when its name differs.
			XmlNode node = parent is XmlDocument
				? ((XmlDocument)parent).DocumentElement
				: parent.ChildNodes.OfType<XmlElement>().FirstOrDefault(child => child.Name == localName);
			return node != null && node.Name == localName ? DeserializeNode(type, node) : null;
		}

		public object DeserializeNode(Type type, XmlNode node)
		{
			// Null is checked before the type attribute, so a null element never needs its type
			// resolved.
			XmlAttribute nullAttribute = node.Attributes != null ? node.Attributes[NullAttribute] : null;
			if (nullAttribute != null && nullAttribute.Value == "true")
			{
				return null;
			}
			XmlAttribute typeAttribute = node.Attributes != null ? node.Attributes[TypeAttribute] : null;
			if (typeAttribute != null)
			{
				// The attribute overrides the declared type and throws SerializationException when
				// the name cannot be resolved.
				type = GetTypeFromName(typeAttribute.Value);
			}
			return ReadContent(type, node);
		}

		private void WriteContent(Type type, object value, XmlWriter writer)
		{
			TypeInfoBase typeInfo = TypeManager.Instance.GetTypeInfo(type);
			// Handlers registered only by name have HasOwnXmlForm false and fall through to the
			// checks below.
			if (typeInfo != null && typeInfo.HasOwnXmlForm)
			{
				typeInfo.SerializeXml(value, type, writer, this);
			}
			else if (type.IsEnum)
			{
				// A combined flags value or an undefined number has no matching field (ToString
				// gives "A, B" or "5"), so the raw text is written; Enum.Parse reads it back.
				FieldInfo member = type.GetField(value.ToString());
				writer.WriteString(member != null ? G2Name(member) : value.ToString());
			}
			else if (type.IsPrimitive || type == typeof(decimal))
			{
				// The invariant culture keeps '.' as the decimal point on every machine, matching
				// the read side.
				writer.WriteString(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			else if (type == typeof(Guid) || type == typeof(TimeSpan))
			{
				writer.WriteString(value.ToString());
			}
			else if (type == typeof(byte[]))
			{
				writer.WriteString(Convert.ToBase64String((byte[])value));
			}
			else if (value is IDictionary)
			{
				// For a non-generic dictionary both types are object, so every non-null key and
				// value carries a type attribute.
				Type[] keyValueTypes = GetDictionaryTypes(type);
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WriteStartElement(ItemElement);
					SerializeWithName(keyValueTypes[0], entry.Key, "key", writer);
					SerializeWithName(keyValueTypes[1], entry.Value, "value", writer);
					writer.WriteEndElement();
				}
			}
			else if (value is IList)
			{
				// Arrays other than byte[] also reach this branch.
				Type elementType = GetElementType(type);
				foreach (object item in (IList)value)
				{
					SerializeWithName(elementType, item, ItemElement, writer);
				}
			}
			else
			{
				foreach (FieldInfo field in GetFields(type))
				{
					SerializeWithName(field.FieldType, field.GetValue(value), G2Name(field), writer);
				}
			}
		}

		private object ReadContent(Type type, XmlNode node)
		{
			TypeInfoBase typeInfo = TypeManager.Instance.GetTypeInfo(type);
			// When the handler declines the node, reading falls through to the generic forms
			// below.
			if (typeInfo != null && typeInfo.HasOwnXmlForm && typeInfo.CanDeserializeFromNode(node))
			{
				return typeInfo.DeserializeXml(node, this);
			}
			if (type.IsEnum)
			{
				FieldInfo member = type.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => G2Name(f) == node.InnerText);
				return member != null ? member.GetValue(null) : Enum.Parse(type, node.InnerText);
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				return Convert.ChangeType(node.InnerText, type, CultureInfo.InvariantCulture);
			}
			if (type == typeof(Guid))
			{
				return new Guid(node.InnerText);
			}
			if (type == typeof(TimeSpan))
			{
				return TimeSpan.Parse(node.InnerText, CultureInfo.InvariantCulture);
			}
			if (type == typeof(byte[]))
			{
				return Convert.FromBase64String(node.InnerText);
			}

			// Only element children count; text and whitespace between them are ignored.
			List<XmlElement> children = node.ChildNodes.OfType<XmlElement>().ToList();
			if (typeof(IDictionary).IsAssignableFrom(type))
			{
				Type[] keyValueTypes = GetDictionaryTypes(type);
				var dictionary = (IDictionary)Activator.CreateInstance(type, true);
				foreach (XmlElement item in children)
				{
					// An item without a "key" child yields a null key, which Dictionary.Add
					// rejects with ArgumentNullException.
					dictionary.Add(DeserializeWithName(keyValueTypes[0], "key", item), DeserializeWithName(keyValueTypes[1], "value", item));
				}
				return dictionary;
			}
			// Arrays are handled before IList because they have no parameterless constructor for
			// Activator and cannot grow. Every child element counts, whatever its name.
			if (type.IsArray)
			{
				Array array = Array.CreateInstance(type.GetElementType(), children.Count);
				for (int i = 0; i < children.Count; i++)
				{
					array.SetValue(DeserializeNode(type.GetElementType(), children[i]), i);
				}
				return array;
			}
			if (typeof(IList).IsAssignableFrom(type))
			{
				Type elementType = GetElementType(type);
				var list = (IList)Activator.CreateInstance(type, true);
				foreach (XmlElement item in children)
				{
					list.Add(DeserializeNode(elementType, item));
				}
				return list;
			}

			// No constructor or field initializer runs, so a field with no matching element keeps
			// its default (0 or null).
			object result = FormatterServices.GetUninitializedObject(type);
			foreach (FieldInfo field in GetFields(type))
			{
				XmlElement child = children.FirstOrDefault(element => element.Name == XmlConvert.EncodeLocalName(G2Name(field)));
				if (child != null)
				{
					field.SetValue(result, DeserializeNode(field.FieldType, child));
				}
			}
			return result;
		}

		/// <summary>
		/// The name a field or enum member is written under: its [G2Name], else its own.
		/// </summary>
		private static string G2Name(FieldInfo field)
		{
			var attribute = (G2NameAttribute)Attribute.GetCustomAttribute(field, typeof(G2NameAttribute));
			return attribute != null ? attribute.name : field.Name;
		}

		/// <summary>
		/// The instance fields of the type and its bases, without [NonSerialized] ones.
		/// </summary>
		private static IEnumerable<FieldInfo> GetFields(Type type)
		{
			// The walk stops before object and uses DeclaredOnly at each level, so each field is
			// yielded once, derived fields before base ones. This sets the write order; reading
			// matches by name, not by position.
			for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
			{
				foreach (FieldInfo field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!field.IsNotSerialized)
					{
						yield return field;
					}
				}
			}
		}

		private static Type GetElementType(Type listType)
		{
			if (listType.IsArray)
			{
				return listType.GetElementType();
			}
			// The type itself is added because GetInterfaces does not include it when listType is
			// IList<T>. Without a generic IList<> the element type is object.
			Type list = listType.GetInterfaces().Concat(new[] { listType }).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
			return list != null ? list.GetGenericArguments()[0] : typeof(object);
		}

		private static Type[] GetDictionaryTypes(Type dictionaryType)
		{
			Type dictionary = dictionaryType.GetInterfaces().Concat(new[] { dictionaryType }).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
			return dictionary != null ? dictionary.GetGenericArguments() : new[] { typeof(object), typeof(object) };
		}

		/// <summary>
		/// The G2 type name of a type with a handler (known to every process from the start), else
		/// the assembly-qualified name.
		/// </summary>
		private static string GetTypeName(Type type)
		{
			TypeInfoBase typeInfo = TypeManager.Instance.GetTypeInfo(type);
			return typeInfo != null && typeInfo.HasOwnXmlForm ? typeInfo.TypeName : type.AssemblyQualifiedName;
		}

		private static Type GetTypeFromName(string name)
		{
			// An unknown name makes TypeManager scan the loaded assemblies before giving up.
			TypeInfoBase typeInfo = TypeManager.Instance.GetTypeInfo(name);
			if (typeInfo != null)
			{
				return typeInfo.Type;
			}
			Type type = Type.GetType(name);
			if (type == null)
			{
				// An assembly loaded from a path is not found by Type.GetType; look for it by name.
				string typeName = name.Split(',')[0].Trim();
				string assemblyName = name.Substring(name.IndexOf(',') + 1).Split(',')[0].Trim();
				type = AppDomain.CurrentDomain.GetAssemblies()
					.Where(assembly => assembly.GetName().Name == assemblyName)
					.Select(assembly => assembly.GetType(typeName))
					.FirstOrDefault(t => t != null);
			}
			if (type == null)
			{
				throw new SerializationException(String.Format("Unknown type '{0}'", name));
			}
			return type;
		}
	}
}
