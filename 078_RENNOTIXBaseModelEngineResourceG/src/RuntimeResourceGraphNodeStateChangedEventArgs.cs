/*
 * Event payload that carries a node's state change to handlers; the change is fixed once built and
 * exposed read-only through Change.
 */
using System;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	public sealed class RuntimeResourceGraphNodeStateChangedEventArgs : EventArgs
	{
		private readonly RENNOTIX.Base.Model.EngineResourceGraph.RuntimeResourceGraphNodeStateChange change;

		public RENNOTIX.Base.Model.EngineResourceGraph.RuntimeResourceGraphNodeStateChange Change
		{
			get
			{
				return this.change;
			}
		}

		public RuntimeResourceGraphNodeStateChangedEventArgs(RENNOTIX.Base.Model.EngineResourceGraph.RuntimeResourceGraphNodeStateChange change)
		{
			this.change = change;
		}
	}
}
