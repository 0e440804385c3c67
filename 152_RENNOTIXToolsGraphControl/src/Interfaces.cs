using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.GraphControl
{
	/// <summary>
	/// Specifies the placement of a pin.
	/// </summary>
	[ComVisible(false)]
	public enum Placement
	{
		/// <summary>
		/// Denotes a pin on the left side.
		/// </summary>
		Left = 0,

		/// <summary>
		/// Denotes a pin on the right side.
		/// </summary>
		Right = 1,

		/// <summary>
		/// Denotes a pin on the top.
		/// </summary>
		Top = 2,

		/// <summary>
		/// Denotes a pin on the bottom.
		/// </summary>
		Bottom = 3
	}


	/// <summary>
	/// Delegate for key events.
	/// </summary>
	public delegate void KeyDelegate(Keys key, Keys modifiers);

	/// <summary>
	/// Delegate for pin drop information.
	/// </summary>
	public delegate void PinDropDelegate(IPin pin, IDataObject data);

	/// <summary>
	/// Delegate for pin drag over events.
	/// </summary>
	public delegate DragDropEffects PinDragOverDelegate(IPin pin, IDataObject data);

	/// <summary>
	/// Delegate for connection acquiring tool tips.
	/// </summary>
	public delegate string ToolTipAquisitionDelegate(IElement element, IElementConnection elementConnection, IPin pin, IPinConnection connection, IErrorIcon erroricon);

	/// <summary>
	/// Delegate to validate a pin.
	/// </summary>
	public delegate bool PinValidationDelegate(IPin pin);
}
