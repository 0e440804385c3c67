/*
 * Writes each reported message to a named trace channel, mapping its severity to a trace level.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Base.Model.Errors
{
	public sealed class TraceSinkErrorMessageContext : AbstractErrorMessageContext
	{
		private readonly string channel;
		
		public TraceSinkErrorMessageContext(string channel, IErrorMessageOrigin defaultOrigin)
			: base(defaultOrigin)
		{
			this.channel = channel;
		}
		
		public override void ReportError(ErrorMessage error)
		{
			// FormatFlags.None leaves out the timestamp, and the text goes in as the argument of a
			// "{0}" pattern, which keeps any braces in it out of the pattern.
			TraceSink.Trace(error.TraceLevel, channel, "{0}", error.ToString(FormatFlags.None));
		}
	}
}
