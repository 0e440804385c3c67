using System;
using System.Collections.Generic;
using System.IO;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Writes a group of files so that they land together: each file is written beside its target
	/// under a temporary name and moved into place when the transaction is disposed. After Cancel
	/// the temporary files are dropped and the targets stay as they were. Current is the
	/// transaction open on this thread, so code deep down can write through it.
	/// </summary>
	public sealed class FileTransaction : IDisposable
	{
		private const string TemporarySuffix = ".transaction";

		[ThreadStatic]
		private static FileTransaction current;

		private readonly string name;
		private readonly FileTransaction outer;
		private readonly List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
		private string cancelReason;
		private bool disposed;

		public FileTransaction(string name)
		{
			this.name = name;
			this.outer = current;
			current = this;
		}

		public static FileTransaction Current
		{
			get { return current; }
		}

		public string Name
		{
			get { return this.name; }
		}

		public void CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		/// <summary>
		/// Opens the temporary file that takes the place of path when the transaction ends. Modes
		/// that keep the old content start from a copy of the target.
		/// </summary>
		public FileStream CreateFileStream(string path, FileMode mode, FileAccess access)
		{
			string fullPath = Path.GetFullPath(path);
			string temporaryPath = fullPath + TemporarySuffix;
			bool keepsContent = mode == FileMode.Open || mode == FileMode.OpenOrCreate || mode == FileMode.Append;
			if (keepsContent && File.Exists(fullPath))
				File.Copy(fullPath, temporaryPath, true);
			else if (File.Exists(temporaryPath))
				File.Delete(temporaryPath);

			FileStream stream = new FileStream(temporaryPath, mode, access);
			this.files.Add(new KeyValuePair<string, string>(temporaryPath, fullPath));
			return stream;
		}

		/// <summary>
		/// Nothing written in this transaction reaches its target.
		/// </summary>
		public void Cancel(string reason)
		{
			this.cancelReason = reason ?? string.Empty;
		}

		public void Dispose()
		{
			if (this.disposed)
				return;
			this.disposed = true;
			if (current == this)
				current = this.outer;

			foreach (KeyValuePair<string, string> file in this.files)
			{
				if (!File.Exists(file.Key))
					continue;
				if (this.cancelReason != null)
				{
					File.Delete(file.Key);
					continue;
				}
				if (File.Exists(file.Value))
					File.Delete(file.Value);
				File.Move(file.Key, file.Value);
			}
		}
	}
}
