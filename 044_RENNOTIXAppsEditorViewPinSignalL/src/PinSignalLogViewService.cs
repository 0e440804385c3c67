/*
 * Connects the engine's pin-signal stream to a dockable log view and wires up its actions and
 * settings. The constructor gets the engine, panel and settings services from the ServiceManager
 * singleton, subscribes to scene PinsSignaled, registers a factory for the dock window and builds
 * the filter action. Signals that arrive before the panel has created the view are dropped with a
 * trace warning. When the panel service finishes initializing, it adds the clear actions, the
 * show-view action and the intercept action, and hooks Clear to the view. The view is created
 * once, loads settings under one prefix and saves them under that prefix when the panel closes;
 * Dispose removes the handlers attached in the constructor.
 */
namespace RENNOTIX.Apps.Editor.View.PinSignalLogging
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using RENNOTIX.Editor.Services;
	using RENNOTIX.Tools.ActionSystem;
	using RENNOTIX.Tools.G2Utility;
	using RENNOTIX.Tools.Base;
	using static RENNOTIX.Tools.G2Utility.GenericDelegates;
	using RENNOTIX.Tools.Services;
	using RENNOTIX.Tools.Trace;
	using RENNOTIX.ToolsBase.Model.PluginServices;
	using static RENNOTIX.Tools.G2Utility.DisposableUtil;
	using RENNOTIX.Apps.Editor.Model.UserOptions;

	using Action = RENNOTIX.Tools.ActionSystem.Action;

	[PluginDependency(typeof(IUserSettingsService))]
	[PluginDependency(typeof(IPanelService))]
	[PluginDependency(typeof(IDOMService))]
	[PluginDependency(typeof(IEngineService))]
	[PluginService(Description = "Pin Signal Log View Service", Version = "1.0.0.0")]
	public class PinSignalLogViewService : StrictDisposable, IPlugin
	{
		/// <summary>
		/// Shared key prefix, so the settings saved when the panel closes are read back when the
		/// view is next created.
		/// </summary>
		const string VIEW_SETTINGS_PREFIX = "PinSignalLogView.";

		/// <summary>
		/// Null until the panel first calls OnCreateView; every handler checks it before use.
		/// </summary>
		PinSignalLogView view;

		IEngineService engineService;
		IUserSettingsService userSettingsService;
		IPanelService panelService;

		/// <summary>
		/// Fetched only once panel initialization finishes, and ClearOnPlay reads it.
		/// </summary>
		Condition clearOnPlayCondition;

		/// <summary>
		/// Holds the shared actions; CreateActions adds it whole to both the toolbar and the
		/// context menu groups, and more actions are inserted into it later.
		/// </summary>
		readonly ActionGroup allActions = new ActionGroup(null);
		readonly ActionGroup toolbarActions = new ActionGroup(null);
		readonly ActionGroup contextMenuActions = new ActionGroup(null);

		readonly PinSignalLoggingUserOptions userOptions = new PinSignalLoggingUserOptions();

		/// <summary>Creates an instance of the app</summary>
		[PluginStartup]
		public PinSignalLogViewService(IServiceManager dontUseMe)
		{
			// The constructor argument is ignored; services come from the ServiceManager
			// singleton, and the signal subscription starts at once, before any view exists.
			engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			engineService.ActiveEngine.Scene.PinsSignaled += this.engineService_ActiveEngine_Scene_OutputPinsSignaled;

			panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
			panelService.RegisterDockWindow(this.OnCreateView, "PinSignalLogView");
			panelService.InitializationFinished += this.panelService_InitializationFinished;
			panelService.Closing += this.panelService_Closing;

			userSettingsService = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();

			DisposableSingleton<UserOptionsManager>.Instance.ReadyForUserOptions += this.userOptionsService_ReadyForUserOptions;

			this.CreateActions();
		}

		public ActionGroup ToolbarActions { get { return toolbarActions; } }
		public ActionGroup ContextMenuActions { get { return contextMenuActions; } }

		public PinSignalLoggingUserOptions UserOptions { get { return userOptions; } }

		public bool ClearOnPlay { get { return clearOnPlayCondition; } }

		/// <summary>Disposes the app</summary>
		[PluginShutdown]
		public void Shutdown()
		{
			base.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			// Only managed cleanup: each subscription made in the constructor is removed, and the
			// null checks stop a second Dispose from touching released services.
			if (disposing)
			{
				if (engineService != null)
				{
					engineService.ActiveEngine.Scene.PinsSignaled -= this.engineService_ActiveEngine_Scene_OutputPinsSignaled;
					engineService = null;
				}

				if (panelService != null)
				{
					panelService.InitializationFinished -= this.panelService_InitializationFinished;
					panelService.Closing -= this.panelService_Closing;
					panelService = null;
				}

				userSettingsService = null;

				DisposableSingleton<UserOptionsManager>.Instance.ReadyForUserOptions -= this.userOptionsService_ReadyForUserOptions;
			}
		}

		void panelService_InitializationFinished()
		{
			allActions.InsertAction("PinSignalLogging.ToggleClearOnPlay");
			allActions.InsertAction("PinSignalLogging.ClearAllEvents");

			// Create view action
			new DelegateAction("View.PinSignalLogView", "Pin Signal Log View", "View.AuxViewsGroup", null, this.ShowPinSignalLoggingView);

			// Reuses an action registered under this name instead of creating a new one.
			toolbarActions.AddAction(Singleton<ActionManager>.Instance.GetAction("EngineView.InterceptPinConnections"));

			clearOnPlayCondition = Singleton<ActionManager>.Instance.GetCondition("PinSignalLogging.ClearOnPlay");

			var clearAction = Singleton<ActionManager>.Instance.GetAction("PinSignalLogging.ClearAllEvents");
			// Clearing only has an effect once the view exists; see OnClear.
			clearAction.Executed += this.OnClear;
		}

		void panelService_Closing(IPanelService service)
		{
			if (view != null)
			{
				view.SaveSettings(VIEW_SETTINGS_PREFIX, userSettingsService.UserSettings);
			}
		}

		void userOptionsService_ReadyForUserOptions(IUserOptionsRegistry registry)
		{
			// Registers the options object under its own key prefix, which is separate from
			// VIEW_SETTINGS_PREFIX used for the view's settings.
			registry.AddProperties("PinSignalLogViewService.", userOptions);
		}

		PinSignalLogView OnCreateView()
		{
			// Returns the same instance on repeated calls, so settings load only once.
			if (view == null)
			{
				view = new PinSignalLogView(this);
				view.LoadSettings(VIEW_SETTINGS_PREFIX, userSettingsService.UserSettings);
			}

			return view;
		}

		/// <summary>
		/// Displays the pin signal log view
		/// </summary>
		private void ShowPinSignalLoggingView(Action a)
		{
			panelService.ActivateDockWindow("PinSignalLogView");
		}

		private void engineService_ActiveEngine_Scene_OutputPinsSignaled(IEnumerable<ToolsBase.Model.EngineInterface.PinSignaledEventArgs> outputPinSignaledEvents)
		{
			if (view != null)
			{
				view.AppendSignals(outputPinSignaledEvents);
			}
			else
			{
				// Count() enumerates the batch only to report how many events were lost; GetType()
				// supplies the runtime class name as the trace source.
				TraceSink.TraceWarning(base.GetType().Name, "Dropped {0} pin signal events.", outputPinSignaledEvents.Count());
			}
		}

		private void CreateActions()
		{
			// The display name and description come from the attributes on this property; if the
			// property were renamed, GetProperty would return null.
			var filterByContextProperty = typeof(PinSignalLoggingUserOptions).GetProperty("FilterByContext");

			var filterByContextAction = new DelegateAction(null, ReflectionUtils.GetDisplayName(filterByContextProperty), true, Condition.True, null);
			// The checked state is the same SimpleCondition instance exposed through UserOptions,
			// so the action and the registered options share one object.
			filterByContextAction.CheckedCondition = userOptions.FilterByContext;
			filterByContextAction.Description = ReflectionUtils.GetDescription(filterByContextProperty);
			filterByContextAction.Image = Apps.Editor.View.PinSignalLogging.Properties.Resources.Action_FilterByContext;
			allActions.AddAction(filterByContextAction);

			contextMenuActions.AddAction(allActions);
			toolbarActions.AddAction(allActions);
		}

		private void OnClear(Action a)
		{
			if (view != null)
			{
				view.Clear();
			}
		}
	}
}
