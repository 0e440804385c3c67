using System;

namespace TelmeVex.ContextTools
{
	/// <summary>
	/// Caption and tooltip of a property shown on the context toolbar.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ContextPropertyAttribute : Attribute
	{
		public ContextPropertyAttribute() { }

		public ContextPropertyAttribute(string caption, string tooltip)
		{
			Caption = caption;
			Tooltip = tooltip;
		}

		public string Caption { get; set; }
		public string Tooltip { get; set; }
	}

	/// <summary>
	/// Inclusive limits of a numeric property, of the property's type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ContextPropertyRangeAttribute : Attribute
	{
		public ContextPropertyRangeAttribute(object minimum, object maximum)
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public object Minimum { get; private set; }
		public object Maximum { get; private set; }
	}

	/// <summary>
	/// Number of decimals shown for a numeric property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ContextPropertyPrecisionAttribute : Attribute
	{
		public ContextPropertyPrecisionAttribute(int precision)
		{
			Precision = precision;
		}

		public int Precision { get; private set; }
	}

	/// <summary>
	/// Names a static method of the declaring class, taking the property type and returning bool,
	/// that accepts or rejects a value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ContextPropertyValidatorAttribute : Attribute
	{
		public ContextPropertyValidatorAttribute(string validatorFunctionName)
		{
			ValidatorFunctionName = validatorFunctionName;
		}

		public string ValidatorFunctionName { get; private set; }
	}

	/// <summary>
	/// Shows up/down buttons stepping the value by Step; Tracking writes the value while the
	/// button is held.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ContextPropertyUpDownEditAttribute : Attribute
	{
		public ContextPropertyUpDownEditAttribute(object step)
			: this(step, true)
		{
		}

		public ContextPropertyUpDownEditAttribute(object step, bool tracking)
		{
			Step = step;
			Tracking = tracking;
		}

		public object Step { get; private set; }
		public bool Tracking { get; private set; }
	}

	/// <summary>
	/// Width in pixels of the editor of a property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ContextPropertyEditorWidthAttribute : Attribute
	{
		public ContextPropertyEditorWidthAttribute(int width)
		{
			Width = width;
		}

		public int Width { get; private set; }
	}

	/// <summary>
	/// Names the int property of the handler that gives the frame rate of a FramedTime property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ContextPropertyFPSPropNameAttribute : Attribute
	{
		public ContextPropertyFPSPropNameAttribute(string fpsPropertyName)
		{
			FPSPropertyName = fpsPropertyName;
		}

		public string FPSPropertyName { get; private set; }
	}
}
