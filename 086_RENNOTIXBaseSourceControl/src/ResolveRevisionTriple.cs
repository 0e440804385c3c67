namespace RENNOTIX.Base.SourceControl
{
	/// <summary>
	/// A set of revision to be used for resolve.
	/// </summary>
	/// <remarks>
	/// The basic merge resolve step is attempting to enlist a change in the history of the fromFile. When 
	/// you do this you need the base, destination and from arguments. This class captures and holds that set.
	/// </remarks>
	public sealed class ResolveRevisionTriple
	{
		/// <summary>
		/// Holds the target file plus the source range and common base needed for one merge step.
		/// </summary>
		private readonly string clientFile;

		private readonly string fromFile;
		/// <summary>
		/// The range runs from startFromRevision to endFromRevision; no ordering between them is
		/// enforced here.
		/// </summary>
		private readonly int startFromRevision;
		private readonly int endFromRevision;

		private readonly string baseFile;
		private readonly int baseRevision;

		public ResolveRevisionTriple(string clientFile,
			string fromFile, int startFromRevision, int endFromRevision,
			string baseFile, int baseRevision)
		{
			this.clientFile = clientFile;
			this.fromFile = fromFile;
			this.startFromRevision = startFromRevision;
			this.endFromRevision = endFromRevision;
			this.baseFile = baseFile;
			this.baseRevision = baseRevision;
		}

		public string ClientFile
		{
			get { return clientFile; }
		}

		public string FromFile
		{
			get { return fromFile; }
		}

		public int StartFromRevision
		{
			get { return startFromRevision; }
		}

		public int EndFromRevision
		{
			get { return endFromRevision; }
		}

		public string BaseFile
		{
			get { return baseFile; }
		}

		public int BaseRevision
		{
			get { return baseRevision; }
		}

		public override string ToString()
		{
			// Only the end revision of the range is shown, so two triples that differ only in
			// their start revision print alike.
			return string.Format("{0} - merging {1}#{2} using base {3}#{4}",
				clientFile, fromFile, endFromRevision, baseFile, baseRevision);
		}
	}
}
