/*
 * A dialog that presents an issue key, its verb and URL, and the notified user as dependency
 * properties the caller fills in. Two commands copy the key to the clipboard or close the dialog
 * with a true result. On load, if a notified user is set, it plays a sound. If an email is also
 * set, it builds plain and HTML notices and hands them to InstantMessagingService. A click handler
 * launches the remote debugger, whose presence is checked once at construction.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using RENNOTIX.Tools.WPF.Utils;

namespace CrashReport.CrashReporter
{
	public partial class ReportDoneDialog
	{
		public ReportDoneDialog()
		{
			// The second delegate returns false while JiraKey is null, empty or whitespace.
			CopyToClipboardCommand = new DelegateCommand(() =>
			{
				Clipboard.SetText(JiraKey);
			},
			() =>
			{
				return !String.IsNullOrWhiteSpace(JiraKey);
			});
			OkCommand = new DelegateCommand(() =>
			{
				// Setting DialogResult closes a window shown with ShowDialog and makes that call
				// return true.
				DialogResult = true;
			});
			InitializeComponent();

			// Checked only once, after InitializeComponent, so the flag does not change if the
			// debugger file appears or disappears later.
			CanRemoteDebug = File.Exists(App.RemoteDebuggerPath);
		}

		public string JiraKey
		{
			get { return (string)GetValue(JiraKeyProperty); }
			set { SetValue(JiraKeyProperty, value); }
		}

		public static readonly DependencyProperty JiraKeyProperty =
			DependencyProperty.Register("JiraKey",
			typeof(string),
			typeof(ReportDoneDialog));

		public string JiraVerb
		{
			get { return (string)GetValue(JiraVerbProperty); }
			set { SetValue(JiraVerbProperty, value); }
		}

		public static readonly DependencyProperty JiraVerbProperty =
			DependencyProperty.Register("JiraVerb",
			typeof(string),
			typeof(ReportDoneDialog));

		public string JiraUrl
		{
			get { return (string)GetValue(JiraUrlProperty); }
			set { SetValue(JiraUrlProperty, value); }
		}

		public static readonly DependencyProperty JiraUrlProperty =
			DependencyProperty.Register("JiraUrl",
			typeof(string),
			typeof(ReportDoneDialog));

		public string NotifiedUser
		{
			get { return (string)GetValue(NotifiedUserProperty); }
			set { SetValue(NotifiedUserProperty, value); }
		}

		public static readonly DependencyProperty NotifiedUserProperty =
			DependencyProperty.Register("NotifiedUser",
			typeof(string),
			typeof(ReportDoneDialog));

		public string NotifiedUserName
		{
			get { return (string)GetValue(NotifiedUserNameProperty); }
			set { SetValue(NotifiedUserNameProperty, value); }
		}

		public static readonly DependencyProperty NotifiedUserNameProperty =
			DependencyProperty.Register("NotifiedUserName",
			typeof(string),
			typeof(ReportDoneDialog));

		public string NotifiedEmail
		{
			get { return (string)GetValue(NotifiedEmailProperty); }
			set { SetValue(NotifiedEmailProperty, value); }
		}

		public static readonly DependencyProperty NotifiedEmailProperty =
			DependencyProperty.Register("NotifiedEmail",
			typeof(string),
			typeof(ReportDoneDialog),
			new PropertyMetadata(null));

		public bool CanRemoteDebug
		{
			get { return (bool)GetValue(CanRemoteDebugProperty); }
			private set { SetValue(CanRemoteDebugPropertyKey, value); }
		}

		/// <summary>
		/// Registered read-only, so only this class can set it through the key; outside code reads
		/// CanRemoteDebugProperty.
		/// </summary>
		private static readonly DependencyPropertyKey CanRemoteDebugPropertyKey =
			DependencyProperty.RegisterReadOnly("CanRemoteDebug",
			typeof(bool),
			typeof(ReportDoneDialog),
			new PropertyMetadata(false));

		public static readonly DependencyProperty CanRemoteDebugProperty =
			CanRemoteDebugPropertyKey.DependencyProperty;

		public ICommand CopyToClipboardCommand
		{
			get;
			set;
		}
		public ICommand OkCommand
		{
			get;
			set;
		}

		readonly MediaPlayer _player = new MediaPlayer();

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Nothing happens without a notified user. StartInstantMessaging also needs
			// NotifiedEmail, so a user without an email still hears the sound but gets no message.
			if (!String.IsNullOrEmpty(NotifiedUser))
			{
				_player.Open(new Uri("snd/StandBy.mp3", UriKind.Relative));
				_player.Play();
				StartInstantMessaging();
			}
		}

		private void OnRemoteDebuggerClick(object sender, RoutedEventArgs e)
		{
			var arguments = String.IsNullOrEmpty(NotifiedUserName) ? String.Empty :
				string.Format("/allow \"{0}\" /nosecuritywarn", NotifiedUserName.Replace("\"", String.Empty));
			Process.Start(App.RemoteDebuggerPath, arguments);
		}

		/// <summary>
		/// Connects with two IM endpoints (OKuna and Lync) to try to cross
		/// reference the user who started this report.
		/// </summary>
		private void StartInstantMessaging()
		{
			if (String.IsNullOrEmpty(NotifiedEmail))
			{
				return;
			}

			string notification = BuildNotificationMessage();
			string htmlnotification = BuildHtmlNotificationMessage();
			// Both text forms are built up front and passed together with the address and a fixed
			// title.
			InstantMessagingService messenger = new InstantMessagingService();
			messenger.SendMessage(NotifiedEmail, "Crash Notification", notification, htmlnotification);
		}

		private string BuildNotificationMessage()
		{
			var notification = new StringBuilder();
			notification.AppendLine("Crash Reporter Notification:");
			// Gives two lines, the header and then, for key ABC-1, "Crash from issue ABC-1 has
			// occurred on" followed by this machine's name.
			notification.AppendFormat("Crash from issue {0} has occurred on {1}",
				JiraKey, Environment.MachineName);
			return notification.ToString();
		}

		private string BuildHtmlNotificationMessage()
		{
			// JiraServer is placed directly before "browse/", so it needs a trailing slash. Key
			// ABC-1 gives a link ending in browse/ABC-1, with the key as the link text.
			return String.Format(
				"Crash Reporter Notification:<br>" +
				"Crash from issue <a href=\"{0}browse/{1}\">{1}</a> has occurred on {2}",
				Properties.Settings.Default.JiraServer, JiraKey, Environment.MachineName);
		}
	}
}
