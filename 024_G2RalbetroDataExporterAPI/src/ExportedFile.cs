/*
 * Describes one output file produced for a root object. It carries the object, its folder inside
 * the export, extra per-type data, a change status and dependency sets. It also computes the
 * file's path under the project's output folder. Equality and hashing follow the root object
 * alone, so two instances for the same object act as the same key in a dictionary or set.
 */
using System;
using System.Collections.Generic;
using System.IO;

using RENNOTIX.Tools.G2Utility;

namespace G2RalbetroDataExporterAPI
{
    public class ExportedFile
    {
        /// <summary>
        /// The values are distinct bits, so statuses can be combined. All sets the low eight bits
        /// and therefore matches every defined status in a mask test.
        /// </summary>
        [FlagsAttribute]
        public enum Status
        {
            Unchanged = 1,
            Modified = 2,
            New = 4,
            All = 255
        }

        public override bool Equals(object obj)
        {
            ExportedFile other = obj as ExportedFile;
            if (other == null)
            {
                return false;
            }

            return rootObject == other.rootObject;
        }

        public override int GetHashCode()
        {
            if (rootObject == null)
            {
                return 0;
            }

            return rootObject.GetHashCode();
        }

        /// <summary>
        /// Conversion objects go into the first segment of the work unit's physical subpath; for
        /// example, "Cat/Sub" gives OutputPath/Cat/Name.ralbetroconversion. Every other type goes
        /// under the work unit's export directory followed by virtualSubpath. Both separators are
        /// checked because the subpath may have been built with Path.Combine.
        /// </summary>
        public string GetOutputPath(RalbetroProject project)
        {
            string outPath = null;
            bool isConversionObj = (rootObject.type == "conversion");
            if (isConversionObj)
            {
                string platformDir = (rootObject.workUnit != null) ? rootObject.workUnit.PhysicalSubpath : string.Empty;
                for (int i = 0; i < platformDir.Length; ++i)
                {
                    if (platformDir[i] == Path.DirectorySeparatorChar || platformDir[i] == Path.AltDirectorySeparatorChar)
                    {
                        platformDir = platformDir.Substring(0, i);
                        break;
                    }
                }
                outPath = Path.Combine(project.OutputPath, platformDir, this.FileName);
            }
            else
            {
                string wuSubdir = (rootObject.workUnit != null) ? rootObject.workUnit.RelativeExportDirectory : string.Empty;
                outPath = Path.Combine(project.OutputPath, wuSubdir, this.virtualSubpath, this.FileName);
            }
            return outPath;
        }

        private string FileName
        {
            get
            {
                // For name "Hit" and type "event" this yields "Hit.ralbetroevent".
                return rootObject.name + ".ralbetro" + rootObject.type;
            }
        }

        public RalbetroObject rootObject;
        public string customData;
        public string virtualSubpath;
        public ExportedFile.Status status = ExportedFile.Status.New;
        public MD5 accumulatedHash;

        public Dictionary<Guid, RalbetroObject> allRalbetroDependencies;
        public List<WavFileRef> allWavDependencies;
    }
}
