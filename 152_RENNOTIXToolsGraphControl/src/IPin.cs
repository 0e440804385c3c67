using System.Collections.Generic;
using System.Drawing;

namespace RENNOTIX.Tools.GraphControl
{
	/// <summary>
	/// Represents a pin attached to an <see cref="IElement"/>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Pins allow connections to be made and can be used to transport information
	/// between connected pins by the end user.
	/// </para>
	/// </remarks>
	public interface IPin
	{
		/// <summary>
		/// Gets the element the pin is attached to.
		/// </summary>
		IElement Element { get; }

		/// <summary>
		/// Gets the placement of the pin.
		/// </summary>
		Placement Placement { get; }

		/// <summary>
		/// Gets or sets a value indicating whether the pin is square or round.
		/// </summary>
		bool IsSquare { get; set; }

		/// <summary>
		/// Gets or sets the caption of the pin.
		/// </summary>
		string Caption { get; set; }

		/// <summary>
		/// Gets or sets the tag of the pin.
		/// </summary>
		object Tag { get; set; }

		/// <summary>
		/// Gets or sets the color of the pin's inner circle.
		/// </summary>
		/// <remarks>
		/// To restore the default color use <see cref="ResetInnerColor"/>.
		/// </remarks>
		Color InnerColor { get; set; }

		/// <summary>
		/// Resets the color of the pin's inner circle to the default.
		/// </summary>
		void ResetInnerColor();

		/// <summary>
		/// Gets whether the pin is connected to anything.
		/// </summary>
		bool IsConnected { get; }

		/// <summary>
		/// Gets an enumeration of connections going out of this pin.
		/// </summary>
		IEnumerable<IPinConnection> PinConnectionsFrom { get; }

		/// <summary>
		/// Gets an enumeration of connections going into this pin.
		/// </summary>
		IEnumerable<IPinConnection> PinConnectionsTo { get; }

		/// <summary>
		/// Gets an enumeration of connections going into and out of this pin.
		/// </summary>
		IEnumerable<IPinConnection> PinConnectionsFromTo { get; }
	}
}
