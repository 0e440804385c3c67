using System;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Runs beginAction at once and endAction when disposed, so a using block brackets its body with
	/// both even when the body throws. endAction runs only once.
	/// </summary>
	public sealed class ProtectedScope : IDisposable
	{
		private Action endAction;

		public ProtectedScope(Action beginAction, Action endAction)
		{
			beginAction();
			this.endAction = endAction;
		}

		public void Dispose()
		{
			Action action = endAction;
			endAction = null;
			if (action != null)
			{
				action();
			}
		}
	}
}
