/*
 * Registers Curve properties with the property grid. Inline, they show through the read-only
 * CurvePropertyEditor, and editing is handed to an external curve editor service. The viewer and
 * fly-out entry points throw InvalidOperationException, matching their false Supports flags.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.G2Utility.CurveModel;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.Editor.Addons.PropertyEditors
{
	public sealed class CurvePropertyEditorFactory : IPropertyEditorFactory
	{
		public IEnumerable<Type> SupportedTypes
		{ 
			get {
				return new[] { typeof(Curve) };
			}
		}
		public string Name
		{
			get { return "Curve"; }
		}
		public bool SupportsExternalPropertyEditor
		{
			get { return true; }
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
			// The service is looked up on every call rather than cached. The target's entities are
			// cast to IEnumerable<Entity>, which throws InvalidCastException if the wrapper holds
			// another sequence type. The property name tells the editor which curve to open.
			ICurveEditorService curveEditorService = ServiceManager.Instance.GetServiceInstance<ICurveEditorService>();
			curveEditorService.EditCurve((IEnumerable<Entity>)target.TargetEntities, target.Name);
		}

		public void InvokeExternalPropertyViewer(IPropertyWrapper target)
		{
			throw new InvalidOperationException("Factory does not support external property viewer.");
		}

		public IPropertyEditorControl CreateInlinePropertyEditor()
		{
			return new CurvePropertyEditor();
		}

		public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
		{
			throw new InvalidOperationException("The method or operation is not implemented.");
		}
	}
}
