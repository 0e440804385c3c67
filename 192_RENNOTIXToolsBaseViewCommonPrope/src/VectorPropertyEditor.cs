using System;
using System.ComponentModel;

using RENNOTIX.ToolsBase.Model.PropertyGrid;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
	/// <summary>
	/// A Vector2/Vector3 editor in textual form.
	/// </summary>
	internal sealed class VectorPropertyEditor : TextualPropertyEditor, IPropertyCopyPaste
	{
		#region Protected Methods

		/// <summary>
		/// This is called whenever the target has changed.
		/// Derived classes can override this to update their own
		/// state upon changing the target.
		/// </summary>
		protected override void OnTargetChanged()
		{
			// Check for shows degree instead of radian.
			editAsDegree = PropertyWrapperUtil.HasParsedConstraintText( Target, "EditAsDegree" );
			// The type is cached here because GetConverter reads it when copying and pasting.
			propertyType = Target.PropertyType;
		}

		/// <summary>
		/// This method transforms the original value into the correct display value.
		/// </summary>
		/// <param name="originalValue">The value to be transformed before displaying.</param>
		/// <returns>The transformed value ready for display.</returns>
		protected override object TransformValue( object originalValue )
		{
			// Shows angles in degree instead of radian.
			if( editAsDegree )
			{
				// Other value types pass through unconverted even when EditAsDegree is set.
				if( originalValue is Vector2 )
				{
					var value = (Vector2) originalValue;
					// Computed in double, then narrowed to float: 1.5708 rad becomes about 90.0
					// degrees.
					originalValue = new Vector2( (float) (value.x * RAD_TO_DEG), (float) (value.y * RAD_TO_DEG) );
				}
				else if( originalValue is Vector3 )
				{
					var value = (Vector3) originalValue;
					originalValue = new Vector3( (float) (value.x * RAD_TO_DEG), (float) (value.y * RAD_TO_DEG), (float) (value.z * RAD_TO_DEG) );
				}
			}

			return originalValue;
		}

		/// <summary>
		/// Sets the specified value to the current target.
		/// </summary>
		/// <param name="value">The value to be set.</param>
		protected override void SetValue( object value )
		{
			// When edit as degree, converts it back to radian.
			if( editAsDegree )
			{
				// This mirrors TransformValue, so a value shown in degrees is stored back in
				// radians.
				if( value is Vector2 )
				{
					var value2 = (Vector2) value;
					value = new Vector2( (float) (value2.x * DEG_TO_RAD), (float) (value2.y * DEG_TO_RAD) );
				}
				else if( value is Vector3 )
				{
					var value3 = (Vector3) value;
					value = new Vector3( (float) (value3.x * DEG_TO_RAD), (float) (value3.y * DEG_TO_RAD), (float) (value3.z * DEG_TO_RAD) );
				}
			}

			Target.Set( value );
		}

		#endregion

		#region IPropertyCopyPaste

		/// <summary>
		/// Gets the property's value of the target copied to a format suitable for placing in the clipboard.
		/// </summary>
		/// <returns>A string version of the property's value.</returns>
		public string Copy()
		{
			// Copy uses the display value, so a degree-edited vector is copied in degrees.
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
				object data = GetConverter().ConvertFromInvariantString( text );
				return ( data != null );
			}
			catch( Exception )
			{
			}

			return false;
		}

		/// <summary>
		/// Pastes the data in the specified text to the target.
		/// </summary>
		/// <param name="text">The data to be pasted.</param>
		public void Paste( string text )
		{
			// Unlike CanPasteFrom, a conversion failure here is not caught and propagates to the
			// caller.
			object data = GetConverter().ConvertFromInvariantString( text );
			// The pasted text is read as display units and passes through the degree-to-radian
			// conversion.
			SetValue( data );
		}

		#endregion

		#region Implementation

		private TypeConverter GetConverter()
		{
			TypeConverter converter = TypeConverters.GetTypeConverter( propertyType );
			G2Debug.Assert( converter != null );
			return converter;
		}

		#endregion

		#region Private Data

		/// <summary>
		/// These are pi/180 and 180/pi.
		/// </summary>
		private const double DEG_TO_RAD = 0.017453292519943295;
		private const double RAD_TO_DEG = 57.29577951308232;

		private bool editAsDegree;
		private Type propertyType;

		#endregion
 	}
}
