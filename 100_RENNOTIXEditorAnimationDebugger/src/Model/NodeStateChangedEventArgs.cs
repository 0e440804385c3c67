using System;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
	/// <summary>
	/// Raised by AnimationGraph.UpdateNodeStates; listeners re-read the Activated flags.
	/// </summary>
	public class NodeStateChangedEventArgs : EventArgs
	{
	}
}
