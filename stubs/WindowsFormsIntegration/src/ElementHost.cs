// Stands in for System.Windows.Forms.Integration.ElementHost of WPF's WindowsFormsIntegration,
// which Mono does not ship. Without WPF there is no element to host: it is a plain, empty control,
// there so that code naming the type (the keyboard shortcut filter of the tools) runs.
using System.Windows.Forms;

[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Forms.Integration
{
	/// <summary>
	/// A Windows Forms control that would host a WPF element.
	/// </summary>
	public class ElementHost : Control
	{
	}
}
