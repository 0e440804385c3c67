using System.ComponentModel;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
	/// <summary>
	/// Converter for attribute types as string.
	/// This supports an inherited marker that shows the type as inherited from the applied entity type.
	/// </summary>
	public sealed class StringAttributeTypeConverter : StringConverter
	{
        /// <summary>
        /// This is shown as the only standard value; selecting it stores this exact text, so
        /// compare against this field rather than a copy of the text.
        /// </summary>
        public static readonly string INHERITED_MARKER = "<inherit from entity type>";

		/// <summary>
		/// Returns whether this converter can convert the object to the specified type, using the specified context.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
		/// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
		public override bool GetStandardValuesSupported( ITypeDescriptorContext context )
		{
			return true;
		}

		/// <summary>
		/// Returns whether the collection of standard values returned from GetStandardValues is an exclusive list.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
		/// <returns>true if the collection returned from GetStandardValues is an exhaustive list of possible values; false if other values are possible.</returns>
		public override bool GetStandardValuesExclusive( ITypeDescriptorContext context )
		{
			// Not exclusive, so the user may still type any type name as well as choosing the
			// marker.
			return false;
		}

		/// <summary>
		/// Returns a collection of standard values for the data type this type converter is designed for when provided
		/// with a format context.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that provides a format context that can be used to extract additional information about the environment from which this converter is invoked.</param>
		/// <returns>A StandardValuesCollection that holds a standard set of valid values, or null if the data type does not support a standard set of values.</returns>
        public override StandardValuesCollection GetStandardValues( ITypeDescriptorContext context )
        {
            return new StandardValuesCollection( new object[] { INHERITED_MARKER } );
        }
    }
}
