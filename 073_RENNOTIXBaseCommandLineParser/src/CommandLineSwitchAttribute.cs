using System;

namespace RENNOTIX.Base.CommandLineParser
{
	/// <summary>
	/// An attribute that marks a property as a command line switch.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class CommandLineSwitchAttribute : Attribute
	{
		/// <summary>
		/// Null when the parameterless constructor is used; the decorated property's name then
		/// stands in for the switch name.
		/// </summary>
		private readonly string name;

		/// <summary>
		/// Initializes a new instance of the <see cref="CommandLineSwitchAttribute"/> class.
		/// The command line parameter is mapped like its decorated property.
		/// </summary>
		public CommandLineSwitchAttribute() : this(null) { }

		/// <summary>
		/// Initializes an instance of the <see cref="CommandLineSwitchAttribute"/> class.
		/// The command line parameter is mapped like its decorated property.
		/// </summary>
		/// <param name="name">The name of the command line parameter this decorates.</param>
		public CommandLineSwitchAttribute(string name)
		{
			this.name = name;
		}
		
		/// <summary>
		/// Gets the name of the option.
		/// </summary>
		public string Name
		{
			// May return null. Callers needing a usable name must fall back to the property name.
			get
			{
				return name;
			}
		}

		/// <summary>
		/// Gets or sets the description for the command line switch.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this command line switch is required to run.
		/// </summary>
		public bool Required { get; set; }

		/// <summary>
		/// Gets or sets the category of the command line switch.
		/// </summary>
		public string Category { get; set; }

		/// <summary>
		/// Gets or sets the behavior of how to split on string when the command line switch is of type string, string[] or a collection of strings.
		/// </summary>
		/// <remarks>Sets the behavior for how to split a string value.</remarks>
		public StringSplitBehavior Split { get; set; }
	}
}
