/*
 * Gathers editor settings from up to seven XML files into an ordered list of parsed documents, all
 * read once when the plug-in service is constructed. The file in the editor's folder comes first,
 * then the project's file, then the project filter, personal filter, asset whitelist, asset
 * browser and per-user asset browser files, each only if it exists. Queries run an XPath
 * expression against every document in that order and return one result per document, tagged with
 * its origin, so callers can merge results or report errors per source. Plug-in names are
 * collected this way across all sources together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Tools.Editor.Services.EditorSettingsServices
{
    [PluginService(Description = "Editor Settings Service", Version = "1.0.0.0")]
    public class EditorSettingsService : IEditorSettingsService, IPlugin
    {
        /// <summary>
        /// Pairs a parsed settings document with the origin used to attribute messages to that
        /// file.
        /// </summary>
        private class SettingsSource
        {
            private readonly XmlDocument document;
            public XmlDocument Document { get { return document; } }

            private readonly IErrorMessageOrigin origin;
            public IErrorMessageOrigin Origin { get { return origin; } }

            public SettingsSource(IErrorMessageOrigin origin, XmlDocument document)
            {
                this.origin = origin;
                this.document = document;
            }
        }

        /// <summary>
        /// Holds one source's XPath matches with that source's origin; the node list is empty when
        /// nothing in that document matched.
        /// </summary>
        private class XmlNodeListOccurence : IXmlNodeListOccurence
        {
            private IErrorMessageOrigin origin;
            public IErrorMessageOrigin Origin { get { return origin; } }

            private XmlNodeList nodes;
            public XmlNodeList Nodes { get { return nodes; } }

            public XmlNodeListOccurence(SettingsSource source, XmlNodeList nodes)
            {
                this.origin = source.Origin;
                this.nodes = nodes;
            }
        }

        /// <summary>
        /// Entries are appended in the order Load reads them, and every query walks them in this
        /// order, so earlier files' results always precede later ones.
        /// </summary>
        private List<SettingsSource> settingsSources = new List<SettingsSource>();
        
        [PluginStartup]
        public EditorSettingsService(IServiceManager doNotUse)
        {
            // A missing file is skipped, but an unreadable or malformed one throws out of the
            // constructor, so the service is not created.
            Load();
        }

        [PluginCanClose]
        public bool CanClose()
        {
            return true;
        }

        private void Load()
        {
            // The global name wins; the plain name is read only when the global file is absent, so
            // at most one file from the editor's folder is used.
            string settingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "editorsettings.global.xml");
            if (!File.Exists(settingsPath))
            {
                settingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "editorsettings.xml");
            }

            if (File.Exists(settingsPath))
            {
                this.settingsSources.Add(new SettingsSource(new FileOrigin(new FileInfo(settingsPath)), Load(settingsPath)));
            }
            // Taken even when neither file exists; the comparison below can then only match a path
            // that does not exist, which the existence check already rules out.
            string installSettingsPath = Path.GetFullPath(settingsPath);

            // Same fallback for the project: the project-specific name is preferred, and
            // resourceId is replaced with the path so the origin names the file actually read.
            ResourceID resourceId = "project:/editorsettings.project.xml".AsResourceID();
            settingsPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(resourceId);
            if (!File.Exists(settingsPath))
            {
                resourceId = "project:/editorsettings.xml".AsResourceID();
                settingsPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(resourceId);
            }

            // Where the project folder is the editor's own folder, the project's file may be the
            // one read above; it is read once, so its plug-ins are listed once.
            if (File.Exists(settingsPath) && !string.Equals(Path.GetFullPath(settingsPath), installSettingsPath, StringComparison.OrdinalIgnoreCase))
            {
                this.settingsSources.Add(new SettingsSource(new ResourceOrigin(resourceId), Load(settingsPath)));
            }

            // These last files have no fallback name; each is added on its own when present.
            ResourceID filterResourceId = "project:/editorsettings.projectfilter.xml".AsResourceID();
            settingsPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(filterResourceId);
            if (File.Exists(settingsPath))
            {
                this.settingsSources.Add(new SettingsSource(new ResourceOrigin(filterResourceId), Load(settingsPath)));
            }

            ResourceID personalFilterResourceId = "project:/editorsettings.personalfilter.xml".AsResourceID();
            settingsPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(personalFilterResourceId);
            if (File.Exists(settingsPath))
            {
                this.settingsSources.Add(new SettingsSource(new ResourceOrigin(personalFilterResourceId), Load(settingsPath)));
            }

            ResourceID assetWhitelistId = "project:/editorsettings.assetwhitelist.xml".AsResourceID();
            settingsPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(assetWhitelistId);
            if (File.Exists(settingsPath))
            {
                this.settingsSources.Add(new SettingsSource(new ResourceOrigin(assetWhitelistId), Load(settingsPath)));
            }

            ResourceID assetbrowserResourceId = "project:/editorsettings.assetbrowser.xml".AsResourceID();
            settingsPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(assetbrowserResourceId);
            if (File.Exists(settingsPath))
            {
                this.settingsSources.Add(new SettingsSource(new ResourceOrigin(assetbrowserResourceId), Load(settingsPath)));
            }

            ResourceID assetbrowserUserResourceId = "project:/editorsettings.assetbrowser.user.xml".AsResourceID();
            settingsPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(assetbrowserUserResourceId);
            if (File.Exists(settingsPath))
            {
                this.settingsSources.Add(new SettingsSource(new ResourceOrigin(assetbrowserUserResourceId), Load(settingsPath)));
            }
        }

        /// <summary>
        /// Returns one entry per source, including sources with no matches, in source order; an
        /// absolute path such as "/Settings/Plugins/Plugin" is evaluated from each document's root.
        /// </summary>
        public IEnumerable<IXmlNodeListOccurence> GetEditorSettingsNodes(string path)
        {
            List<IXmlNodeListOccurence> xmlNodeListOccurences = new List<IXmlNodeListOccurence>();
            foreach (SettingsSource source in settingsSources)
            {
                XmlNodeList settingsNodes = source.Document.DocumentElement.SelectNodes(path);
                xmlNodeListOccurences.Add(new XmlNodeListOccurence(source, settingsNodes));
            }
            return xmlNodeListOccurences;
        }

        /// <summary>
        /// Names are not de-duplicated: a plug-in listed in two files appears twice, in source
        /// order, then document order.
        /// </summary>
        public List<string> GetPluginNames()
        {
            List<string> pluginNames = new List<string>();
            foreach (IXmlNodeListOccurence occurence in this.GetEditorSettingsNodes("/Settings/Plugins/Plugin"))
            {
                foreach (XmlNode node in occurence.Nodes)
                {

                    // Each Plugin element is expected to have a Name child; without one,
                    // SelectSingleNode gives null and reading InnerText throws.
                    string pluginName = node.SelectSingleNode("Name").InnerText;

                    bool enabled = true;
                    XmlNode enabledNode = node.SelectSingleNode("Enabled");
                    if (enabledNode != null)
                    {
                        // The text must be exactly "1" or "true": for example, "True" or "yes"
                        // disables the plug-in, while a missing Enabled element leaves it enabled.
                        enabled = enabledNode.InnerText.Equals("1") || enabledNode.InnerText.Equals("true");
                    }

                    // A plug-in marked <Wpf /> builds WPF windows; where WPF does not run (Mono)
                    // it is passed over.
                    if (enabled && (MainForm.WpfAvailable || node.SelectSingleNode("Wpf") == null))
                        pluginNames.Add(pluginName);

                }
            }

            return pluginNames;
        }

        private static XmlDocument Load(string settingsPath)
        {
            // The file is opened read-only, and the document is fully parsed before the stream is
            // disposed, so the returned document does not depend on the file staying open.
            using (Stream stream = new FileStream(settingsPath, FileMode.Open, FileAccess.Read))
            {
                var reader = XmlReader.Create(stream);
                var document = new XmlDocument();
                document.Load(reader);
                stream.Close();
                return document;
            }
        }
    }
}
