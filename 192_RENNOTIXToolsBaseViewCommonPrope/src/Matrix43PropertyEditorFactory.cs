/*
 * Registers the Matrix43 editors with the property grid. It supplies a textual inline editor and a
 * flyout editor. It advertises no external editor or viewer, and the methods that would open them
 * throw.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
	/// <summary>
	/// Models a <see cref="Matrix43PropertyEditor"/> factory.
	/// </summary>
	public sealed class Matrix43PropertyEditorFactory : IPropertyEditorFactory
	{
		#region IPropertyEditorFactory Members

		public IEnumerable<Type> SupportedTypes {
			get { return new[] { typeof(Matrix43) }; }
		}

		public string Name {
			get { return "Matrix43"; }
		}

		public bool SupportsExternalPropertyEditor {
			get { return false; }
		}

		public bool SupportsExternalPropertyViewer {
			get { return false; }
		}

		public bool SupportsFlyOutPropertyEditor {
			get { return true; }
		}

		/// <summary>
		/// Throws because SupportsExternalPropertyEditor is false, so callers that check that flag
		/// first never reach this method.
		/// </summary>
		public void InvokeExternalPropertyEditor(IPropertyWrapper target)
		{
			throw new InvalidOperationException(
				"This factory does not support external property editor.");
		}

		public void InvokeExternalPropertyViewer(IPropertyWrapper target)
		{
			throw new InvalidOperationException(
				"This factory does not support external property viewer.");
		}

		public IPropertyEditorControl CreateInlinePropertyEditor()
		{
			return new Matrix43PropertyEditor();
		}

		/// <summary>
		/// Each call returns a new disposable flyout that has no target yet; Target must be set
		/// before it shows values.
		/// </summary>
		public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
		{
			return new Matrix43Flyout();
		}

		#endregion
	}
}
