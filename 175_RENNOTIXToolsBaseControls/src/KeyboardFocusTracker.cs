/*
 * Finds the chain of controls holding keyboard focus, with the innermost control first and its
 * containers after it. A subscriber to OverridingKeyboardFocus can name the focused control
 * instead, and then the chain is that control and its parents. Otherwise the search walks open
 * forms and floating tool strips, which are read by reflection from the non-public
 * ToolStripManager.ToolStrips property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.ToolsBase.Controls
{
	public sealed class OverridingKeyboardFocusEventArgs : EventArgs
	{
		public Control ActualKeyboardFocus { get; set; }
	}

	public static class KeyboardFocusTracker
	{
		/// <summary>
		/// Looked up once when the type initializes; null means undocked tool strips are never
		/// searched.
		/// </summary>
		private static readonly PropertyInfo toolStripsProperty = GetToolStripsProperty();

		public static event OverridingKeyboardFocusHandler OverridingKeyboardFocus;

		public static IEnumerable<Control> GetFocusChain()
		{
			var overriddenKeyboardFocus = GetOverriddenKeyboardFocus();
			if (overriddenKeyboardFocus != null)
				return GetParentChain(overriddenKeyboardFocus);

			var controls = Application.OpenForms.Cast<Control>().Concat(GetUndockedToolStrips().Cast<Control>());
			return GetFocusChain(controls);
		}
		private static IEnumerable<Control> GetFocusChain(IEnumerable<Control> controls)
		{
			// Find out if there are any Controls that have focus and descend into the one that does.
			foreach (var control in controls)
			{
				if (control.ContainsFocus)
				{
					// Recursing before yielding the control itself puts the deepest focused child
					// first; break stops at the first top-level control that contains focus.
					foreach (var childFocus in GetFocusChain(control.Controls.Cast<Control>()))
						yield return childFocus;
					yield return control;
					break;
				}
			}
		}
		private static Control GetOverriddenKeyboardFocus()
		{
			if (OverridingKeyboardFocus == null)
				return null;
			var args = new OverridingKeyboardFocusEventArgs();
			// Every subscriber sees the same args, so whatever value is left after the last
			// handler runs is the one used.
			OverridingKeyboardFocus(args);
			return args.ActualKeyboardFocus;
		}
		private static IEnumerable<Control> GetParentChain(Control origin)
		{
			var current = origin;
			while (current != null)
			{
				yield return current;
				current = current.Parent;
			}
		}
		private static IEnumerable<ToolStrip> GetUndockedToolStrips()
		{
			if (toolStripsProperty == null)            // GetToolStripsProperty() may have failed! Handle it
				yield break;

			var topLevelControls = new Set<IWin32Window>(Application.OpenForms.Cast<IWin32Window>());
			var toolStrips = (System.Collections.IList)toolStripsProperty.GetValue(null, null);

			for (var i = 0; i < toolStrips.Count; ++i)
			{
				var toolStrip = (ToolStrip)toolStrips[i];

				// Strips whose top-level window is an open form are skipped because the form walk
				// already reaches them.
				if (toolStrip != null
					&& toolStrip.TopLevelControl != null
					&& !topLevelControls.Contains(toolStrip.TopLevelControl))
				{
					yield return toolStrip;
				}
			}
		}

		private static PropertyInfo GetToolStripsProperty()
		{
			PropertyInfo toolStripsProperty = typeof(ToolStripManager).GetProperty("ToolStrips", BindingFlags.NonPublic | BindingFlags.Static);
			if (toolStripsProperty == null)
				TraceSink.PostWarning(typeof(KeyboardFocusTracker).Name, "Cannot track keyboard focus in ToolStrips: ToolStripManager.ToolStrips property no longer available.");
			return toolStripsProperty;
		}
	}
}
