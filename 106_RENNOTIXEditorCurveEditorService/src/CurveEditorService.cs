using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Editor.CurveEditorServices;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.Editor.Conditions;
using RENNOTIX.Tools.CurveEditor;


namespace RENNOTIX.Editor.CurveEditorServices
{
	[PluginService(Description = "Curve Editor", Version = "1.0.0.0")]
	[PluginDependency(typeof(IPanelService))]
	public sealed class CurveEditorService : IDisposable, ICurveEditorService, IPlugin
	{
		[PluginStartup]
		public CurveEditorService(IServiceManager serviceManager)
		{
			IPanelService panelService = serviceManager.GetServiceInstance<IPanelService>();
			// The panel service calls these factories when it needs the windows. Each factory
			// creates at most one view per service.
			panelService.RegisterDockWindow(GetCurveEditorViewInstance, "DockKey_CurveEditorView");
			panelService.RegisterDockWindow(GetColorCorrectionEditorViewInstance, "DockKey_ColorCorrectionEditorView");
			// The menu action is registered only after the panel service finishes initializing.
			panelService.InitializationFinished += panelService_InitializationFinished;
		}

		[PluginCanClose]
		public bool CanClose()
		{
			return true;
		}

		[PluginShutdown]
		public void Shutdown()
		{
			Dispose();
		}

		#region IDisposable implementation

		/// <summary>
		/// Implements <see cref="IDisposable.Dispose"/>.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="CurveEditorService"/> class.
		/// </summary>
		~CurveEditorService()
		{
			Dispose(false);
		}

		/// <summary>
		/// Implements the dispose pattern.
		/// When <paramref name="disposing"/> is true, dispose any managed resources held directly by us.
		/// When <paramref name="disposing"/> is false, this method was called from the finalizer and should only perform
		/// operations which are safe in the finalizer.
		/// </summary>
		/// <param name="disposing"><c>true</c> to dispose managed resources</param>
		void Dispose(bool disposing)
		{
		}

		#endregion

		CurveEditorView curveEditorView;
		ColorCorrectionEditorView colorCorrectionEditorView;

		CurveEditorView GetCurveEditorViewInstance()
		{
			return curveEditorView ?? (curveEditorView = new CurveEditorView(this));
		}

		ColorCorrectionEditorView GetColorCorrectionEditorViewInstance()
		{
			return colorCorrectionEditorView ?? (colorCorrectionEditorView = new ColorCorrectionEditorView(this));
		}

		void panelService_InitializationFinished()
		{
			SelectionCondition condition = new SelectionCondition(
			"IsColorCorrectionSelected",
			"Main",
				delegate {
				// IsSingle runs before First(), so First() never sees an empty selection. The
				// condition holds only for exactly one entity of the colour-correction type.
				if (RENNOTIX.Tools.G2Utility.EnumerableUtil.IsSingle(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>())) {
					Entity entity = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().First();
					return ((entity.EntityType != null) && entity.EntityType.TypeName.Equals("Runtime.Curve.ColorCorrectionCurves"));
				}

				return false;
			});

			 DelegateAction editColorCorrectionAction = new DelegateAction(
				"Special.EditColorCorrection",
				"Edit ColorCorrection",
				"SpecialGroup",
				condition,
				ShowColorCorrectionEditor);
			// When the condition is false, the action is hidden rather than shown disabled.
			editColorCorrectionAction.HideWhenDisabled = true;
		}

		void ShowColorCorrectionEditor(RENNOTIX.Tools.ActionSystem.Action a)
		{
			// Relies on the action condition having ensured exactly one selected entity.
			Entity entity = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().First();
			EditColorCorrection(entity);
		}

		#region ICurveEditorService Members

		public void EditCurve(IEnumerable<Entity> entities, string propertyName)
		{
			// The view is created through the dock window factory if it does not exist yet.
			GetCurveEditorViewInstance().EditCurve(entities, propertyName);
			ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_CurveEditorView");
		}

		public void EditCurve(Entity entity, string propertyName)
		{
			GetCurveEditorViewInstance().EditCurve(new Entity[] { entity }, propertyName);
			ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_CurveEditorView");
		}

		public void EditColorCorrection(Entity entity)
		{
			// Uses the same type test as the selection condition.
			G2Debug.Assert(entity != null && entity.EntityType != null && entity.EntityType.TypeName.Equals("Runtime.Curve.ColorCorrectionCurves"));
			// The colour-correction view is created through the dock window factory if it does
			// not exist yet.
			GetColorCorrectionEditorViewInstance().EditEntity(entity);

			ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_ColorCorrectionEditorView");
		}

		#endregion
	}
}
