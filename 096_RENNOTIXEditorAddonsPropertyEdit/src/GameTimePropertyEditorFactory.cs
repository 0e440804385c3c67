/*
 * Supplies a writable text editor for GameTime properties by pairing two static converters with
 * TextualPropertyEditor. Display text shows Time plus a formatted time span, while editing text is
 * the bare Time number. Typed text is parsed as a plain number or as min:sec or hr:min:sec, then
 * clamped by ApplyConstraints to the property's MinValue and MaxValue constraint texts when they
 * are present. External and fly-out editing are not offered, and those entry points throw.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.View.CommonPropertyEditors;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using System.ComponentModel;

namespace RENNOTIX.Editor.Addons.PropertyEditors
{
	/// <summary>
	/// Implements a property editor for the G2Utility.GameTime type.
	/// </summary>
	public sealed class GameTimePropertyEditorFactory : IPropertyEditorFactory
	{
		#region IPropertyEditorFactory Members

		public IEnumerable<Type> SupportedTypes
		{ 
			get {
				return new[] { typeof(GameTime) };
			}
		}
		public string Name
		{
			get {
				return "GameTime"; }
		}
		public bool SupportsExternalPropertyEditor
		{
			get {
				return false; }
		}
		public bool SupportsExternalPropertyViewer
		{
			get {
				return false; }
		}
		public bool SupportsFlyOutPropertyEditor
		{
			get {
				return false; }
		}

		public void InvokeExternalPropertyEditor(IPropertyWrapper target)
		{
			throw new InvalidOperationException("This factory does not support external property editor");
		}

		public void InvokeExternalPropertyViewer(IPropertyWrapper target)
		{
			throw new InvalidOperationException("This factory does not support external property viewer");
		}

		public IPropertyEditorControl CreateInlinePropertyEditor()
		{
			return new TextualPropertyEditor(TextualPropertyEditor.Editing.Writable,
				ConvertGameTimeToString,
				ConvertStringToGameTime);
		}

		public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
		{
			throw new InvalidOperationException("This factory does not support fly-out property editor");
		}

		#endregion // IPropertyEditorFactory Members

		#region Value-To-String Conversion

		/// <summary>
		/// When editing is true, the user gets the plain Time value to edit; otherwise a Time of
		/// 90.5 shows as "90.50 secs (...)", with the span formatted by StringUtil. Null or
		/// non-GameTime values give an empty string.
		/// </summary>
		static string ConvertGameTimeToString(IPropertyWrapper target, object value, bool editing)
		{
			GameTime gameTime = value as GameTime;
			if (gameTime != null)
			{
				if (editing)
				{
					return gameTime.Time.ToString();
				}
				return string.Format("{0:F2} secs ({1})", gameTime.Time, 
					StringUtil.FormatTimeSpan(gameTime.TimeSpan));
			}
			return "";
		}

		#endregion // Value-To-String Conversion

		#region Value Constraints

		/// <summary>
		/// Clamps Time to MinValue and MaxValue, applying each bound only if its constraint text
		/// exists; for example, Time 5 with MinValue "10" becomes 10. The minimum is checked first,
		/// so if MinValue exceeds MaxValue the result ends at MaxValue.
		/// </summary>
		private static GameTime ApplyConstraints(GameTime gt, IPropertyWrapper target)
		{
			double txt = gt.Time;

			string minValue;
			if (PropertyWrapperUtil.TryGetParsedConstraintText(target, "MinValue", out minValue))
			{
				// double.Parse throws FormatException if the constraint text is not a number.
				double minimumTime = double.Parse(minValue);
				if (txt < minimumTime)
				{
					txt = minimumTime;
				}
			}
			string maxValue;
			if (PropertyWrapperUtil.TryGetParsedConstraintText(target, "MaxValue", out maxValue))
			{
				double maximumTime = double.Parse(maxValue);
				if (txt > maximumTime)
				{
					txt = maximumTime;
				}
			}
			return new GameTime(txt);
		}

		#endregion // Value Constraints

		#region Text-To-Value Conversion

		/// <summary>
		/// Converts from a manually typed string to a GameTime value.
		/// </summary>
		private static object ConvertStringToGameTime(IPropertyWrapper target, string text)
		{
			GameTime value = new GameTime();
			double time;
			// Any colon sends the text down the clock-format path only, so text like "1:60" or
			// "1:2:3:4" fails there and reaches the FormatException instead of being tried as a
			// number.
			if (text.Contains(":"))
			{
				string[] parts = text.Split(':');
				int hr = 0, min = 0, sec = 0;
				// "1:30" gives min 1 and sec 30, a 90-second span. Minutes are unbounded in this
				// form but must be below 60 in hr:min:sec, so "1:02:03" is 3723 seconds.
				if (parts.Length == 2)
				{
					//	min:sec
					if (int.TryParse(parts[0], out min) && min >= 0 &&
						int.TryParse(parts[1], out sec) && sec >= 0 && sec < 60)
					{
						value.TimeSpan = new TimeSpan(0, min, sec);
						return ApplyConstraints(value, target);
					}
				}
				else if (parts.Length == 3)
				{
					//	hr:min:sec
					if (int.TryParse(parts[0], out hr) && hr >= 0 &&
						int.TryParse(parts[1], out min) && min >= 0 && min < 60 &&
						int.TryParse(parts[2], out sec) && sec >= 0 && sec < 60)
					{
						value.TimeSpan = new TimeSpan(hr, min, sec);
						return ApplyConstraints(value, target);
					}
				}
			}
			else if (double.TryParse(text, out time))
			{
				value.Time = time;
				return ApplyConstraints(value, target);
			}
			throw new FormatException("Invalid GameTime format");
		}

		#endregion // Text-To-Value Conversion
	}
}
