/*
 * Regenerates every .sdefs file but writes to disk only when the content changed. Each folder's
 * XML is built in memory and its MD5 is compared with the existing file's. The file is checked out
 * and overwritten only when the hashes differ or the file or its directory is missing.
 * PrepareProgress registers one progress item of weight 1.0, and Write then reports the fraction
 * of folders done.
 */
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Threading.Tasks;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SoundDefinitions
{
    public class SoundDefinitionsWriter
    {
        private readonly ScriptModel script;
        /// <summary>
        /// Stays -1 until PrepareProgress runs.
        /// </summary>
        private int progressIndex = -1;
        public SoundDefinitionsWriter(ScriptModel script)
        {
            this.script = script;
        }


        public void PrepareProgress(ProgressMarshaller progress)
        {
            progressIndex = progress.AddItem(1.0f);
        }


        public void Write(ProgressMarshaller progress = null)
        {
            var foldersWithSoundDefinitions = new List<Folder>();

            foreach(var i in script.Folders)
            {
                if(!i.HasSoundDefinitions)
                    continue;

                foldersWithSoundDefinitions.Add(i);
            }

            var c = 0;
            foreach(var folder in foldersWithSoundDefinitions)
            {
                var filePath = SoundDefinitionOperations.MakeSoundDefinitionsFilePath(script, folder.Name);
                var writeTheFile = false;

                var xmlOutput = new MemoryStream();
                var xmlWriter = XmlWriter.Create(xmlOutput, SoundDefinitionOperations.XmlWriterSettings);
                SoundDefinitionOperations.GenerateSoundDefinitionsXml(script, folder, xmlWriter);

                // Flushing is required: without it, buffered XML would be missing from the stream
                // when it is hashed and written.
                xmlWriter.Flush();
                // The stream is rewound so the hash reads the whole buffer. WriteTo later copies
                // the entire buffer regardless of position.
                xmlOutput.Seek(0, SeekOrigin.Begin);

                var md5Task = MD5.FromStreamAsync(xmlOutput);

                try
                {
                    using(var localFile = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var md5FileTask = MD5.FromStreamAsync(localFile);
                        // Both hashes must finish before the comparison.
                        Task.WaitAll(md5FileTask, md5Task);

                        if(md5FileTask.Result != md5Task.Result)
                        {
                            writeTheFile = true;
                        }
                    }
                }
                catch(FileNotFoundException)
                {
                    // A missing file, or a missing directory below, means the file has to be
                    // created.
                    writeTheFile = true;
                }
                catch(DirectoryNotFoundException)
                {
                    writeTheFile = true;
                }

                if(writeTheFile)
                {
                    if(!Directory.Exists(Path.GetDirectoryName(filePath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    }

                    FileManager.CheckoutFile(filePath);

                    using(var localFile = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        xmlOutput.WriteTo(localFile);
                    }
                }

                ++c;
                if(progress != null)
                {
                    // With 3 folders, the reported values are 0.333, 0.667 and 1.0.
                    progress.UpdateProgress(progressIndex, (float)c/foldersWithSoundDefinitions.Count);
                }
            }
        }
    }
}
