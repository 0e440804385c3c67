using System.ComponentModel;

namespace TelmeVex.Design
{
	/// <summary>
	/// Shows the colour pairs of an NxButtonColors as sub-properties in the property grid.
	/// </summary>
	public class NxButtonColorsConverter : ExpandableObjectConverter
	{
	}

	/// <summary>
	/// Shows the parts of an NxMixedColor as sub-properties in the property grid.
	/// </summary>
	public class NxMixedColorConverter : ExpandableObjectConverter
	{
	}
}
