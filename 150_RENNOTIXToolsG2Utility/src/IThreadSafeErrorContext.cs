namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// An error sink that any thread may report to at any time.
	/// </summary>
	public interface IThreadSafeErrorContext
	{
		void ReportMessage(string sMessage);
		void ReportError(string sMessage);
	}
}
