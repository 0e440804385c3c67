using System;
using System.Collections.Generic;
using System.Windows.Forms;

using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
	/// <summary>
	/// Invokes a numeric editor that shows as a slider with an up/down.
	/// Supported property types are int, short, uint, ushort, float and double.
	/// </summary>
	public sealed class SliderPropertyEditorFactory : IPropertyEditorFactory
	{
		#region IPropertyEditorFactory

		/// <summary>
		/// Gets the property types this factory can support.
		/// </summary>
        public IEnumerable<Type> SupportedTypes
		{
			// Six numeric types are listed; the editor built here converts between these and
			// decimal, so a type added here must also be handled by that conversion.
			get { return new Type[] { typeof( ushort ), typeof( uint ), typeof( short ), typeof( int ), typeof( float ), typeof( double ) }; }
		}

		/// <summary>
		/// Gets the name of this property editor factory.
		/// This is primarily used to make links in the attributes more readable.
		/// </summary>
		public string Name
		{
			// Attributes refer to this editor by this name, so renaming it breaks every attribute
			// link that uses "Slider".
			get { return "Slider"; }
		}

		/// <summary>
		/// Gets whether the factory supports an external fly out property editor.
		/// An external fly out editor is invoked whenever the user clicks on the
		/// inline editor of a property (if it has one).  Otherwise it shows the
		/// control inline always.
		/// </summary>
		public bool SupportsExternalPropertyEditor
		{
			// All three capability flags are false, so the grid only ever shows the inline control
			// and never calls the invoke or fly-out members below.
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
			// Reaching this means a caller ignored SupportsExternalPropertyEditor returning false.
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
			// The slider factory hands back the same spinner editor as the spinner factory; both
			// names lead to one control.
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
