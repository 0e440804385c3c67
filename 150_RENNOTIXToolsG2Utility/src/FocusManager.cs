using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Keeps the registered focus targets (views that can show the current selection) and focuses
	/// those that accept it.
	/// </summary>
	public static class FocusManager
	{
		private static readonly List<IFocusTarget> targets = new List<IFocusTarget>();

		public static void RegisterTarget(IFocusTarget target)
		{
			if (!targets.Contains(target))
				targets.Add(target);
		}

		/// <summary>
		/// Focuses every registered target that accepts focus now.
		/// </summary>
		public static void FocusAcceptingTargets()
		{
			foreach (IFocusTarget target in targets.ToList())
			{
				if (target.DoesAcceptFocus())
					target.Focus();
			}
		}
	}
}
