using System;

namespace RENNOTIX.Base.CommandLineParser
{
	/// <summary>
	/// Instructs the CommandLineParser to look for an <see cref="RENNOTIX.Base.CommandLineParser.Option"/> that maps to the decorated property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public sealed class OptionAttribute : Attribute
	{
		/// <summary>
		/// Null here means unset. The getter substitutes the default section rather than storing
		/// it.
		/// </summary>
		private string section;
		private readonly string name;

		/// <summary>
		/// Initializes a new instance of the <see cref="OptionAttribute"/> class.
		/// The option is mapped like its decorated property.
		/// </summary>
		public OptionAttribute() : this(null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="OptionAttribute"/> class.
		/// The option is mapped like name.
		/// </summary>
		/// <param name="name">The option name.</param>
		public OptionAttribute(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this option is required.
		/// </summary>
		public bool Required { get; set; }

		/// <summary>
		/// Gets or sets the option documentation.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		///Gets or sets the category for the option.
		/// </summary>
		public string Category { get; set; }

		/// <summary>
		/// Gets or sets the configuration section where this option should be applied.
		/// </summary>
		public string Section
		{
			get
			{
				// The getter never returns null; assigning null restores the default
				// "application".
				return section ?? "application";
			}
			set
			{
				section = value;
			}
		}

		/// <summary>
		/// Gets the name of the option.
		/// </summary>
		public string Name
		{
			// May return null; OptionDescriptor then uses the property name instead.
			get
			{
				return name;
			}
		}

		/// <summary>
		/// Gets or sets the behavior of how to split on string when the option is of type string, string[] or a collection of strings.
		/// </summary>
		/// <remarks>Sets the behavior for how to split a string value.</remarks>
		public StringSplitBehavior Split { get; set; }		
	}
}
