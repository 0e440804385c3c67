using System.Windows.Forms.Design;

namespace TelmeVex.Design
{
	/// <summary>
	/// Designer of NxContainerControl: lets controls be dropped into it.
	/// </summary>
	public class NxContainerControlDesigner : ParentControlDesigner
	{
	}
}
