using System;
using System.Collections.Generic;
using System.Windows.Forms;

using RENNOTIX.ToolsBase.Model.PropertyGrid;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
	/// <summary>
	/// Factory for Vector2 and Vector3.
	/// </summary>
	public sealed class VectorPropertyEditorFactory : IPropertyEditorFactory
	{
		#region IPropertyEditorFactory

		/// <summary>
		/// Gets the property types this factory can support.
		/// </summary>
		public IEnumerable<Type> SupportedTypes
		{
			// Only these two vector types are matched; the degree conversion in the editor handles
			// only these two.
			get { return new Type[] { typeof( Vector2 ), typeof( Vector3 ) }; }
		}

		/// <summary>
		/// Gets the name of this property editor factory.
		/// This is primarily used to make links in the attributes more readable.
		/// </summary>
		public string Name
		{
			// Attributes link to this editor by this name.
			get { return "Vector"; }
		}

		/// <summary>
		/// Gets whether the factory supports an external fly out property editor.
		/// An external fly out editor is invoked whenever the user clicks on the
		/// inline editor of a property (if it has one).  Otherwise it shows the
		/// control inline always.
		/// </summary>
		public bool SupportsExternalPropertyEditor
		{
			// All flags are false, so only the inline text editor is used.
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
			// These throw NotImplementedException where the other factories throw
			// InvalidOperationException, so callers catching one type will not catch the other.
			throw new NotImplementedException( "This factory does not support external property editor." );
		}

		/// <summary>
		/// Invokes the external property viewer for the given target.
		/// </summary>
		/// <param name="target">The object that will be viewed/edited in the fly out property editor.</param>
		public void InvokeExternalPropertyViewer( IPropertyWrapper target )
		{
			throw new NotImplementedException( "This factory does not support external property viewer." );
		}

		/// <summary>
		/// Creates an instance of the inline property editor for this type.
		/// </summary>
		/// <returns>An instance of the inline control for auto attribute value editing.</returns>
		public IPropertyEditorControl CreateInlinePropertyEditor()
		{
			// Vectors are edited as text in the grid cell.
			return new VectorPropertyEditor();
		}

		/// <summary>
		/// Creates an instance of the fly out property editor for this type.
		/// </summary>
		/// <returns>An instance of the fly out control for auto attribute value editing.</returns>
		public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
		{
			throw new NotImplementedException( "This factory does not support fly-out property editors." );
		}

		#endregion
    }
}
