/*
 * Supplies the inline editor for arrays. Each call to CreateInlinePropertyEditor returns a new
 * ArrayPropertyEditor. All three Supports flags report false, and the external editor, external
 * viewer and fly-out methods throw InvalidOperationException if called anyway.
 */
using System;
using System.Collections.Generic;

using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
	public sealed class ArrayPropertyEditorFactory :
		Singleton<ArrayPropertyEditorFactory>, IPropertyEditorFactory
	{
		public IEnumerable<Type> SupportedTypes
		{
			// The iterator body only breaks, so every read yields an empty sequence and this
			// factory lists no types.
			get { yield break; }
		}

		public string Name
		{
			get { return "Array"; }
		}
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
			throw new InvalidOperationException("Factory does not support external property editor.");
		}
		public void InvokeExternalPropertyViewer(IPropertyWrapper target)
		{
			throw new InvalidOperationException("This factory does not support external property viewer.");
		}

		public IPropertyEditorControl CreateInlinePropertyEditor()
		{
			return new ArrayPropertyEditor();
		}
		public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// With the constructor private, no code outside the class can create an instance with new.
		/// </summary>
		private ArrayPropertyEditorFactory() { }
	}
}
