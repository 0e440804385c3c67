using System;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Describes one property of a PropertyBag: name, type, category, description, default value,
	/// optional editor and type converter (by type name), plus extra attributes.
	/// </summary>
	public class PropertySpec
	{
		public PropertySpec(string name, Type type, string category, string description, object defaultValue)
			: this(name, type, category, description, defaultValue, null, null)
		{
		}

		public PropertySpec(string name, Type type, string category, string description, object defaultValue, string editorTypeName, string typeConverterTypeName)
		{
			Name = name;
			TypeName = type.AssemblyQualifiedName;
			Category = category;
			Description = description;
			DefaultValue = defaultValue;
			EditorTypeName = editorTypeName;
			ConverterTypeName = typeConverterTypeName;
		}

		public string Name { get; set; }

		public string TypeName { get; set; }

		public string Category { get; set; }

		public string Description { get; set; }

		public object DefaultValue { get; set; }

		public string EditorTypeName { get; set; }

		public string ConverterTypeName { get; set; }

		public Attribute[] Attributes { get; set; }
	}
}
