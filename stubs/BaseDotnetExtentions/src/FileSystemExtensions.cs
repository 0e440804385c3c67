// Stands in for the file and folder helpers of the BaseDotnetExtentions library (not served).
using System.IO;

namespace Eidos.BaseDotnetExtentions
{
    public static class FileSystemExtensions
    {
        /// <summary>
        /// Deletes the file if it is there, read-only or not.
        /// </summary>
        public static void ForceDelete(this FileInfo file)
        {
            file.Refresh();
            if (file.Exists)
            {
                file.IsReadOnly = false;
                file.Delete();
            }
            file.Refresh();
        }

        /// <summary>
        /// Reads the whole file while another process may still be writing it.
        /// </summary>
        public static string ReadAllText(this FileInfo file)
        {
            using (var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public static string NameWithoutExtention(this FileInfo file)
        {
            return Path.GetFileNameWithoutExtension(file.Name);
        }

        public static void EnsureExists(this DirectoryInfo dir)
        {
            dir.Refresh();
            if (!dir.Exists)
            {
                dir.Create();
                dir.Refresh();
            }
        }

        /// <summary>
        /// Copies the folder's files and sub-folders into the target folder, overwriting.
        /// </summary>
        public static void CopyTo(this DirectoryInfo source, DirectoryInfo target)
        {
            target.EnsureExists();
            foreach (var file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(target.FullName, file.Name), true);
            }
            foreach (var dir in source.GetDirectories())
            {
                dir.CopyTo(new DirectoryInfo(Path.Combine(target.FullName, dir.Name)));
            }
        }
    }
}
