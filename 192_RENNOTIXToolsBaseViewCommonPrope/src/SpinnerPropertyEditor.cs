using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using RENNOTIX.ToolsBase.Model.PropertyGrid;

using RENNOTIX.Tools.Editor.Model;

using RENNOTIX.Tools.G2Utility;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
	/// <summary>
	/// A NumericSpinner editor for numeric types.
	/// </summary>
	internal sealed class SpinnerPropertyEditor : DisposableUtil.ManagedStrictDisposable, IPropertyEditorControl, IPropertyCopyPaste
	{
		#region Public Methods

		/// <summary>
		/// Initializes a new instance of the SpinnerPropertyEditor class.
        /// </summary>
        public SpinnerPropertyEditor()
		{
            fonts = new EPGFonts();

            control = new NumericSpinner
                      {
                          BorderStyle = BorderStyle.None,
                          Font = fonts.Normal,
                          ButtonWidth = BUTTON_WIDTH,
                          AutoSize = false,
                          UndefinedText = "[Multiple values]"
                      };

            // Begin and finished bracket one undo command, so a drag or held button becomes a
            // single undo step rather than one per value change.
            control.ValueChangesBegin += control_ValueChangesBegin;
			control.ValueChangesFinished += control_ValueChangesFinished;
			control.ValueChanged += control_ValueChanged;
		}

		#endregion

        #region IPropertyEditorControl

        /// <summary>
        /// Gets or sets the target that is being edited by this editor.
        /// </summary>
        public IPropertyWrapper Target
		{
			get { return target; }
			set
			{
				// Unhook from the old target first so a replaced target can no longer push values
				// into this editor.
				if( target != null )
					target.ValueChanged -= target_ValueChanged;

				target = value;

				if( target != null )
				{
					// The control is filled before subscribing, so the initial fill cannot be
					// re-entered through target_ValueChanged.
					UpdateControlFromTarget();
					target.ValueChanged += target_ValueChanged;
				}
			}
		}

		/// <summary>
		/// Gets the underlying Windows control.
		/// </summary>
		public Control Control
		{
            get { return control; }
        }

		/// <summary>
		/// Ends the editing session.  This should revert the editor back to be
		/// an inline property editor.  Also applies the outstanding changes if needed.
		/// </summary>
		public void EndEdit()
		{
            // don't need to do anything
        }

		#endregion

        #region IPropertyCopyPaste

        /// <summary>
		/// Gets the property's value of the target copied to a format suitable for placing in the clipboard.
		/// </summary>
		/// <returns>A string version of the property's value.</returns>
		public string Copy()
		{
			// Copy goes through GetValue, so a degree-edited property is copied in degrees,
			// matching what the user sees.
			return GetConverter().ConvertToInvariantString( GetValue() );
		}

		/// <summary>
		/// Determines whether this property can paste data from the specified text.
		/// </summary>
		/// <returns>True if data can be pasted; false otherwise.</returns>
		public bool CanPasteFrom( string text )
		{
			try
			{
				// Any conversion failure counts as "cannot paste"; the exception is swallowed on
				// purpose.
				object data = GetConverter().ConvertFromInvariantString( text );
				return ( data != null );
			}
			catch( Exception ) {}

			return false;
		}

		/// <summary>
		/// Pastes the data in the specified text to the target.
		/// </summary>
		/// <param name="text">The data to be pasted.</param>
		public void Paste( string text )
		{
			try
			{
				// Paste parses with Convert.ToDecimal using the invariant culture, matching
				// the invariant conversion used by CanPasteFrom and Copy.
				decimal data = Convert.ToDecimal( text, CultureInfo.InvariantCulture );
				// Clamping only applies when the control is constrained; with min and max both
				// left at 0 the value passes through unchanged.
				if( control.IsConstrained )
					data = G2Math.Clamp( data, control.MinValue, control.MaxValue );

				SetValueFromDecimal( data );
			}
			catch( FormatException ) {}
			catch( OverflowException ) {}
		}

		#endregion

		#region ManagedStrictDisposable

		/// <summary>
		/// Disposes the managed resources.
		/// </summary>
		protected override void DisposeManagedResources()
		{
            // Clearing Target first detaches the ValueChanged handler before the control it writes
            // to is disposed.
            Target = null;

			DisposableUtil.DisposeAndNull( ref control );
			DisposableUtil.DisposeAndNull( ref fonts );
		}

		#endregion

		#region Constants

        internal const int BUTTON_WIDTH = 13;

		#endregion

		#region Implementation

		private void target_ValueChanged( IEnumerable< Entity > entities )
		{
			// The updating flag breaks the loop: a target change updates the control, whose
			// ValueChanged would otherwise write the value back to the target.
			if( !updating )
			{
				using( updating.Set() )
					UpdateControlValueFromTarget();
			}
		}

		private void control_ValueChanged( object sender, EventArgs e )
		{
			if( updating ) return;

			using( updating.Set() )
			{
				SetValueFromDecimal( control.Value );

                UpdateFont();
			}
		}

        private static void control_ValueChangesBegin(object sender, EventArgs e)
        {
            CommandManager.BeginCommand( "Updating property in property grid spinner" );
        }

        private static void control_ValueChangesFinished(object sender, EventArgs e)
		{
            // Ends the command opened in control_ValueChangesBegin; a gesture that changed nothing
            // leaves no empty undo entry.
            CommandManager.EndNonEmptyCommand();
        }

		private void UpdateFont()
		{
			bool defaultValue = false;
			// With several differing values there is no single value to compare, so the font stays
			// "changed".
			if( target.SingleValue )
			{
				var value = target.Get();
				if( value == null )
					defaultValue = (PropertyWrapperUtil.GetDefaultValue( target ) == null);
				else
					defaultValue = value.Equals( PropertyWrapperUtil.GetDefaultValue( target ) );
			}

			control.Font = defaultValue ? fonts.Normal : fonts.Changed;
		}

		private void UpdateControlFromTarget()
		{
			using( updating.Set() )
			{
				targetType = target.PropertyType;

				// Check whether the property type is integral or float.
				if( targetType == typeof( float ) || targetType == typeof( double ) )
					control.DecimalPlaces = PropertyGridConstraints.GetDecimalPlacesConstraint( target );
				else
					control.DecimalPlaces = 0;
				
				// Min/Max value constraints.
				decimal minValue = new decimal( 0 );
				decimal maxValue = new decimal( 0 );
				
				// Get the min/max constraints if they are valid.
				if( PropertyWrapperUtil.HasParsedConstraintText( target, "MinValue" )
					|| PropertyWrapperUtil.HasParsedConstraintText( target, "MaxValue" ) )
				{
					// If only one bound is given, the other falls back to the full decimal range,
					// e.g. MinValue=0 alone gives 0 to Decimal.MaxValue.
					minValue = PropertyGridConstraints.GetDecimalConstraint( target, "MinValue", Decimal.MinValue );
					maxValue = PropertyGridConstraints.GetDecimalConstraint( target, "MaxValue", Decimal.MaxValue );
				}
				
				control.MinValue = minValue;
				control.MaxValue = maxValue;

				// Increase/decrease step constraints.
				if( targetType == typeof( float ) || targetType == typeof( double ) )
				{
                    decimal step = PropertyGridConstraints.GetDecimalConstraint( target, "Step", (decimal) 0.01 );
					control.SmallChange = step;
					// Float default: step 0.01, big change 1.00; integral default: step 1, big
					// change 10.
					control.BigChange = step * 100;
				}
				else
				{
					decimal step = PropertyGridConstraints.GetDecimalConstraint( target, "Step", (decimal) 1 );
					control.SmallChange = step;
					control.BigChange = step * 10;
				}

				// Shows angles in degree instead of radian.
				editAsDegree = (PropertyWrapperUtil.HasParsedConstraintText( target, "EditAsDegree" )
					&& ((targetType == typeof( float )) || (targetType == typeof( double ))));

				UpdateControlValueFromTarget();
			}
		}

		private object GetValue()
		{
			object value = target.Get();
			if( !editAsDegree )
				return value;

			// Conversion happens in both directions: GetValue shows degrees and SetValue stores
			// radians.
			return NumericPropertyEditorUtil.ConvertToDegree( value );
		}

		private void SetValueFromDecimal( decimal newValue )
		{
			SetValue( NumericPropertyEditorUtil.ConvertFromDecimal( target.PropertyType, newValue ) );
		}

		private void SetValue( object value )
		{
			if( editAsDegree )
				value = NumericPropertyEditorUtil.ConvertToRadians( value );

			target.Set( value );
		}

		private void UpdateControlValueFromTarget()
		{
			if( target.SingleValue )
			{
				// The value is clamped into decimal range because double values can exceed it.
				control.Value = NumericPropertyEditorUtil.ToClampedDecimal( GetValue() );
				control.Undefined = false;
			}
			else
				control.Undefined = true;

			control.ReadOnly = target.ReadOnly;
			control.ForeColor = control.ReadOnly ? SystemColors.GrayText : SystemColors.WindowText;

            UpdateFont();
		}

		private TypeConverter GetConverter()
		{
			TypeConverter converter = TypeConverters.GetTypeConverter( target.PropertyType );
			G2Debug.Assert( converter != null );
			return converter;
		}

		#endregion

		#region Private Data

		private NumericSpinner control;
		private IPropertyWrapper target;
		private Type targetType;
		private EPGFonts fonts;
		private bool editAsDegree;

		readonly ScopeFlag updating = new ScopeFlag();

		#endregion
 	}
}
