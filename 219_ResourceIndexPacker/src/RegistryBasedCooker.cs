/*
 * Builds a binary resource index from a text list of resource paths grouped under "#" folder
 * headers. The packer loads that list and can restrict folders to module names read from an ini
 * file when the target has a "gamerelease" parameter. It parses the list into folders of indices
 * registered with a shared resource header. It then serializes the index in the target platform's
 * byte order, records the sizes in that header, and writes the header followed by the data. The
 * header must be filled by parsing before serialization and writing use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace ResourceIndexPacker
{
    /// <summary>
    /// One folder of the index, holding one slot per kept entry line: the index returned by the
    /// header, or -1 for a rejected entry.
    /// </summary>
    [Serializable]
    [G2Type("SResourceIndexFolder")]
    public sealed class ResourceIndexFolder
    {
        public string Name { get; set; }
        public List<int> Resources { get; set; }

        public ResourceIndexFolder(string name)
        {
            Name = name;
            Resources = new List<int>();
        }
    }

    [Serializable]
    [G2Type("SResourceIndex")]
    public sealed class ResourceIndex
    {
        private List<ResourceIndexFolder> folders = new List<ResourceIndexFolder>();

        public ResourceIndex()
        {
        }

        /// <summary>
        /// Reads the list line by line, where a "#" line opens a folder and any other non-blank
        /// line becomes an entry of the current folder. Lines before the first header, or under a
        /// folder not in acceptedModules, are dropped because currentFolder is null. A null
        /// acceptedModules accepts every folder, and a repeated folder name produces a second,
        /// separate folder.
        /// </summary>
        public ResourceIndex(Stream stream, string platform, ResourceHeader resourceHeader, string[] acceptedModules)
        {
            var reader = new StreamReader(stream);
            string line;
            ResourceIndexFolder currentFolder = null;

            while ((line = reader.ReadLine()) != null)
            {
                if (line.StartsWith("#"))
                {
                    // start new folder
                    string folderName = line.Substring(1).Trim();

                    if (acceptedModules == null || acceptedModules.Contains(folderName))
                    {
                        currentFolder = new ResourceIndexFolder(folderName);
                        folders.Add(currentFolder);
                    }
                    else
                    {
                        // skip folder
                        currentFolder = null;
                    }
                }
                else
                {
                    // Trimming before the length check means lines of only whitespace are skipped
                    // instead of producing -1 slots.
                    line = line.Trim();
                    if (line.Length > 0 && currentFolder != null)
                    {
                        // add resource index
                        var resourceId = new ResourceID(line);
                        // An id is kept if it is valid and either no platform is given, its
                        // extension has no platform, or its platform matches. A rejected entry
                        // still takes a -1 slot, so positions inside a folder follow the listed
                        // lines. For example, with platform "pc", a valid id whose extension names
                        // another platform yields -1.
                        if (
                            resourceId.IsValid && 
                            (platform == null ||
                             resourceId.PlatformFromExtension==""
                             || resourceId.PlatformFromExtension == platform)
                            )
                        {
                            // The id is registered under the build platform via ReplacePlatform,
                            // and the returned header index is stored.
                            int resourceIndex = resourceHeader.AddReferencedResource(resourceId.ReplacePlatform(platform), unchecked((ResourceHeader.EResourceReferenceFlags)int.MinValue));
                            currentFolder.Resources.Add(resourceIndex);
                        }
                        else
                        {
                            currentFolder.Resources.Add(-1);
                        }
                    }
                }
            }
        }

        public List<ResourceIndexFolder> Folders
        {
            get
            {
                return folders;
            }
            set
            {
                folders = value;
            }
        }
    }

    public sealed class ResourceIndexPacker : IResourcePacker
    {
        private static readonly ResourceID RESOURCE_LIST_ID = new ResourceID("modules:/resources.txt");
        private static readonly ResourceID MODULE_LIST_ID = new ResourceID("modules:/moduleinfolist.ini");

        /// <summary>
        /// Returns the comma-separated "modules" value of the "game" section with ".moduleinfo"
        /// removed from each item. If the ini cannot be loaded it fails through G2Debug and returns
        /// null, which then lets every folder through. A missing key gives "", which splits into
        /// one empty name, so only a folder with an empty name passes.
        /// </summary>
        private string[] GetGameModules()
        {
            IniFile iniFile;

            using (var stream = Singleton<ResourceDatabase>.Instance.LoadResource(MODULE_LIST_ID, 100))
            {
                if (stream == null)
                {
                    G2Debug.Fail(string.Format("Unable to load {0}.", MODULE_LIST_ID));
                    return null;
                }

                iniFile = new IniFile(stream);
            }

            var modules = iniFile.GetValue("game", "modules") ?? "";
            var splitted = modules.Split(',');

            // remove .moduleinfo extension
            for (int i = 0; i < splitted.Length; i++)
            {
                splitted[i] = splitted[i].Replace(".moduleinfo", "");
            }

            return splitted;
        }

        private bool PackGlobalResourceIndex(IResourcePackerContext context, ResourceID sourceId, ResourceID targetId, Dictionary<string, string> options)
        {
            string platform;
            // Option "t" picks the platform, "pc" by default; it sets the byte order and also
            // filters entries during parsing.
            if (!options.TryGetValue("t", out platform))
            {
                platform = "pc";
            }

            bool littleEndian = Singleton<TargetPlatformFactory>.Instance[platform].LittleEndian;

            var resourceHeader = new ResourceHeader("GIDX", platform);
            string[] acceptedModules = null;

            // check if we need to filter
            if (targetId.Parameters.Contains("gamerelease"))
            {
                acceptedModules = GetGameModules();
            }

            ResourceIndex resourceIndex = null;
            // The list always comes from the fixed RESOURCE_LIST_ID.
            using (var stream = Singleton<ResourceDatabase>.Instance.LoadResource(RESOURCE_LIST_ID, 100))
            {
                if (stream == null)
                {
                    context.ReportError(string.Format("Failed to load resource '{0}'", sourceId));
                    return false;
                }

                resourceIndex = new ResourceIndex(stream, platform, resourceHeader, acceptedModules);
            }

            foreach (var folder in resourceIndex.Folders)
            {
                context.ReportMessage("Adding " + folder.Name + " (" + folder.Resources.Count + " resources)");
            }

            var serializer = BinarySerializationHelper.GetStockBinaryBulkSerializer();

            // The header passed here already holds the resources added during parsing. DataSize
            // and SystemMemoryRequirement are both taken from these bytes and must be set before
            // the header is written.
            var targetBytes = serializer.Serialize(resourceIndex, littleEndian ? Endianness.Little : Endianness.Big, resourceHeader, null);
            resourceHeader.DataSize = targetBytes.Length;
            resourceHeader.SystemMemoryRequirement = BinarySerializer.ExtractDataSectionLength(targetBytes);

            using (var targetStream = Singleton<ResourceDatabase>.Instance.CreateResource(targetId))
            {
                // The header goes first, then the serialized bytes, both in the same byte order.
                resourceHeader.WriteToStream(targetStream, littleEndian);
                targetStream.Write(targetBytes, 0, targetBytes.Length);
            }

            return true;
        }

        /// <summary>
        /// Entry point; every request builds the global index.
        /// </summary>
        public bool PackResource(IResourcePackerContext context, ResourceID sourceId, ResourceID targetId, Dictionary<string, string> options)
        {
            return PackGlobalResourceIndex(context, sourceId, targetId, options);
        }
    }
}
