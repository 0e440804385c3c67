/*
 * Decides which conversations and folders get an entry in a folder's sound-definitions XML, and
 * writes that XML. To find a fallback, the code climbs to the nearest folder with sound
 * definitions and follows its FallbackSoundDefinitionName to another folder. There it looks for an
 * object whose name matches, trying the name with the root's folder suffix removed and also with
 * the fallback folder's suffix appended. The chain is followed further while that match should
 * itself fall back. GenerateSoundDefinitionsXml uses this lookup to leave out objects that a
 * fallback file already covers. UpdateSoundDefinitions runs a SoundDefinitionsWriter on a
 * background worker and scales its fractional progress to an integer range.
 */
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SoundDefinitions
{
    /// <summary>
    /// Builds .sdefs XML files per folder that has sound definitions, mapping conversation and
    /// folder keys to Ralbetro event resource ids and chaining to a fallback (parent) definitions
    /// file.
    /// </summary>
    public static class SoundDefinitionOperations
    {
        /// <summary>
        /// Both GenerateSoundDefinitionsFile and SoundDefinitionsWriter use this instance, so their
        /// output has the same layout: indented, with no XML declaration.
        /// </summary>
        public static XmlWriterSettings XmlWriterSettings = new XmlWriterSettings()
        {
            Indent = true,
            OmitXmlDeclaration = true
        };

        /// <summary>
        /// Yields lazily, in script.Folders order, and runs the filter again on every enumeration.
        /// </summary>
        public static IEnumerable<Folder> GetAllFoldersWithSoundDefinitions(ScriptModel script)
        {
            foreach(var folder in script.Folders)
                if(folder.HasSoundDefinitions)
                    yield return folder;
        }


        /// <summary>
        /// A conversation should fall back only when none of its dialog items is recorded in the
        /// approved language. ApproveToLanguage is used as an index into SupportedLanguages. A
        /// conversation with no dialog items returns true.
        /// </summary>
        public static bool ShouldFallback(ScriptModel script, ConversationModel conversation)
        {
            var languageIndex = script.ApproveToLanguage;
            var languageName = script.SupportedLanguages[languageIndex];
            foreach(var i in conversation.DialogItems)
            {
                if(i.IsRecorded(languageName))
                    return false;
            }
            return true;
        }


        /// <summary>
        /// True only when every conversation under the folder, at any depth, should fall back. A
        /// single recorded conversation makes it false, and a folder with no conversations returns
        /// true.
        /// </summary>
        public static bool ShouldFallback(ScriptModel script, Folder folder)
        {
            foreach(var i in script.GetChildConversationsRecursive(folder))
            {
                if(!ShouldFallback(script, i))
                    return false;
            }
            return true;
        }


        public static bool HasFallback(ScriptModel script, ConversationModel conversation)
        {
            return FindFallback(script, conversation) != null;
        }


        public static bool HasFallback(ScriptModel script, Folder folder)
        {
            return FindFallback(script, folder) != null;
        }


        public static Folder FindFallback(ScriptModel script, Folder folder)
        {
            var objectName = folder.Name;
            {
                // Without a sound-definitions root, the folder's name is searched for unchanged.
                var startFolder = FindSoundDefinitionRootFolder(script, folder);
                if(startFolder != null)
                {
                    objectName = startFolder.GetChildObjectNameWithFolderSuffixRemoved(folder.Name);
                }
            }

            return FindFallbackInternal(script, objectName, folder);
        }


        public static Folder FindSoundDefinitionRootFolder(ScriptModel script, ConversationModel startConversation)
        {
            // The search starts from the conversation's parent folder.
            return FindSoundDefinitionRootFolder(script, script.GetParentFolder(startConversation));
        }


        public static Folder FindSoundDefinitionRootFolder(ScriptModel script, Folder startFolder)
        {
            // Returns the first folder flagged HasSoundDefinitions, in the order
            // GetParentFoldersRecursive yields them, or null when there is none.
            return script.GetParentFoldersRecursive(startFolder, true).FirstOrDefault(folder => folder.HasSoundDefinitions);
        }


        public static Folder FindFallback(ScriptModel script, ConversationModel conversation)
        {
            // The chain search starts from the folder that holds the conversation, not from the
            // conversation itself.
            var thisFolder = script.GetParentFolder(conversation);
            var objectName = conversation.Name;
            {
                // Strips the suffix of the nearest sound-definition root folder, as the folder
                // overload does.
                var startFolder = FindSoundDefinitionRootFolder(script, conversation);
                if(startFolder != null)
                {
                    objectName = startFolder.GetChildObjectNameWithFolderSuffixRemoved(conversation.Name);
                }
            }

            return FindFallbackInternal(script, objectName, thisFolder);
        }


        /// <summary>
        /// Each step moves from startFolder's sound-definitions root to the folder named by its
        /// FallbackSoundDefinitionName. It returns null when there is no root or the root names no
        /// fallback.
        /// </summary>
        private static Folder FindFallbackInternal(ScriptModel script, string objectName, Folder startFolder)
        {
            var startFoundSoundDefinitionsFolder = FindSoundDefinitionRootFolder(script, startFolder);
            if(startFoundSoundDefinitionsFolder == null || startFoundSoundDefinitionsFolder.FallbackSoundDefinitionName == null)
                return null;

            var soundDefinitionsFolderName = startFoundSoundDefinitionsFolder.FallbackSoundDefinitionName;
            var soundDefinitionsFolder = script.GetFolderByName(soundDefinitionsFolderName);

            // Trying both spellings lets an object match in the fallback folder whether or not its
            // name carries that folder's suffix.
            var objectNamesToSearchFor = new[]
            {
                objectName,
                soundDefinitionsFolder.GetChildObjectNameWithFolderSuffixAppended(objectName),
            };

            var overrideParent = (ISoundDefinitionsOverrideParent)null;
            // Conversations are searched before folders, so a conversation with a matching name
            // wins over a folder of the same name.
            overrideParent = script.GetChildConversationsRecursive(soundDefinitionsFolder).FirstOrDefault(c => objectNamesToSearchFor.Contains(c.Name));
            if(overrideParent == null)
                overrideParent = script.GetChildFoldersRecursive(soundDefinitionsFolder, true).FirstOrDefault(f => objectNamesToSearchFor.Contains(f.Name));

            if(overrideParent != null)
            {
                // The match has its own recordings, so this fallback folder supplies the sound and
                // the chain stops here.
                if(!overrideParent.GetSoundDefinitionsShouldFallback(script))
                    return soundDefinitionsFolder;

                // The match would itself fall back, so the search goes on from this folder's root.
                // For example, A falls back to B, B's match is unrecorded, and B's root falls back
                // to C: the result is C, or B if C is not found.
                var recursiveFallback = FindFallbackInternal(script, objectName, soundDefinitionsFolder);
                if(recursiveFallback == null)
                    return soundDefinitionsFolder;

                return recursiveFallback;
            }

            // Nothing matched here, so the chain continues. Unlike the matched case above, this
            // can end in null.
            return FindFallbackInternal(script, objectName, soundDefinitionsFolder);
        }



        public static void GenerateSoundDefinitionsFile(ScriptModel script, Folder startFolder)
        {
            var filePath = MakeSoundDefinitionsFilePath(script, startFolder.Name);
            // The file is checked out through FileManager before XmlWriter.Create overwrites it.
            // Unlike SoundDefinitionsWriter, this method rewrites the file without comparing its
            // contents.
            FileManager.CheckoutFile(filePath);
            var xmlWriter = XmlWriter.Create(filePath, XmlWriterSettings);
            GenerateSoundDefinitionsXml(script, startFolder, xmlWriter);
            xmlWriter.Close();
        }


        /// <summary>
        /// Writes one root element holding a fixed MasterName, a ParentID, and an Entries list.
        /// Candidate entries are gathered first and written in a second pass.
        /// </summary>
        public static void GenerateSoundDefinitionsXml(ScriptModel script, Folder startFolder, XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("root");

            //  m_sMasterName
            xmlWriter.WriteElementString("MasterName", "ActorSoundDef");

            //  m_ParentID
            xmlWriter.WriteStartElement("ParentID");
            {
                var fallbackSoundDefinitionsFile = startFolder.FallbackSoundDefinitionName;
                if(fallbackSoundDefinitionsFile == null)
                {
                    // With no fallback, ParentID is written as an empty element with a null="true"
                    // attribute instead of a resource id.
                    xmlWriter.WriteAttributeString("null", "true");
                }
                else
                {
                    // The id comes from the same path scheme the writer uses, so it points at the
                    // fallback folder's own .sdefs file.
                    var resourceId = MakeSoundDefinitionsResourceId(script, fallbackSoundDefinitionsFile);
                    xmlWriter.WriteString(resourceId.ToString());
                }
            }
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Entries");

            var eventsToWrite = new List<Tuple<string, string, Folder>>();

            // A conversation that needs a play event is kept unless a fallback file exists and the
            // conversation itself should fall back. In that case the fallback file supplies its
            // entry.
            foreach(var i in script.GetChildConversationsRecursive(startFolder))
            {
                if(i.RalbetroPlayEvent.ShouldExist)
                {
                    // skip if there is an sd file to fallback on (us)
                    if(FindFallback(script, i) != null)
                    {
                        // unless fall back is set to NO
                        if(i.GetSoundDefinitionsShouldFallback(script))
                        {
                            continue;
                        }
                    }

                    var event_name = RalbetroOperations.MakeEventName(i);
                    var name = i.Name;
                    var folder = script.GetParentFolder(i);
                    eventsToWrite.Add(new Tuple<string, string, Folder>(event_name, name, folder));
                }
            }

            // The same rule applies to child folders. They are collected after all conversations,
            // so conversation entries come first in Entries.
            foreach(var i in script.GetChildFoldersRecursive(startFolder, false))
            {
                if(i.RalbetroPlayEvent.ShouldExist)
                {
                    // skip if there is an sd file to fallback on (us)
                    if(FindFallback(script, i) != null)
                    {
                        // unless fall back is set to NO
                        if(i.GetSoundDefinitionsShouldFallback(script))
                        {
                            continue;
                        }
                    }

                    var event_name = RalbetroOperations.MakeEventName(i);
                    var name = i.Name;
                    var folder = script.GetParentFolder(i);
                    eventsToWrite.Add(new Tuple<string, string, Folder>(event_name, name, folder));
                }
            }

            foreach(var i in eventsToWrite)
            {
                var event_name = i.Item1;
                var name = i.Item2;
                var folder = i.Item3;

                //  g2sPath doesn't contain language folder, need to remove folder name as when the engine has to group sound definitions the prefixes are different
                var key = name.Replace("_" + startFolder.Name, string.Empty);
                // The example: with startFolder "EN", the name "Hello_EN" gives the key "Hello".
                // Replace removes every occurrence of "_EN", not only a trailing one.
                xmlWriter.WriteStartElement("i");
                xmlWriter.WriteElementString("Key", key);


                xmlWriter.WriteStartElement("RalbetroBankID");
                xmlWriter.WriteStartElement("m_uri");
                xmlWriter.WriteAttributeString("type", "ZString");
                // The resource id uses the object's own parent folder, not startFolder, so a
                // nested object resolves under the folder that holds it.
                var eventResourceId = RalbetroOperations.MakeEventResourceId(script, folder, event_name);
                xmlWriter.WriteValue(eventResourceId.ToString());
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }


        public static string MakeSoundDefinitionsFilePath(ScriptModel script, string folderName)
        {
            // For a folder named "EN" this gives ProjectPath.Path/SoundDefinitionsPath/EN.sdefs.
            // Path.Combine drops the earlier parts if SoundDefinitionsPath is rooted.
            return System.IO.Path.Combine(ProjectPath.Path, script.SoundDefinitionsPath, folderName + ".sdefs");
        }


        public static ResourceID MakeSoundDefinitionsResourceId(ScriptModel script, string folderName)
        {
            return Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(MakeSoundDefinitionsFilePath(script, folderName));
        }


        public static void UpdateSoundDefinitions(ScriptModel script)
        {
            // The marshaller reports a fraction from 0 to 1, which is multiplied by this value for
            // ReportProgress; 0.25 becomes 2500. The same value is passed as the progress bar
            // maximum.
            var progressScale = 10000;
            MainForm.mainForm.RunAsyncWithProgress(delegate(object sender, DoWorkEventArgs args)
            {
                var bw = sender as BackgroundWorker;

                var progress = new ProgressMarshaller();
                progress.ProgressChanged += delegate(object o, ProgressMarshaller.ProgressChangedEventArgs eventArgs)
                {
                    bw.ReportProgress((int)(eventArgs.Progress * progressScale));
                };

                var writer = new SoundDefinitionsWriter(script);
                // PrepareProgress must run before Write so the writer has a valid progress item
                // index.
                writer.PrepareProgress(progress);
                writer.Write(progress);
            }, ProgressBarStyle.Continuous, "Writing .sdefs...", progressScale, false, "Stop", null, null);
        }
    }
}
