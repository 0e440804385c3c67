using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Linq;
using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
	// Helpers shared across Sweet: text matching for search/replace, paths, XML and XAML.
	public static class Utilities
	{
		// Thrown when a file was written by a newer version of a Sweet model than this one knows.
		public class XmlModelVersionTooNewException : Exception
		{
			public XmlModelVersionTooNewException(string message) : base(message)
			{
			}
		}

		public static string Fmt(string format, params object[] args)
		{
			return string.Format(format, args);
		}

		// True when text holds the searched value (or is it, with matchWholeValue); null text never
		// matches.
		public static bool CompareString(string text, string searchValue, bool matchCase, bool matchWholeValue)
		{
			if (text == null || searchValue == null)
			{
				return false;
			}
			var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			if (matchWholeValue)
			{
				return string.Equals(text, searchValue, comparison);
			}
			return text.IndexOf(searchValue, comparison) >= 0;
		}

		// Replaces every occurrence of oldValue in text, comparing as given.
		public static string Replace(string text, string oldValue, string newValue, StringComparison comparison)
		{
			if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(oldValue))
			{
				return text;
			}
			var options = (comparison == StringComparison.OrdinalIgnoreCase || comparison == StringComparison.CurrentCultureIgnoreCase
				|| comparison == StringComparison.InvariantCultureIgnoreCase) ? RegexOptions.IgnoreCase : RegexOptions.None;
			return Regex.Replace(text, Regex.Escape(oldValue), (newValue ?? string.Empty).Replace("$", "$$"), options);
		}

		// True when the conversation's logical folder lies below path and not below pathExclude
		// (paths like \conversations\Test\).
		public static bool IsWithinPath(string path, string pathExclude, ConversationModel conversation)
		{
			string folder = NormalizeLogicalPath(conversation.Subfolder);
			if (!folder.StartsWith(NormalizeLogicalPath(path), StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			return string.IsNullOrEmpty(pathExclude)
				|| !folder.StartsWith(NormalizeLogicalPath(pathExclude), StringComparison.OrdinalIgnoreCase);
		}

		static string NormalizeLogicalPath(string path)
		{
			path = (path ?? string.Empty).Replace('/', '\\');
			return path.EndsWith("\\") ? path : path + "\\";
		}

		public static Guid? ReadNullableGuidFromElement(XElement element)
		{
			if (element == null || string.IsNullOrWhiteSpace(element.Value))
			{
				return null;
			}
			return new Guid(element.Value);
		}

		// Object markup: an element named after the type, its simple public properties as
		// attributes and the items of its collection properties as child elements (read back
		// through the collection's Add, so get-only collections work).
		public static string SerializeToXamlString(object value)
		{
			return ObjectToElement(value).ToString();
		}

		public static T ParseFromXaml<T>(string xaml)
		{
			return (T)ElementToObject(XElement.Parse(xaml), typeof(T));
		}

		static XElement ObjectToElement(object value)
		{
			var element = new XElement(value.GetType().Name);
			foreach (var property in value.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0))
			{
				var propertyValue = property.GetValue(value);
				if (propertyValue is string || (propertyValue != null && propertyValue.GetType().IsPrimitive))
				{
					element.SetAttributeValue(property.Name, propertyValue);
				}
				else if (propertyValue is System.Collections.IEnumerable)
				{
					element.Add(new XElement(property.Name, ((System.Collections.IEnumerable)propertyValue).Cast<object>().Select(ObjectToElement)));
				}
			}
			return element;
		}

		static object ElementToObject(XElement element, Type type)
		{
			var value = Activator.CreateInstance(type);
			foreach (var property in type.GetProperties().Where(p => p.GetIndexParameters().Length == 0))
			{
				var attribute = element.Attribute(property.Name);
				var items = element.Element(property.Name);
				if (attribute != null && property.CanWrite)
				{
					property.SetValue(value, Convert.ChangeType(attribute.Value, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
				}
				else if (items != null)
				{
					var list = (System.Collections.IList)property.GetValue(value);
					var itemType = property.PropertyType.IsGenericType ? property.PropertyType.GetGenericArguments()[0] : typeof(object);
					foreach (var item in items.Elements())
					{
						list.Add(ElementToObject(item, itemType));
					}
				}
			}
			return value;
		}

		// Releases the COM wrappers of Office objects, innermost first.
		public static void ClobberRuntimeCallableWrappers(params object[] comObjects)
		{
			foreach (var comObject in comObjects)
			{
				if (comObject != null && Marshal.IsComObject(comObject))
				{
					Marshal.FinalReleaseComObject(comObject);
				}
			}
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
	}
}
