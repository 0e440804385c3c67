using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	/// <summary>
	/// A delegate for streaming grouping state change events.
	/// </summary>
	/// <param name="e">the event args.</param>
	public delegate void RuntimeResourceGraphNodeStateChangedHandler(RuntimeResourceGraphNodeStateChangedEventArgs e);
}
