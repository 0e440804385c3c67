using RENNOTIX.Tools.Base;
namespace RENNOTIX.Tools.G2Utility
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Runtime.InteropServices;	
	using System.Diagnostics;
	using System.Threading;
	using System.Security.AccessControl;
	using System.Security.Principal;
    using System.Linq;   
    using RENNOTIX.Tools.Trace;
 
    public static class FileUtil
	{
		private const int MaxRetryCount = 3;

		public static bool IsContentsEqual(string path1, string path2)
		{        
			// Only IOException is turned into "not equal"; a missing directory, denied access or
			// null path still throws to the caller.
			try
			{
				var bytes1 = File.ReadAllBytes(path1);
				var bytes2 = File.ReadAllBytes(path2);
				
				if (bytes1.Length != bytes2.Length)
				{
					return false;
				}

				// Lengths are equal here, so indexing bytes2 by the position in bytes1 never goes
				// out of range; one differing byte makes the sequence non-empty.
				return bytes1.Where((value, index) => value != bytes2[index]).IsEmpty();
			}
			catch (IOException)
			{
				return false;
			}
		}

		public static string GetTempFileName()
		{
			return GetTempFileName(Path.GetTempPath());
		}

		/// <summary>
		/// A new temp file path with the given extension (without the dot).
		/// </summary>
		public static string GetTempFileNameWithExtension(string extension)
		{
			return Path.ChangeExtension(GetTempFileName(), extension);
		}

		public static string GetTempFileName(string folder)
		{						
			// A GUID name makes a clash with an existing file practically impossible; nothing is
			// created on disk, only the path is returned.
			return Path.Combine(folder, Guid.NewGuid().ToString());
		}

		/// <summary>
		/// The Try methods below do a file operation and report an IO or access failure to the
		/// context instead of throwing; they return whether it worked.
		/// </summary>
		public static bool TryCopy(string sourcePath, string destPath, bool overwrite, IErrorContext context)
		{
			return Try(() => File.Copy(sourcePath, destPath, overwrite), context, "Unable to copy {0} to {1}", sourcePath, destPath);
		}

		public static bool TryDeleteFile(string path, IErrorContext context)
		{
			return Try(() => File.Delete(path), context, "Unable to delete {0}", path);
		}

		/// <summary>
		/// A folder that does not exist counts as deleted.
		/// </summary>
		public static bool TryDeleteDirectoryRecursive(string path, IErrorContext context)
		{
			return !Directory.Exists(path) || Try(() => Directory.Delete(path, true), context, "Unable to delete {0}", path);
		}

		public static bool TryCreateDirectory(string path, IErrorContext context)
		{
			return Try(() => Directory.CreateDirectory(path), context, "Unable to create {0}", path);
		}

		public static bool TryGetDirectoryFiles(string path, string searchPattern, SearchOption searchOption, out string[] files, IErrorContext context)
		{
			string[] found = null;
			bool result = Try(() => found = Directory.GetFiles(path, searchPattern, searchOption), context, "Unable to list {0} in {1}", searchPattern, path);
			files = found;
			return result;
		}

		private static bool Try(Action action, IErrorContext context, string format, params object[] args)
		{
			try
			{
				action();
				return true;
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				context.ReportError("{0}: {1}", string.Format(format, args), e.Message);
				return false;
			}
		}

		public static void CopyDirectory(string sourceDirectory, string targetDirectory, IErrorContext context)
		{
			DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
			DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

			CopyDirectoryInternal(diSource, diTarget, context);
		}

		private static void CopyDirectoryInternal(DirectoryInfo source, DirectoryInfo target, IErrorContext context)
		{
			// Create does nothing if the directory already exists, so copying into an existing
			// tree merges into it and overwrites same-named files.
			target.Create();

			// Copy each file into the new directory.
			foreach (FileInfo fi in source.GetFiles())
			{
				ErrorContextUtil.ReportMessage(context, "Copying {0}\\{1}", target.FullName, fi.Name);
				fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
			}

			// Copy each subdirectory using recursion.
			foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
			{
				DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
				CopyDirectoryInternal(diSourceSubDir, nextTargetSubDir, context);
			}
		}
		public static void ConvertDirectoryNamesToLowerCase(DirectoryInfo dir, IErrorContext context)
		{
            // The listing is taken before any rename, and the recursion uses the same
            // DirectoryInfo, whose path MoveTo has updated to the new name.
            foreach (var subdir in dir.GetDirectories())
			{
				// Rename to lowercase name
				string name = subdir.Name.ToLowerInvariant();
				if (name != subdir.Name)
				{
					context.ReportMessage("Lower casing dir: " + subdir.FullName);
					// Renaming straight to a name that differs only by case fails on a
					// case-insensitive file system, so the folder takes a temporary name first.
					subdir.MoveTo(dir.FullName + "/" + name + "_tempXYZ");
					subdir.MoveTo(dir.FullName + "/" + name);
				}

				// Iterate subdirs of the subdir
				ConvertDirectoryNamesToLowerCase(subdir, context);
			}
		}

        
        /// <summary>
        /// Recursively deletes the contents of a directory.
		/// Works around Windows file system being slow about file deletion.
        /// </summary>
        /// <param name="path">Full path to directory to delete.</param>
        public static void DeleteDirectoryRecursive(string path)
        {
            DeleteDirectoryRecursive(new DirectoryInfo(path));
        }
       

	    public static void RemoveReadOnlyFlag(string file)
	    {
	        var fi = new FileInfo(file);
            // Only the read-only bit is cleared; every other attribute is kept.
            fi.Attributes = fi.Attributes & ~FileAttributes.ReadOnly;
	    }

        public static void DeleteFile(string file)
        {
            // File.Delete refuses read-only files, so the flag is cleared first; a missing file
            // makes the attribute change throw before the delete.
            RemoveReadOnlyFlag(file);            
            File.Delete(file);
        }

		public static void CopyAndRemoveReadOnlyFlag(string sourcePath, string destPath)
		{
			File.Copy(sourcePath, destPath, true);
			// The copy keeps the source's attributes, so a read-only source would give a read-only
			// copy.
			RemoveReadOnlyFlag(destPath);
		}

        /// <summary>
        /// Recursively deletes the contents of a directory.
        /// Works around Windows file system being slow about file deletion.
        /// </summary>
        /// <param name="di"></param>
        private static void DeleteDirectoryRecursive(DirectoryInfo di)
        {
            try
            {
                foreach (FileInfo fi in di.GetFiles())
                {
                    fi.Attributes = fi.Attributes & ~FileAttributes.ReadOnly;
                    fi.Delete();
                }
                foreach (DirectoryInfo diSub in di.GetDirectories())
                {
                    DeleteDirectoryRecursive(diSub);
                }
            }
            catch (DirectoryNotFoundException)
            {
              // The GetFiles and GetDirectories calls above can sometimes throw this exception due to a delay in processing the recursive deletes in lower directories; it is safely ignored.
            }
			
            // A read-only directory cannot be deleted, so its flag is cleared as well before the
            // recursive delete.
            di.Attributes = di.Attributes & ~FileAttributes.ReadOnly;
            // Files and subfolders were already removed one by one; the recursive delete catches
            // anything left over.
            di.Delete(true);
            Thread.Sleep(5);    // Works around Windows's slow file deletion
        }

		public static IEnumerable<string> GetFilenamesInPath(string strRootFolder, string strFilter, bool bRecursive, bool bFullPath)
		{
			var di = new DirectoryInfo(strRootFolder);

			// Subfolder files come before this folder's own files, depth first.
			if (bRecursive)
			{
			    // subfolders
			    foreach (var subFolder in di.GetDirectories())
			    {
			        foreach (var filename in GetFilenamesInPath(subFolder.FullName, strFilter, bRecursive, bFullPath))
			        {
			            yield return filename;
			        }
			    }
			}

		    // this folder
		    var fis = strFilter == null ? di.GetFiles() : di.GetFiles(strFilter);
            foreach (FileInfo fi in fis)
                if (bFullPath)
                    yield return fi.FullName;
                else
                    yield return fi.Name;
		}

        public static IEnumerable<string> GetFilesParallel(string path, string[] searchPatterns, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            // The results of the patterns come in no fixed order, and a file matching two patterns
            // is returned twice.
            return searchPatterns.AsParallel().SelectMany(searchPattern => Directory.EnumerateFiles(path, searchPattern, searchOption));
        }

        
		
		/// <summary>
		/// Removes Read-Only Flags and replaces target file with the
		/// source file through an Rename operation.
		/// </summary>
		public static void ReplaceFile(string source, string target)
		{
			bool error = true;
			var retryCount = 0;
			var fiSource = new FileInfo(source);					
			var fiTarget = new FileInfo(target);
			string backup = null;

            try
            {
                // The target is moved aside first because MoveTo fails when the destination exists.
                if (fiTarget.Exists)
                {
                    fiTarget.IsReadOnly = false;
                    var backupPath = GetTempFileName(fiTarget.DirectoryName);
                    fiTarget.MoveTo(backupPath);
                    backup = backupPath;
                }
            }
            catch (IOException e)
            {
                TraceSink.TraceInfo("FileUtil", "Fail to delete: {0}\n{1}", target, e);
                // If the target cannot be moved aside, the method returns at once without moving the
                // source.
                return;
            }      
            
		    var ioException = string.Empty;
            // At most three tries, 200 ms apart, so a short lock from another process can clear.
            while (error && retryCount < MaxRetryCount)
            {                
                try
                {
                    fiSource.MoveTo(target);
                    error = false;
                }                
                catch (IOException e)
                {
                    ioException = e.ToString();
                    ++retryCount;
                    Thread.Sleep(200);
                }
            }

		    // The count only reaches the maximum when every try failed; then the last exception is
		    // logged and nothing is thrown.
		    if (retryCount == MaxRetryCount)
		    {
                TraceSink.TraceInfo("FileUtil", "Fail to Replace: {0}\n{1}", source, ioException);                
                if (backup != null)
                    File.Move(backup, target);
		    }
		    else if (backup != null)
		    {
		        File.Delete(backup);
		    }
		}

        /// <summary>
        /// 파일을 폴더 안에 선택한채로 연다
        /// </summary>
        /// <param name="path">path == null or path is not file => no-op</param>
        public static void OpenInExplorer(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return;

            // 파일 경로에 공백이 있을 경우에는 쌍따옴표로 감싸야 하기 때문에
            var target = string.Format("\"{0}\"", path.Replace("/", "\\"));

            // The /root option opens the file as the root of the explorer window.
            var arguments = "/root," + target;
            Process.Start("explorer.exe", arguments);
        }

        public static void ShowInExplorer(string path)
        {
            if (string.IsNullOrEmpty(path) || (!File.Exists(path) && !Directory.Exists(path)))
                return;

            // 파일 경로에 공백이 있을 경우에는 쌍따옴표로 감싸야 하기 때문에
            var target = string.Format("\"{0}\"", path.Replace("/", "\\"));
            // A path with an extension is treated as a file and selected in its folder; any other
            // path is opened as a folder.
            var arguments = Path.HasExtension(path) ? ("/select," + target) : target;
            Process.Start("explorer.exe", arguments);
        }

        public static void ShowInExplorer(ResourceID resourceID)
        {
            G2Debug.Assert(resourceID != null, "G2Debug.Assert(resourceID != null);");

            if (!resourceID.IsValid)
                return;

            string path = ResourceLocator.ConvertResourceIDToFilePath(resourceID);
            
            ShowInExplorer(path);
            
        }

        public static void Open(string path)
        {
            G2Debug.Assert(path != null, "G2Debug.Assert(path != null);");

            if (string.IsNullOrEmpty(path) || (!File.Exists(path) && !Directory.Exists(path)))
                return;

            // With no program named, the shell opens the path with its associated program.
            Process.Start(string.Format("\"{0}\"", path));
        }
	}
}
