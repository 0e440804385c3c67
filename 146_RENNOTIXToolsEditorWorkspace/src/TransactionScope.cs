/*
 * Begins a transaction on the document at construction and ends it on disposal. A using block
 * therefore ends the transaction even when an exception escapes.
 */
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;

namespace RENNOTIX.Tools.Editor.Workspace
{
	/// <summary>
	/// Begins and ends an undo transaction scope.
	/// </summary>
	public sealed class TransactionScope : StrictDisposable
	{
		public TransactionScope(EntityDocument document)
		{
			this.document = document;
			document.BeginTransaction();
		}

		protected override void Dispose(bool disposing)
		{
			document.EndTransaction();
		}

		private readonly EntityDocument document;
	}
}
