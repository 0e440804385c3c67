using System;
using System.Collections.Generic;
using System.Windows.Forms;

using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
	/// <summary>
	/// Invokes a spinner editor for property of type int, short, uint, ushort, float and double.
	/// </summary>
	public sealed class SpinnerPropertyEditorFactory : IPropertyEditorFactory
	{
		#region IPropertyEditorFactory

		/// <summary>
		/// Gets the property types that is supported by this factory.
		/// </summary>
        public IEnumerable<Type> SupportedTypes
        {
            // Must match the types the spinner editor can convert to and from decimal.
            get { return new[] { typeof( ushort ), typeof( uint ), typeof( short ), typeof( int ), typeof( float ), typeof( double ) }; }
        }

		/// <summary>
		/// Gets the name of this property editor factory.
		/// This is primarily used to make links in the attributes more readable.
		/// </summary>
		public string Name
		{
			// Attributes link to this editor by this name.
			get { return "Spinner"; }
		}

		/// <summary>
		/// Gets whether the factory supports an external fly out property editor.
		/// An external fly out editor is invoked whenever the user clicks on the
		/// inline editor of a property (if it has one).  Otherwise it shows the
		/// control inline always.
		/// </summary>
		public bool SupportsExternalPropertyEditor
		{
			// All flags are false, so only the inline spinner is ever used and the invoke members
			// below are never reached.
			get { return false; }
		}

		/// <summary>
		/// Gets whether the factory supports an external fly out property viewer.
		/// An external fly out viewer is invoked whenever the user clicks on the
		/// inline editor of a readonly property.
		/// </summary>
		public bool SupportsExternalPropertyViewer
		{
			get { return false; }
		}

		/// <summary>
		/// Gets whether or not the factory can create a fly out property editor
		/// control for direct use.
		/// </summary>
		public bool SupportsFlyOutPropertyEditor
		{
			get { return false; }
		}

		/// <summary>
		/// Invokes the external property editor for the given target.
		/// </summary>
		/// <param name="target">
		/// The target that will get the value resulting from the property editor.
		/// </param>
		public void InvokeExternalPropertyEditor( IPropertyWrapper target )
		{
			// Reaching this means a caller ignored the false capability flag.
			throw new InvalidOperationException( "This factory does not support external property editor." );
		}

		/// <summary>
		/// Invokes the external property viewer for the given target.
		/// </summary>
		/// <param name="target">The object that will be viewed/edited in the fly out property editor.</param>
		public void InvokeExternalPropertyViewer( IPropertyWrapper target )
		{
			throw new InvalidOperationException( "This factory does not support external property viewer." );
		}

		/// <summary>
		/// Creates an instance of the inline property editor for this type.
		/// </summary>
		/// <returns>An instance of the inline control for auto attribute value editing.</returns>
		public IPropertyEditorControl CreateInlinePropertyEditor()
		{
			// This is the same editor class the slider factory creates.
			return new SpinnerPropertyEditor();
		}

		/// <summary>
		/// Creates an instance of the fly out property editor for this type.
		/// </summary>
		/// <returns>An instance of the fly out control for auto attribute value editing.</returns>
		public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
		{
			// Guarded by SupportsFlyOutPropertyEditor returning false.
			throw new InvalidOperationException( "This factory does not support fly-out property editors." );
		}

		#endregion
    }
}
