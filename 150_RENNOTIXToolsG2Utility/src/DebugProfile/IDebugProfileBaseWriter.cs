/*
 * Lists the output steps a profile report writer supplies: overall header and footer, per-thread
 * header, entries and footer, buffer usage, and error messages.
 */
using System.Drawing;
using System.Linq.Expressions;

namespace RENNOTIX.Tools.G2Utility.DebugProfile
{
	internal interface IDebugProfileBaseWriter
	{
		void OutputHeader();
		void OutputThreadHeader( int threadId, string type );
		void OutputThreadEntry( int indent, double percent, double millis, int calls, double avgMillis, double minMillis, double maxMillis, double selfMillis, string name, Color color );
		void OutputThreadFooter();
		void OutputBufferUsage( int bufferSize );
		void OutputFooter();

		void OutputErrorMessage( string message );
	}
}
