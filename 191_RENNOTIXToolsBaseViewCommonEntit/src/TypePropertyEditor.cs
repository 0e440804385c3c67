/*
 * An inline property editor that shows a resource ID as its first type. Edits are accepted only
 * for derived resource IDs whose extension is entitytype. Copy and paste use the same string
 * conversions as editing, and paste quietly ignores text that fails to parse.
 * SuppressUpdateControl skips exactly one control refresh.
 */
using System;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.ToolsBase.View.CommonPropertyEditors;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
	internal sealed class TypePropertyEditor : TextualPropertyEditor, INeedsUpdateSuppression, IPropertyCopyPaste
	{
		public TypePropertyEditor()
			: base(Editing.Writable, Alignment.Right)
		{
		}

		public void SuppressUpdateControl()
		{
			suppressUpdateControl = true;
		}

		public string Copy()
		{
			return ConvertValueToString(GetValue(), true);
		}

		public bool CanPasteFrom(string text)
		{
			return FromString(text) != null;
		}

		public void Paste(string text)
		{
			object value = FromString(text);
			if (value != null)
				Target.Set(value);
		}

		protected override object ConvertStringToValue(string text)
		{
			if (ResourceID.IsValidResourceID(text))
			{
				ResourceID result = new ResourceID(text);
				// The extension is compared case-insensitively, so "EntityType" passes. A
				// non-derived ID or any other extension falls through to the FormatException.
				if (result.IsDerived && result.Extension.ToLowerInvariant() == "entitytype")
					return result;
			}

			throw new FormatException("Invalid ResourceID format or not entitytype");
		}

		protected override string ConvertValueToString(object value, bool editing)
		{
			ResourceID resource = (ResourceID)value;
			return AspectUtil.GetFirstType(resource).ToString();
		}

		protected override bool CanUpdateControl
		{
			get
			{
				// Reading this property clears the flag, so one suppression covers only the next
				// check.
				bool result = !suppressUpdateControl;
				suppressUpdateControl = false;
				return result;
			}
		}

		private object FromString(string text)
		{
			try
			{
				return ConvertStringToValue(text);
			}
			catch (FormatException)
			{
				return null;
			}
		}

		private bool suppressUpdateControl;
	}
}
