/*
 * Declares a sink for messages, warnings and errors, each taking either plain text or text tagged
 * with its origin.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.G2Utility
{
	public interface IErrorContext
	{
		void ReportMessage( string sMessage );
		void ReportMessage( string message, IErrorMessageOrigin origin );

		void ReportWarning( string sMessage );
		void ReportWarning( string message, IErrorMessageOrigin origin );

		void ReportError( string sMessage );
		void ReportError( string message, IErrorMessageOrigin origin );
	}
}
