/*
 * Names a file, optionally with a line number, as an error origin.
 */
using RENNOTIX.Tools.G2Utility;
using System.IO;

namespace RENNOTIX.Base.Model.Errors
{
	public class FileOrigin : IErrorMessageOrigin
	{
		private FileInfo file;
		private int? line;

		public string Name
		{
			get { return line != null ? string.Format("{0}({1})", file.FullName, line) : file.FullName; }
		}

		public FileOrigin(string path) : this(new FileInfo(path))
		{
		}

		public FileOrigin(string path, int line) : this(new FileInfo(path), line)
		{
		}

		public FileOrigin(FileInfo file)
		{
			this.file = file;
			this.line = null;
		}

		public FileOrigin(FileInfo file, int line)
		{
			this.file = file;
			this.line = line;
		}
	}
}
