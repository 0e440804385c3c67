/*
 * Connects Result values to tracing. On failure, the result's Information text is traced at the
 * caller's level and channel, and a null or blank channel is replaced by a fixed placeholder name.
 * RetrieveOrLog also unwraps the payload on success and returns default(T), such as null or 0, on
 * failure.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;


namespace RENNOTIX.Tools.G2Utility
{
  public static class ResultUtil
  {
    public static T RetrieveOrLog<T>(Result<T> result, TraceMessage.TraceLevel level, string logChannel)
    {
      if (result.HasSucceeded) 
      { 
        return result.Payload; 
      }

      TraceSink.Trace(level, Sanitize(logChannel), result.Information.ToString());

      return default(T);
    }

    public static void TraceOnFailure<T>(Result<T> result, TraceMessage.TraceLevel level, string logChannel)
    {
      if (result.HasFailed)
      {
        TraceSink.Trace(level, Sanitize(logChannel), result.Information.ToString());
      }
    }

    public static void TraceOnFailure(VoidResult result, TraceMessage.TraceLevel level, string logChannel)
    {
      if (result.HasFailed)
      {
        TraceSink.Trace(level, Sanitize(logChannel), result.Information.ToString());
      }
    }

    private static string Sanitize(string channel)
    {
      if (!string.IsNullOrWhiteSpace(channel))
        return channel;

      return "<unassigned category>";
    }
  }
}
