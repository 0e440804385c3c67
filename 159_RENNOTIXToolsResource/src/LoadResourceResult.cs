/*
 * Serializable result records for a resource load, holding the loaded file's path and the output
 * and error text, with G2 attributes giving their serialized type and field names.
 * LoadRuntimeResourceResult keeps only the path taken from a LoadResourceResult.
 */
using System;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Resource
{
	[Serializable]
	[G2Type("SLoadResourceResult")]
	public class LoadResourceResult
	{
		[G2Name("sFilePath")]
		public string filePath;

		[G2Name("sOutputMessage")]
		public string outputMessage;

		[G2Name("sErrorMessage")]
		public string errorMessage;

		public LoadResourceResult()
		{
			this.filePath = "";
			this.outputMessage = "";
			this.errorMessage = "";
		}
		public LoadResourceResult(string filePath, string outputMessage, string errorMessage)
		{
			this.filePath = filePath;
			this.outputMessage = outputMessage;
			this.errorMessage = errorMessage;
		}
		/// <summary>
		/// Fails for a null or empty path and for the "[invalid-path]" marker, so the default
		/// constructor's empty path counts as a failure.
		/// </summary>
		public bool Succeded { get { return !string.IsNullOrEmpty(filePath) && filePath != "[invalid-path]"; } }
	}

	[Serializable]
	[G2Type("SLoadRuntimeResourceResult")]
	public class LoadRuntimeResourceResult
	{
		[G2Name("sFilePath")]
		public string filePath;

		public LoadRuntimeResourceResult(LoadResourceResult rhs)
		{
			this.filePath = rhs.filePath;
		}
	}
}
