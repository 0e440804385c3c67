using System;

namespace CreateSushiBuild
{
    /// <summary>
    /// Pairs a source pattern with its destination in the build; this class only stores them and
    /// does not read either.
    /// </summary>
    class FileMapping
    {
        private readonly string srcPattern;
        private readonly string destFileOrFolder;

        public FileMapping(string srcPattern, String destFileOrFolder)
        {
            this.srcPattern = srcPattern;
            this.destFileOrFolder = destFileOrFolder;
        }

        public override string ToString()
        {
            // Single quotes make empty or space-padded values visible in log output.
            return String.Format("'{0}' -> '{1}'", srcPattern, destFileOrFolder);
        }

        public string SrcPattern
        {
            get { return srcPattern; }
        }

        public string DestFileOrFolder
        {
            get { return destFileOrFolder; }
        }
    }
}
