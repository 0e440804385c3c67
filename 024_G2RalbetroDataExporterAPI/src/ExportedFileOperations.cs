using System.Collections.Generic;
using System.IO;

using RENNOTIX.Tools.G2Utility;

namespace G2RalbetroDataExporterAPI
{
    class ExportedFileOperations
    {
        private RalbetroProject ralbetroProject;

        public string VersionString
        {
            get { return "G2WWEX4"; }
        }

        public ExportedFileOperations(RalbetroProject project)
        {
            ralbetroProject = project;
        }

        /// <summary>
        /// Must run before UpdateStatus, because CheckExportedFileStatus compares against
        /// accumulatedHash computed here.
        /// </summary>
        public void GatherDependencies()
        {
            foreach(var kvp in ralbetroProject.ExportedFiles)
            {
                var exportedFile = kvp.Value;
                GatherExportedFileDependencies(exportedFile);
            }
        }

        /// <summary>
        /// Classifies files on disk first; any ExportedFile still New afterwards had no existing
        /// file with the right header, Guid and path, so it must be created.
        /// </summary>
        public void UpdateStatus(out List<string> filesToCreate, out List<string> filesToModify, out List<string> filesToDelete, out List<string> unchangedFiles)
        {
            filesToCreate = new List<string>();
            filesToModify = new List<string>();
            filesToDelete = new List<string>();
            unchangedFiles = new List<string>();

            // enumerate all existing exported data files (e.g.: physically files that are in the exported data folder).
            var paths = Directory.Exists(ralbetroProject.OutputPath) ? Directory.EnumerateFiles(ralbetroProject.OutputPath, "*.*", SearchOption.AllDirectories) : new string[0];
            foreach (var path in paths)
            {
                CheckExportedFileStatus(path, filesToModify, filesToDelete, unchangedFiles);
            }

            // enumerate all exported data files that we obtained from our analysis. Thos which weren't matched with existing exported files 
            //must be new.
            foreach (var kvp in ralbetroProject.ExportedFiles)
            {
                var exportedFile = kvp.Value;
                if (exportedFile.status == ExportedFile.Status.New) //not yet matched with existing exported file
                {
                    var outputPath = exportedFile.GetOutputPath(ralbetroProject);
                    filesToCreate.Add(outputPath);
                }
            }
        }

        /// <summary>
        /// Returns how many files were written; Unchanged files are skipped, so UpdateStatus must
        /// have run first or everything still New is written.
        /// </summary>
        public int WriteFiles()
        {
            //only write new or modified files
            int count = 0;
            foreach (var kvp in ralbetroProject.ExportedFiles)
            {
                var exportedFile = kvp.Value;
                if (exportedFile.status == ExportedFile.Status.New || exportedFile.status == ExportedFile.Status.Modified)
                {
                    WriteExportedFile(exportedFile);
                    count++;
                }
            }
            return count;
        }

        private void GatherExportedFileDependencies(ExportedFile exportedFile)
        {
            // gets all the "leaf" (non dependent) dependencies hashes.
            // not that this can only be done when all hashes are already produced (of everything that is possibly imported.)
            // therefore to call this function, all hashes for all project files must be available.
            
            // gather the dependencies of this exported file.
            List<MD5> ralbetroDependenciesHashes;
            GatherExportedFileDependencies(exportedFile, out ralbetroDependenciesHashes);
            
            //combine all those IDs into one reproducible MD5 hash for this exportable file.
            ralbetroDependenciesHashes.Sort((a, b) => string.CompareOrdinal(a.CompactStringRepresentation(), b.CompactStringRepresentation()));

            using (MemoryStream memoryStream = new MemoryStream())
            {
                foreach (var hash in ralbetroDependenciesHashes)
                {
                    var buffer = hash.Bytes;
                    memoryStream.Write(buffer, 0, buffer.Length);
                }
                // Rewind so the MD5 is computed over everything written, not from the end of the
                // stream.
                memoryStream.Seek(0, SeekOrigin.Begin);
                // With no dependencies the hash is taken over an empty stream.
                exportedFile.accumulatedHash = new MD5(memoryStream); //therefore we can know if anything changed in this exported file.
            }
        }

        private void CheckExportedFileStatus(string path, List<string> filesToModify, List<string> filesToDelete, List<string> unchangedFiles)
        {
            //verify which existing physical files will be kept untouched, modified or deleted.
            try
            {
                using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // The header is the version tag in ASCII, one byte per character; a file whose
                    // first bytes differ is deleted here directly instead of being listed in
                    // filesToDelete.
                    var strBuffer = new byte[VersionString.Length];
                    fileStream.Read(strBuffer, 0, strBuffer.Length);
                    var str = new string(System.Text.Encoding.ASCII.GetChars(strBuffer));
                    if (str != VersionString)
                    {
                        // The stream must be closed before deleting, and attributes reset so a
                        // read-only file can still be deleted.
                        fileStream.Close();
                        File.SetAttributes(path, FileAttributes.Normal);
                        File.Delete(path);
                        return;
                    }

                    // File layout after the tag: 16-byte root object Guid, 16-byte dependencies
                    // hash, then a uint custom data length and its bytes, as written by
                    // WriteExportedFile.
                    var buffer = new byte[16];
                    fileStream.Read(buffer, 0, buffer.Length);
                    var id = new System.Guid(buffer);

                    var exportedFile = ralbetroProject.TryGetExportedFile(id);
                    if (exportedFile == null) //no Ralbetro object matching: old file, delete it.
                    {
                        filesToDelete.Add(path);
                        return;
                    }
                    

                    // Both sides go through FixPath so that paths differing only in form compare
                    // equal.
                    var currentExportedFilePath = RalbetroProject.FixPath(path);
                    var idealPath = RalbetroProject.FixPath(exportedFile.GetOutputPath(ralbetroProject));
                    if (currentExportedFilePath != idealPath) //exported file name changed (e.g.: Ralbetro object renamed): old file, delete it.
                    {
                        filesToDelete.Add(path);
                        return;
                    }

                    //next compare the dependencies hashes (indicate if anything that could have affected the exported data has changed)
                    var md5buffer = new byte[16];
                    fileStream.Read(md5buffer, 0, md5buffer.Length);
                    MD5 fileDependenciesHash = MD5.FromByteArray(md5buffer);
                    // A match only means every gathered dependency hash is the same as when the
                    // file was written, so it can be left on disk.
                    if (fileDependenciesHash == exportedFile.accumulatedHash)
                    {
                        //unchanged
                        exportedFile.status = ExportedFile.Status.Unchanged;
                        unchangedFiles.Add(path);
                    }
                    else
                    {
                        //modified
                        exportedFile.status = ExportedFile.Status.Modified;
                        filesToModify.Add(path);
                    }
                }
            }
            catch (System.Exception)
            {

            }
            
        }

        void WriteExportedFile(ExportedFile exportedFile)
        {
            var path = exportedFile.GetOutputPath(ralbetroProject);
            var dir = System.IO.Path.GetDirectoryName(path);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // FileMode.Create truncates an existing file so no stale bytes remain after a shorter
            // rewrite.
            using (var fileStream = new FileStream(path, FileMode.Create))
            {
                var versionStringBytes = System.Text.Encoding.ASCII.GetBytes(VersionString);
                fileStream.Write(versionStringBytes, 0, versionStringBytes.Length);
                var rootObjectGuidBytes = exportedFile.rootObject.guid.ToByteArray();
                fileStream.Write(rootObjectGuidBytes, 0, rootObjectGuidBytes.Length);
                var allRalbetroDependenciesHashBytes = exportedFile.accumulatedHash.Bytes;
                fileStream.Write(allRalbetroDependenciesHashBytes, 0, allRalbetroDependenciesHashBytes.Length);
                // Length is the character count, which equals the byte count only because the text
                // is encoded as ASCII, one byte per character.
                var customDataLengthBytes = System.BitConverter.GetBytes((uint)exportedFile.customData.Length);
                fileStream.Write(customDataLengthBytes, 0, customDataLengthBytes.Length);
                if (exportedFile.customData.Length > 0)
                {
                    var customDataBytes = System.Text.Encoding.ASCII.GetBytes(exportedFile.customData);
                    fileStream.Write(customDataBytes, 0, customDataBytes.Length);
                }

                // Objects that cannot have wav dependencies get no wav section at all, not even a
                // zero count.
                if (exportedFile.rootObject.CanHaveWavDependencies)
                {
                    using (var streamBuffer = new MemoryStream())
                    {
                        //write the wav files to buffer
                        var countBytes = System.BitConverter.GetBytes((uint) exportedFile.allWavDependencies.Count);
                        streamBuffer.Write(countBytes, 0, countBytes.Length);
                        foreach (var wavDependency in exportedFile.allWavDependencies)
                        {
                            WriteWaveFileDependency(streamBuffer, wavDependency);
                        }

                        //copy the buffer to the filestream with the size of the buffer too
                        var bufferSizeBytes = System.BitConverter.GetBytes((uint) streamBuffer.Length);
                        fileStream.Write(bufferSizeBytes, 0, bufferSizeBytes.Length);

                        streamBuffer.WriteTo(fileStream);
                    }
                }
            }
        }

        void WriteWaveFileDependency(Stream stream, WavFileRef wavDependency)
        {
            var fixedPath = RalbetroProject.FixPath(wavDependency.path);
            var pathByteArray = System.Text.Encoding.ASCII.GetBytes(fixedPath);

            // As with custom data, the character count is written as the byte length, which holds
            // for ASCII encoding.
            var pathByteArrayLengthBytes = System.BitConverter.GetBytes((uint)fixedPath.Length);
            stream.Write(pathByteArrayLengthBytes, 0, pathByteArrayLengthBytes.Length);
            stream.Write(pathByteArray, 0, pathByteArray.Length);
            
            // Only streamed entries carry the short ID table and conversion plugin name;
            // non-streamed entries end after this flag byte.
            stream.WriteByte(wavDependency.IsStreamed ? (byte)1 : (byte)0);
            if (wavDependency.IsStreamed)
            {
                var countBytes = System.BitConverter.GetBytes((uint)wavDependency.ShortIds.Count);
                stream.Write(countBytes, 0, countBytes.Length);
                foreach (var shortId in wavDependency.ShortIds)
                {
                    // Each short ID entry is one key byte followed by a 4-byte uint value.
                    stream.WriteByte(shortId.Key);
                    var lengthBytes = System.BitConverter.GetBytes((uint)shortId.Value);
                    stream.Write(lengthBytes, 0, lengthBytes.Length);
                }
                // With no conversion reference an empty name is written, giving a zero length and
                // no name bytes.
                var conversionPluginName = wavDependency.ConversionRef != null ? wavDependency.ConversionRef.name : string.Empty;
                var conversionPluginNameByteArray = System.Text.Encoding.ASCII.GetBytes(conversionPluginName);
                var conversionPluginNameLengthBytes = System.BitConverter.GetBytes((uint)conversionPluginName.Length);
                stream.Write(conversionPluginNameLengthBytes, 0, conversionPluginNameLengthBytes.Length);
                stream.Write(conversionPluginNameByteArray, 0, conversionPluginNameByteArray.Length);
            }
        }

        void GatherExportedFileDependencies(ExportedFile exportedFile, out List<MD5> ralbetroDependenciesHashes)
        {
            // Gets all RalbetroObjects within the hierarchy of the file recursively (starting with the root object).
            // It also gathers the final hash value of each of those items, which will be hashed together with all sibling hashes in order to produce a final hash value (hash of hashes).
            // The walking must stop when encountering a dependency to another exported file (Workunit connection).
            // This sub-tree walk algorithm assumes no cyclic dependencies (this should not be possible in the Ralbetro project).
            ralbetroDependenciesHashes = new List<MD5>();
            exportedFile.allRalbetroDependencies = new Dictionary<System.Guid, RalbetroObject>();
            exportedFile.allWavDependencies = new List<WavFileRef>();
            Queue <System.Guid> guidsQueue = new Queue<System.Guid>();
            guidsQueue.Enqueue(exportedFile.rootObject.guid);

            // Only the global objects file takes in global objects; every other file skips them so
            // they belong to a single exported file.
            var isEnumerateRecursively = exportedFile != ralbetroProject.GlobalObjectsFile;

            while (guidsQueue.Count > 0)
            {
                var guid = guidsQueue.Dequeue();
                // A Guid reached through several parents is recorded and hashed once; this also
                // keeps a cycle from looping forever.
                if (exportedFile.allRalbetroDependencies.ContainsKey(guid))  //can happen to have multiple references between nodes of a tree
                    continue;
                var ralbetroObject = ralbetroProject.GetRalbetroObjectByID(guid);
                // Unknown Guids and objects that are not valid dependencies are skipped along with
                // everything reachable only through them.
                if (ralbetroObject == null || !ralbetroObject.IsValidDependency) continue;
                if (ralbetroObject.IsGlobalObject && isEnumerateRecursively) continue;
                exportedFile.allRalbetroDependencies.Add(guid, ralbetroObject);
                ralbetroDependenciesHashes.Add(ralbetroObject.xmlContentHash);
                foreach (var objRef in ralbetroObject.ralbetroDependencies) guidsQueue.Enqueue(objRef.guid);
                foreach (var wavFile in ralbetroObject.wavDependencies)
                {
                    // Wav references are deduplicated so each one is written once even if shared
                    // by several objects.
                    if(!exportedFile.allWavDependencies.Contains(wavFile))
                        exportedFile.allWavDependencies.Add(wavFile);
                }
            }
        }

    }
}
