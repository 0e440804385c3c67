// Stands in for the look settings of the Xceed controls (Xceed.UI).
namespace Xceed.UI
{
	public enum UIStyle
	{
		System,
		Office2007Blue,
		WindowsXP
	}
}
