/*
 * A queued job that, when executed, hands its stored ID to the given scanner's directory update.
 */
using RENNOTIX.Tools.G2Utility;

namespace ResourceScanner2.Scanner
{
	internal sealed class UpdateDirectoryScanJob : ScanJob
	{
		public UpdateDirectoryScanJob(ResourceID id) : base(id)
		{
		}

		public override void Execute(ResourceScanner scanner)
		{
			scanner.UpdateDirectory(ID);
		}
	}
}
