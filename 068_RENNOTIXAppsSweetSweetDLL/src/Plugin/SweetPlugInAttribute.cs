using System;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Plugin
{
	// Marks a class implementing ISweetPlugin as a Sweet plug-in with its menu name and description.
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
	public class SweetPlugInAttribute : Attribute
	{
		public SweetPlugInAttribute(string name, string description)
		{
			Name = name;
			Description = description;
		}

		public string Name { get; private set; }

		public string Description { get; private set; }
	}
}
