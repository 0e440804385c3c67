using System;

namespace CrashReport.CrashService {
  /// <summary>
  /// Exception to indiciate an error in the triggering of the crash mail automation
  /// </summary>
  public class SendCrashMailTriggerException : Exception {

    /// <summary>
    /// The message is always empty, so the details are carried only in the inner exception.
    /// </summary>
    public SendCrashMailTriggerException(Exception ex) : base(string.Empty, ex) { }

    public SendCrashMailTriggerException() : base(string.Empty) { }

  } // class
} // namespace
