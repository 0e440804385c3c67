/*
 * Writes a text manifest of a build directory tree. It has an optional id line, a column header,
 * one line per file and directory, then optional appended lines and an end marker. GenerateFile
 * opens the output and drives WalkDirectoryTree, which recurses files-first. Three regex sets,
 * matched against each relative path, decide whether an entry is skipped, left unhashed, or
 * printed with a leading slash. The constructor's type chooses the unhashed set, and
 * SetAppendLines must be called before GenerateFile for its lines to appear.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using RENNOTIX.Tools.G2Utility;

namespace CreateSushiBuild
{
    class ChecksumCreator
    {
        private string filename;

        private string buildDir;
        private string buildId;
        private string[] appendLines;
        private Regex[] blacklistRegexp;
        private Regex[] mutableRegexp;
        private Regex[] systemRegexp;

        /// <summary>
        /// With type "fast", ".*$" matches every relative path, so no file is hashed and every size
        /// and md5 column shows "-". Any other type leaves only paths ending in ".ini" unhashed.
        /// Patterns are matched against paths relative to buildDir, so "^checksum\.txt$" skips only
        /// a top-level checksum.txt, while "sub/checksum.txt" is still listed.
        /// </summary>
        public ChecksumCreator(string buildDir, string buildId, string type)
        {
            if (type == "fast")
            {
                mutableRegexp = new Regex[] { new Regex(@".*$") };
            }
            else
            {
                mutableRegexp = new Regex[] { new Regex(@"^.*\.ini$") };
            }

            blacklistRegexp = new Regex[] { new Regex(@"^checksum\.txt$") };
            systemRegexp = new Regex[] { new Regex(@"^TROPDIR$"), new Regex(@"^TROPDIR/.*$") };

            this.buildDir = buildDir;
            this.buildId = buildId;
        }

        public void SetAppendLines(string [] lines)
        {
            appendLines = lines;
        }

        /// <summary>
        /// Returns true if successful
        /// </summary>
        public bool GenerateFile(string outputFile)
        {
            bool bRetVal = true;
            filename = outputFile;

            try
            {
                using (var sw = new StreamWriter(outputFile))
                {
                    if (!EnumerableUtil.IsNullOrEmpty(buildId))
                    {
                        sw.WriteLine("i: {0}", buildId);
                    }

                    sw.WriteLine("#  Time       Size        md5sum                           Path");
                    WalkDirectoryTree(sw, new DirectoryInfo(buildDir), "");

                    if (!EnumerableUtil.IsNullOrEmpty(appendLines))
                    {
                        sw.WriteLine("# Appended lines");
                        foreach (string line in appendLines)
                        {
                            sw.WriteLine(line);
                        }
                    }

                    sw.WriteLine("# End of file");
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (IOException ioe)
            {
                Console.WriteLine("{0}: Generation of checksum file failed:\n{1}", outputFile, ioe.ToString());
                bRetVal = false;
            }

            filename = null;

            return bRetVal;
        }

        /// <summary>
        /// Returns MD5 as a string
        /// </summary>
        private static string CalculateMD5(string filename)
        {
            try
            {
                using (var fileToCheck = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    System.Security.Cryptography.MD5 md5CSP = new MD5CryptoServiceProvider();
                    byte[] hash = md5CSP.ComputeHash(fileToCheck);
                    fileToCheck.Close();

                    var result = new StringBuilder();
                    // Each of the 16 hash bytes becomes two lowercase hex digits, giving the
                    // 32-character value that fills the md5 column exactly.
                    for (uint i = 0; i < hash.Length; i++)
                    {
                        result.Append(hash[i].ToString("x2"));
                    }
                    return result.ToString();
                }
            }
            catch (IOException ioe)
            {
                Console.WriteLine("{0}: Failed to calculate MD5:\n{1}", filename, ioe.ToString());
            }
            catch (UnauthorizedAccessException uae)
            {
                Console.WriteLine("{0}: Failed to calculate MD5:\n{1}", filename, uae.ToString());
            }

            // Null makes WalkDirectoryTree write a "# Failed to hash" line and keep "-" in both
            // the size and md5 columns.
            return null;
        }

        private bool IsBlacklisted(string destFile)
        {
            var bRetVal = false;
            foreach (var re in blacklistRegexp)
            {
                if (re.IsMatch(destFile))
                {
                    Console.WriteLine(filename + ": " + destFile + " is blacklisted by '" + re.ToString() + "'");
                    bRetVal = true;
                }
            }
            return bRetVal;
        }

        private bool IsMutable(string destFile)
        {
            foreach (var re in mutableRegexp)
            {
                if (re.IsMatch(destFile))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsSystem(string destFile)
        {
            foreach (var re in systemRegexp)
            {
                if (re.IsMatch(destFile))
                {
                    return true;
                }
            }
            return false;
        }

        private void WalkDirectoryTree(StreamWriter listWriter, DirectoryInfo root, string curPath)
        {
            foreach (FileInfo fi in root.GetFiles())
            {
                string curFile = curPath + fi.Name;

                if (IsBlacklisted(curFile))
                {
                    listWriter.WriteLine("# Skipped {0}", curFile);
                    continue;
                }

                string md5 = "-";
                string size = "-";
                // The time column holds whole seconds since 1970-01-01 of the UTC last-write time,
                // truncated by the ulong cast; a file written exactly one day after that point
                // gives 86400.
                var timeSpan = fi.LastWriteTimeUtc - new DateTime(1970, 1, 1, 0, 0, 0);
                ulong fileTime = (ulong)timeSpan.TotalSeconds;

                // Size is reported only together with a successful hash. Mutable files and failed
                // hashes show "-" in both columns, while the time column is always filled.
                if (!IsMutable(curFile))
                {
                    var calcMD5 = CalculateMD5(fi.FullName);
                    if (!EnumerableUtil.IsNullOrEmpty(calcMD5))
                    {
                        md5 = calcMD5;
                        size = fi.Length.ToString();
                    }
                    else
                    {
                        listWriter.WriteLine("# Failed to hash: {0}", curFile);
                    }
                }

                if (IsSystem(curFile))
                {
                    curFile = "/" + curFile;
                }

                // Columns are left-aligned to widths 10, 11 and 32 so rows line up under the
                // header that GenerateFile writes.
                listWriter.WriteLine("f: {0,-10} {1,-11} {2,-32} {3}", fileTime, size, md5, curFile);

                // For .self files and eboot.bin, in any letter case, an "e:" line follows the
                // file's "f:" line and uses the possibly slash-prefixed name.
                if (fi.Name.EndsWith(".self", StringComparison.OrdinalIgnoreCase) ||
                    fi.Name.Equals("eboot.bin", StringComparison.OrdinalIgnoreCase))
                {
                    listWriter.WriteLine("e: {0}", curFile);
                }
            }

            foreach (DirectoryInfo Dir in root.GetDirectories())
            {
                string dirName = curPath + Dir.Name;
                if (IsSystem(dirName))
                {
                    dirName = "/" + dirName;
                }

                listWriter.WriteLine("d: {0}", dirName);
                // Recursion passes the unprefixed path, so entries under TROPDIR still match
                // "^TROPDIR/.*$" themselves and get their own leading slash, as in "/TROPDIR/x".
                WalkDirectoryTree(listWriter, Dir, curPath + Dir.Name + "/");
            }
        }
    }
}
