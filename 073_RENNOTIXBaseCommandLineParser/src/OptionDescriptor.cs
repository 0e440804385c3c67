/*
 * Turns OptionAttribute marks on public properties into read-only descriptors. GetOptionsFromType
 * walks a type's properties and yields one descriptor per attribute, so a property marked twice
 * gives two. The constructor copies the attribute's values and fills a null name, description or
 * category from the property itself.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.CommandLineParser
{
	internal sealed class OptionDescriptor : IConfigPropertyDescriptor
	{
		private readonly PropertyInfo property;
		private readonly string description;
		private readonly string name;
		private readonly string category;
		private readonly string section;
		private readonly bool required;
		private readonly StringSplitBehavior split;

		public string NameForDocumentation
		{
			get
			{
				// For a property PauseAtEnd marked [Option] with no name or section, this gives
				// "[application] PauseAtEnd", since OptionAttribute.Section falls back to
				// "application".
				return GetNameForDocumentation(section, name);
			}
		}

		/// <summary>
		/// The section in brackets, then the name, e.g. "[application] pauseAtEnd".
		/// </summary>
		public static string GetNameForDocumentation(string section, string name)
		{
			return string.Format("[{0}] {1}", section, name);
		}

		public string Description
		{
			get
			{
				return description;
			}
		}

		public string Category
		{
			get
			{
				return category;
			}
		}

		public StringSplitBehavior Split
		{
			get
			{
				return split;
			}
		}

		public bool Required
		{
			get
			{
				return required;
			}
		}

		public PropertyInfo Property
		{
			get
			{
				return property;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public string Section
		{
			get
			{
				return section;
			}
		}

		/// <summary>
		/// Descriptors are yielded lazily, so each enumeration reflects over the type again and
		/// builds new instances.
		/// </summary>
		internal static IEnumerable<OptionDescriptor> GetOptionsFromType(Type type)
		{
			foreach (PropertyInfo prop in type.GetProperties())
			{
				var attribs = prop.GetCustomAttributes(typeof(OptionAttribute), false);
				foreach (OptionAttribute attrib in attribs)
				{
					var ret = new OptionDescriptor(attrib, prop);
					yield return ret;
				}
			}
		}

		private OptionDescriptor(OptionAttribute attrib, PropertyInfo property)
		{
			this.property = property;
			this.description = attrib.Description ?? ReflectionUtils.GetDescription(property); 
			this.name = attrib.Name ?? property.Name;
			this.category = attrib.Category ?? ReflectionUtils.GetCategory(property);
			// No fallback is needed here, because the Section getter never returns null.
			this.section = attrib.Section;
			this.required = attrib.Required;
			this.split = attrib.Split;
		}

	}
}
