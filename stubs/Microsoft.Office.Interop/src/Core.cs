// Stand-in for Microsoft.Office.Core (office.dll): the custom XML parts and document-property types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Core
{
	public enum MsoDocProperties
	{
		msoPropertyTypeNumber = 1,
		msoPropertyTypeBoolean = 2,
		msoPropertyTypeDate = 3,
		msoPropertyTypeString = 4,
		msoPropertyTypeFloat = 5,
	}

	/// <summary>An XML document stored inside an Office file.</summary>
	public class CustomXMLPart
	{
		public string Id { get; internal set; }
		public string XML { get; internal set; }
	}

	public class CustomXMLParts : IEnumerable
	{
		readonly List<CustomXMLPart> parts = new List<CustomXMLPart>();

		public CustomXMLPart Add(string xml)
		{
			var part = new CustomXMLPart { Id = Guid.NewGuid().ToString("B").ToUpperInvariant(), XML = xml };
			parts.Add(part);
			return part;
		}

		internal void Add(CustomXMLPart part)
		{
			parts.Add(part);
		}

		public CustomXMLPart SelectByID(string id)
		{
			return parts.FirstOrDefault(p => p.Id == id);
		}

		public int Count
		{
			get { return parts.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return parts.GetEnumerator();
		}
	}

	public class DocumentProperty
	{
		public string Name { get; internal set; }
		public MsoDocProperties Type { get; internal set; }
		public object Value { get; set; }
	}

	/// <summary>The custom document properties of a file; the indexer is 1-based as in Office.</summary>
	public class DocumentProperties : IEnumerable
	{
		readonly List<DocumentProperty> properties = new List<DocumentProperty>();

		/// <summary>
		/// linkToContent is ignored and the property keeps the given value; Office instead takes a
		/// linked property's value from the document's content.
		/// </summary>
		public DocumentProperty Add(string name, bool linkToContent, MsoDocProperties type, object value)
		{
			var property = new DocumentProperty { Name = name, Type = type, Value = value };
			properties.Add(property);
			return property;
		}

		public int Count
		{
			get { return properties.Count; }
		}

		/// <summary>
		/// Only a 1-based number works here; Office's indexer also takes a property name.
		/// </summary>
		public DocumentProperty this[int index]
		{
			get { return properties[index - 1]; }
		}

		public IEnumerator GetEnumerator()
		{
			return properties.GetEnumerator();
		}
	}
}
