/*
 * A factory for ResourceID properties that supplies only the inline TypePropertyEditor. External
 * and fly-out editors are reported as unsupported, and their invoke and create methods throw
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
	public sealed class TypePropertyEditorFactory : Singleton<TypePropertyEditorFactory>, IPropertyEditorFactory
	{
		/// <summary>
		/// The constructor is private, so no code outside the class can construct the factory
		/// directly.
		/// </summary>
		private TypePropertyEditorFactory()
		{
		}

		public IEnumerable<Type> SupportedTypes
		{
			get {	return new[] { typeof(ResourceID) };  }
		}

		public string Name
		{
			get { return "Type"; }
		}

		#region IPropertyEditorFactory Members

		public bool SupportsExternalPropertyEditor
		{
			get { return false; }
		}

		public bool SupportsExternalPropertyViewer
		{
			get { return false; }
		}

		public bool SupportsFlyOutPropertyEditor
		{
			get { return false; }
		}

		public void InvokeExternalPropertyEditor(IPropertyWrapper target)
		{
			// This matches SupportsExternalPropertyEditor returning false, and any call throws.
			throw new InvalidOperationException("The method or operation is not implemented.");
		}

		public void InvokeExternalPropertyViewer(IPropertyWrapper target)
		{
			throw new InvalidOperationException("The method or operation is not implemented.");
		}

		public IPropertyEditorControl CreateInlinePropertyEditor()
		{
			// Each call returns a new editor with its own suppression flag, so editors share no
			// update state.
			return new TypePropertyEditor();
		}

		public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
		{
			throw new InvalidOperationException("The method or operation is not implemented.");
		}

		#endregion
	}
}
