using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.GraphControl
{
	/// <summary>
	/// Represents a connection between elements.
	/// </summary>
	public interface IElementConnection : IConnection
	{
		/// <summary>
		/// Gets the "from" element.
		/// </summary>
		IElement From { get; }
	
		/// <summary>
		/// Gets the "to" element.
		/// </summary>
		IElement To { get; }
	
		/// <summary>
		/// Gets or sets the ball position. Used for animations and real-time simulations along the line.
		/// </summary>
		float? BallPosition { get; set; }
	}
}
