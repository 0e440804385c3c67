using System;

namespace RENNOTIX.ToolsBase.Model.PluginServices
{
	/// <summary>
	/// Apply to a class to denote that it represents a
	/// plugin service, and provide additional information.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class PluginServiceAttribute : Attribute
	{
		/// <summary>
		/// Creates a new <see cref="PluginServiceAttribute"/>.
		/// </summary>
		public PluginServiceAttribute()
		{
		}

		/// <summary>
		/// Gets the string representation of the version of the plugin service.
		/// Default value is 1.0.  Must be in format 'xx.xx.xx.xx' where the
		/// number of components is arbitrary.
		/// </summary>
		public string Version
		{
			get
			{
				// Returns the normalized form of the parsed version, so a value set as "01.2"
				// reads back as "1.2".
				return version.ToString();
			}
			set
			{
				// Parsing happens here, so a malformed value such as "abc" throws when the
				// attribute is constructed, not when the plug-in is started.
				version = new Version(value);
			}
		}

		/// <summary>
		/// Gets the actual version of the plugin service.
		/// </summary>
		/// <returns>An instance of <see cref="Version"/> describing the plug-in version.</returns>
		public Version GetVersion()
		{
			return version;
		}

		/// <summary>
		/// Gets or sets the identifier of the plugin service.  This name may be different
		/// than the name of the class used to implement the service.  If this value
		/// is null or empty, the name is automatically derived from the class name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the detailed description of the plugin service.
		/// Default is string.Empty.
		/// </summary>
		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}
		
		// Storage for some properties:
		private string description = string.Empty;
		/// <summary>
		/// Default of 1.0 holds whenever Version is never assigned; GetVersion then yields two
		/// components.
		/// </summary>
		private Version version = new Version(1, 0);
	}
}
