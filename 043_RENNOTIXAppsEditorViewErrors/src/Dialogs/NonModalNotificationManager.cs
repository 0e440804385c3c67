/*
 * Shows the non-modal notifications raised by ErrorManager in a single NotificationForm owned by
 * the main form. The first notification creates and shows the form, and later ones are added to it
 * while it exists. When the form reports an empty list, it is closed, disposed and cleared, so the
 * next notification creates a new form. Disposal disposes any open form and unsubscribes from
 * ErrorManager.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Services;
using RENNOTIX.Apps.Editor.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Apps.Editor.View.Errors.Dialogs {
	public sealed class NonModalNotificationManager : ManagedStrictDisposable {
		private IPanelService panelService;
		private NotificationForm notificationForm;

		public NonModalNotificationManager(IPanelService panelService) {
			this.panelService = panelService;
			DisposableSingleton<ErrorManager>.Instance.NonModalNotificationReceived += errorManager_Instance_NonModalNotificationReceived;
		}

		private void errorManager_Instance_NonModalNotificationReceived(ErrorMessage message) {
			InternalNotify(message);
		}

		private void InternalNotify(ErrorMessage message) {
			if (notificationForm != null) {
				notificationForm.AddNotification(message);
				return;
			}

			// Only when the main form is disposed and has no handle is the message traced as a
			// warning instead of shown.
			if (panelService.MainForm.IsDisposed && !panelService.MainForm.IsHandleCreated) {
				TraceSink.TraceWarning("Error dialog service", "Cannot show non-modal notification for message:\n{0}: {1}",
					message.SubjectName, message.Description);
				return;
			}

			notificationForm = new NotificationForm(panelService.MainForm, message);
			notificationForm.OnListEmpty += OnNotificationListEmpty;
			notificationForm.Show();
		}

		private void OnNotificationListEmpty(object sender, EventArgs e) {
			notificationForm.OnListEmpty -= OnNotificationListEmpty;
			notificationForm.Close();
			notificationForm.Dispose();
			notificationForm = null;
		}

		protected override void DisposeManagedResources() {
			DisposableUtil.DisposeAndNull(ref notificationForm);
			panelService = null;
			DisposableSingleton<ErrorManager>.Instance.NonModalNotificationReceived -= errorManager_Instance_NonModalNotificationReceived;
		}
	}
}
