/*
 * Wraps one TraceMessage as an error subject, so navigation can recover the message and the error
 * list can name its source process.
 */
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Apps.Editor.Model.TraceViewer {
	internal sealed class TraceMessageOrigin : IErrorMessageOrigin {
		public TraceMessageOrigin(TraceMessage message) {
			this.message = message;
		}

		public TraceMessage TraceMessage {
			get {
				return message;
			}
		}

		public string Name {
			get {
				// A ProcessID of -1 omits the id; otherwise the name reads like "editor (42)".
				if (message.ProcessID != -1) {
					return string.Format("{0} ({1})", message.ProcessName, message.ProcessID);
				}
				return message.ProcessName;
			}
		}

		private readonly TraceMessage message;
	}
}
