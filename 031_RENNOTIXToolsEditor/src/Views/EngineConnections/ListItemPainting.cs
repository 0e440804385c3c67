using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.Editor.Views.EngineConnections
{
	/// <summary>
	/// Measures and draws one row of an <see cref="OwnerDrawVariableListBox{T}"/>; hoveredData is
	/// the link data under the mouse, or null.
	/// </summary>
	internal interface IListItemPainter<T>
	{
		void DrawItem (DrawItemEventArgs drawItemEventArgs, Point mousePosition, T item);

		void MeasureItem (Graphics graphics, Rectangle bounds, Point mousePosition, T item,
						  out int measuredHeight, out bool widthOverflow, out object hoveredData);
	}

	internal delegate void GetToolTipTextHandler (GetToolTipTextEventArgs args);

	internal delegate void LinkClickedHandler (int itemIndex, object linkData);

	/// <summary>
	/// The ways a target was found reachable; an entry is available while any flag is set.
	/// </summary>
	[System.Flags]
	internal enum TargetAvailability
	{
		None = 0,
		TargetManager = 1,
		Ping = 2
	}
}
