/*
 * Mirrors pinned trace messages into a local error list of the shared ErrorManager, keeping only
 * warnings and errors from the editor's own process or from currently connected engines. The
 * constructor first seeds the list from the messages already pinned and then follows
 * PinnedMessages collection changes. Engine connect and disconnect events add or drop the errors
 * for that engine's process. Navigating to one of these errors opens a single MessageView window
 * for the message. The window's bounds are kept when it closes and written to user settings when
 * the panel service closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Apps.Editor.Model.Errors;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TraceViewer;
using RENNOTIX.ToolsBase.Model.EngineInterface;

namespace RENNOTIX.Apps.Editor.Model.TraceViewer {
	public sealed class PinnedTraceMessageErrorManagerBinding : DisposableUtil.ManagedStrictDisposable, IErrorMessageNavigation, IUserCustomizable {
		public PinnedTraceMessageErrorManagerBinding(IPanelService panelService, IEngineService engineService, ITraceSinkMonitorService traceSinkMonitorService, IUserSettingsService userSettingsService) {
			int processID = ProcessUtilities.GetCurrentProcessID();
			string processName = ProcessUtilities.GetProcessName(processID);
			string hostName = ProcessUtilities.GetHostName();

			// The editor's own process counts as connected from the start, so its pinned messages
			// become errors even when no engine is attached.
			connectedProcesses.Add(new ProcessKey(processName, processID, hostName));
			errors = DisposableSingleton<ErrorManager>.Instance.CreateLocalList();
			// Registering for TraceMessageOrigin sends navigation requests for the errors created
			// here back to GoTo.
			DisposableSingleton<ErrorManager>.Instance.AddNavigation(typeof(TraceMessageOrigin), this);

			this.panelService = panelService;
			panelService.Closing += panelService_Closing;

			this.engineService = engineService;
			engineService.ActiveEngineConnectionStateChanged += engineService_ConnectionStateChanged;
			engineService.PassiveEngineConnectionStateChanged += engineService_ConnectionStateChanged;

			this.traceSinkMonitorService = traceSinkMonitorService;
			// Messages already pinned are converted before subscribing, and later ones arrive
			// through the handler. The cast throws if PinnedMessages does not implement
			// INotifyCollectionChanged.
			AddErrorsForMessages(traceSinkMonitorService.PinnedMessages);
			((System.Collections.Specialized.INotifyCollectionChanged)traceSinkMonitorService.PinnedMessages).CollectionChanged += traceSinkMonitorService_PinnedMessages_CollectionChanged;

			this.userSettingsService = userSettingsService;
			// Settings are read once here and written back only from panelService_Closing.
			LoadSettings(USER_SETTINGS_KEY, userSettingsService.UserSettings);
		}

		public void LoadSettings(string prefix, IUserSettings settings) {
			Rectangle rectangle;
			// When the key is absent, messageViewBounds stays null and the window keeps its
			// default bounds.
			if (settings.TryGetSetting(prefix + MESSAGE_VIEW_BOUNDS_USER_SETTINGS_KEY, out rectangle)) {
				messageViewBounds = rectangle;
			}
		}

		public void SaveSettings(string prefix, IUserSettings settings) {
			// Nothing is written until bounds were loaded or a view has been closed, since only
			// then does messageViewBounds hold a value.
			if (messageViewBounds.HasValue) {
				settings.SetUserSetting(prefix + MESSAGE_VIEW_BOUNDS_USER_SETTINGS_KEY, messageViewBounds.Value);
			}
		}

		public void GoTo(IErrorMessageOrigin genericOrigin) {
			// Only one MessageView exists at a time; later navigations reuse it and only swap the
			// displayed message.
			if (messageView == null) {
				messageView = new MessageView();
				messageView.Closed += messageView_Closed;
				if (messageViewBounds.HasValue) {
					messageView.Bounds = messageViewBounds.Value;
				}
				// A manual start position keeps the restored Bounds instead of letting the form
				// choose its own location.
				messageView.StartPosition = FormStartPosition.Manual;
				messageView.Show(panelService.MainForm);
			}
			// The cast holds because this object is registered for TraceMessageOrigin only.
			var origin = (TraceMessageOrigin)genericOrigin;
			messageView.Message = origin.TraceMessage;
		}

		/// <summary>
		/// Each service is unsubscribed and its reference nulled, so a repeated call skips those
		/// steps; RemoveNavigation still runs every time.
		/// </summary>
		protected override void DisposeManagedResources() {
			if (traceSinkMonitorService != null) {
				((System.Collections.Specialized.INotifyCollectionChanged)traceSinkMonitorService.PinnedMessages).CollectionChanged -= traceSinkMonitorService_PinnedMessages_CollectionChanged;
				traceSinkMonitorService = null;
			}

			if (engineService != null) {
				engineService.ActiveEngineConnectionStateChanged -= engineService_ConnectionStateChanged;
				engineService.PassiveEngineConnectionStateChanged -= engineService_ConnectionStateChanged;
				engineService = null;
			}

			if (errors != null) {
				DisposableSingleton<ErrorManager>.Instance.DestroyLocalList(errors);
				errors = null;
			}
			DisposableSingleton<ErrorManager>.Instance.RemoveNavigation(this);

			if (panelService != null) {
				panelService.Closing -= panelService_Closing;
				panelService = null;
			}

			userSettingsService = null;
		}

		private void messageView_Closed(object sender, EventArgs e) {
			CloseMessageView();
		}

		/// <summary>
		/// Closing the view first copies its bounds into messageViewBounds, so the save that
		/// follows stores the latest position.
		/// </summary>
		private void panelService_Closing(IPanelService service) {
			CloseMessageView();
			SaveSettings(USER_SETTINGS_KEY, userSettingsService.UserSettings);
		}

		private void engineService_ConnectionStateChanged(IEngineController engine, bool isConnected) {
			UpdateConnectedProcesses(engine, isConnected);
		}

		/// <summary>
		/// Builds a ProcessKey from the engine connection. Connecting converts only that process's
		/// pinned messages, and disconnecting removes every error whose message came from that
		/// process.
		/// </summary>
		private void UpdateConnectedProcesses(IEngineController engine, bool isConnected) {
			var connection = engine.Connection;
			var process = new ProcessKey(connection.ProcessName, connection.ProcessID, connection.HostName);

			if (isConnected) {
				connectedProcesses.Add(process);
				// Only need to add errors for messages from the engine that just connected.
				AddErrorsForMessages(traceSinkMonitorService.PinnedMessages.Where(message => ProcessKeyUtil.IsFromProcess(message, process)));
			} else {
				connectedProcesses.Remove(process);
				CollectionUtil.RemoveWhere(errors, error => IsFromProcess(error, process));
			}
		}

		private static bool IsFromProcess(ErrorMessage error, ProcessKey process) {
			// The cast holds because every error in the list is built by GetErrorsFromMessages
			// with a TraceMessageOrigin subject.
			var origin = (TraceMessageOrigin)error.Subject;
			return ProcessKeyUtil.IsFromProcess(origin.TraceMessage, process);
		}

		private void traceSinkMonitorService_PinnedMessages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
			// Keeps the error list in step with PinnedMessages; for Replace, the old messages'
			// errors are removed before the new ones are added.
			switch (e.Action) {
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					AddErrorsForMessages(e.NewItems.Cast<TraceMessage>());
					break;

				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					RemoveErrorsForMessages(e.OldItems.Cast<TraceMessage>());
					break;

				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					RemoveErrorsForMessages(e.OldItems.Cast<TraceMessage>());
					AddErrorsForMessages(e.NewItems.Cast<TraceMessage>());
					break;

				// Reset carries no item lists, so every error is dropped and rebuilt from the
				// sender, which must be the pinned message collection itself.
				case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
					errors.Clear();
					AddErrorsForMessages((IEnumerable<TraceMessage>)sender);
					break;

				default:
					G2Debug.Fail("Unsupported action {0}", e.Action);
					break;
			}
		}

		private void AddErrorsForMessages(IEnumerable<TraceMessage> newMessages) {
			// Messages from processes not in connectedProcesses are skipped here; they become
			// errors later if their engine connects.
			errors.AddRange(GetErrorsFromMessages(newMessages.Where(IsFromRelevantProcess)));
		}

		private void RemoveErrorsForMessages(IEnumerable<TraceMessage> oldMessages) {
			// The HashSet gives constant-time lookups, so removal takes a single pass over the
			// error list.
			var removedSet = new HashSet<TraceMessage>(oldMessages);
			CollectionUtil.RemoveWhere(errors, error => removedSet.Contains(((TraceMessageOrigin)error.Subject).TraceMessage));
		}

		/// <summary>
		/// The iterator is lazy and runs when AddRange consumes it. Only Warning and Error levels
		/// yield errors, so pinned messages at other levels never reach the list.
		/// </summary>
		private static IEnumerable<ErrorMessage> GetErrorsFromMessages(IEnumerable<TraceMessage> messages) {
			Debug.Assert(messages != null);

			foreach (var message in messages) {
				Debug.Assert(message.Level != TraceMessage.TraceLevel.None);

				if (message.Level == TraceMessage.TraceLevel.Warning ||
				    message.Level == TraceMessage.TraceLevel.Error) {
					Severity severity = ErrorMessage.GetSeverity(message.Level);
					// Help topic markers are stripped from the description but kept as a separate
					// list on the error.
					string description = HelpTopicParser.RemoveHelpTopics(message.Body);
					var origin = new TraceMessageOrigin(message);
					var updateTime = message.TimeStamp;
					var helpTopics = HelpTopicParser.GetHelpTopics(message.Body).ToList();
					IList<ErrorMessage> relatedErrors = null;

					yield return new ErrorMessage(
						updateTime,
						description,
						origin,
						severity,
						helpTopics,
						relatedErrors);
				}
			}
		}

		private bool IsFromRelevantProcess(TraceMessage message) {
			var process = new ProcessKey(message);
			return connectedProcesses.Contains(process);
		}

		private void CloseMessageView() {
			if (messageView != null) {
				// The bounds are captured before disposal so that the next GoTo or SaveSettings
				// uses the window's last position.
				messageViewBounds = messageView.Bounds;
				DisposableUtil.DisposeAndNull(ref messageView);
			}
		}

		private const string USER_SETTINGS_KEY = "TraceMessageBoardErrorBrowserBindingService";
		private const string MESSAGE_VIEW_BOUNDS_USER_SETTINGS_KEY = "MessageViewBounds";

		private Rectangle? messageViewBounds;

		/// <summary>
		/// Starts with the editor's own process and grows or shrinks as engine connection events
		/// arrive.
		/// </summary>
		private readonly List<ProcessKey> connectedProcesses = new List<ProcessKey>();

		private MessageView messageView;
		private ITraceSinkMonitorService traceSinkMonitorService;
		private IEngineService engineService;
		private IPanelService panelService;
		private IUserSettingsService userSettingsService;
		private ICollection<ErrorMessage> errors;
	}
}
