/*
 * Maps bool properties to an inline check-box editor. SupportedTypes lists only typeof(bool), and
 * CreateInlinePropertyEditor builds a fresh CheckBoxPropertyEditor on each call. All three
 * Supports flags are false, matching the three methods below that throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;

using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
	public sealed class BoolPropertyEditorFactory : IPropertyEditorFactory
	{
		public IEnumerable<Type> SupportedTypes
		{
			// A new one-element array is built on each read, so a caller that casts it back and
			// changes it leaves later reads unaffected.
			get { return new Type[] { typeof(bool) }; }
		}

		public string Name
		{
			get { return "Bool"; }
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
			throw new InvalidOperationException("This factory does not support external property editor.");
		}
		public void InvokeExternalPropertyViewer(IPropertyWrapper target)
		{
			throw new InvalidOperationException("This factory does not support external property viewer.");
		}

		public IPropertyEditorControl CreateInlinePropertyEditor()
		{
			return new CheckBoxPropertyEditor();
		}
		public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
		{
			throw new InvalidOperationException("This factory does not support fly-out property editors.");
		}
	}
}
