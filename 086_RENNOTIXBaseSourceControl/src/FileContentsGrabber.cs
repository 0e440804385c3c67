using System.Collections.Generic;
using System.Text;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.SourceControl
{
	/// <summary>
	/// Concrete implementation of <see cref="ResultHandler"/> that buffers output data from the
	/// command. After the command is executed the buffered data can be returned to the caller
	/// by using GetStringData() or GetBinaryData().
	/// </summary>
	internal sealed class FileContentsGrabber : ResultHandler
	{
		/// <summary>
		/// Text and binary output are kept apart and both grow for the life of the handler, so one
		/// instance serves one command.
		/// </summary>
		private readonly StringBuilder stringData = new StringBuilder();
		private readonly List<byte> binaryData = new List<byte>();

		public FileContentsGrabber(string command, IErrorContext errorContext)
			: base(command, errorContext)
		{
		}

		public string GetStringData()
		{
			return stringData.ToString();
		}

		public byte[] GetBinaryData()
		{
			return binaryData.ToArray();
		}

		public override void OutputText(string data)
		{
			stringData.Append(data);
		}

		public override void OutputBinary(byte[] b)
		{
			// Chunks are appended in arrival order, so the result is the concatenation of every
			// binary block received.
			binaryData.AddRange(b);
		}
	}
}
