using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;

namespace RENNOTIX.ToolsBase.Controls
{
	public static class HelpContextTracker
	{
		public static IEnumerable<HelpTopic> GetActiveHelpTopics()
		{
			// The focus chain lists the innermost control first, so topics for the focused control
			// come before those of its containers.
			return GetActiveHelpTopics(KeyboardFocusTracker.GetFocusChain().ToList());
		}
		public static IEnumerable<HelpTopic> GetActiveHelpTopics(List<Control> focusedControls)
		{
			// A copy is taken when enumeration starts, so changes to the caller's list during
			// enumeration do not break the loop.
			foreach (var control in new List<Control>(focusedControls))
				foreach (var helpTopic in  GetHelpTopics(control))
					yield return helpTopic;
		}
		/// <remarks>
		/// <para>Supports various techniques for attaching help topics:</para>
		/// <list type="number">
		/// <item><see cref="IHasHelpTopics"/> (most flexible)</item>
		/// <item><see cref="HelpTopic"/> attached to the Control's Tag (bit better, still hidden)</item>
		/// <item><see cref="IEnumerable&lt;HelpTopic&gt;"/> attached to the Control's Tag (bit better, still hidden)</item>
		/// <item><c>string</c> attached to the Control's Tag (ok, easy to see design-time. Lazy)</item>
		/// </list>
		/// </remarks>
		public static IEnumerable<HelpTopic> GetHelpTopics(Control control)
		{
			// Sources are added together, not chosen between. A control implementing
			// IHasHelpTopics also contributes whatever its Tag holds. HelpTopics and the parser
			// are called here, but their sequences are read only when the result is enumerated.
			var helpTopics = new HelpTopic[0] as IEnumerable<HelpTopic>;
			if (control is IHasHelpTopics)
				helpTopics = helpTopics.Concat(((IHasHelpTopics)control).HelpTopics);
			if (control.Tag is string)
				helpTopics = helpTopics.Concat(HelpTopicParser.GetHelpTopics((string)control.Tag));
			if (control.Tag is HelpTopic)
				helpTopics = helpTopics.Concat(new[] { (HelpTopic)control.Tag });
			if (control.Tag is IEnumerable<HelpTopic>)
				helpTopics = helpTopics.Concat((IEnumerable<HelpTopic>)control.Tag);
			return helpTopics;
		}
	}
}
