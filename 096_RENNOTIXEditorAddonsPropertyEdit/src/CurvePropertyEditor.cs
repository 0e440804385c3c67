/*
 * Shows a Curve property as read-only text giving its key count followed by the curve's own string
 * form; any other value, including null, appears as "(error)".
 */
using System;
using RENNOTIX.ToolsBase.View.CommonPropertyEditors;
using RENNOTIX.Tools.G2Utility.CurveModel;

namespace RENNOTIX.Editor.Addons.PropertyEditors
{
	/// <summary>
	/// Summary description for CurvePropertyEditor.
	/// </summary>
	sealed class CurvePropertyEditor : TextualPropertyEditor
	{
		public CurvePropertyEditor() : 
			base(TextualPropertyEditor.Editing.Readonly)
		{ }

		protected override string ConvertValueToString(object value, bool editing)
		{
			Curve curve = value as Curve;
			if (curve != null)
			{
				return string.Format("Curve: {0} keys    ({1})", curve.Count, curve);
			}

			return "(error)";
		}
	}
}
