using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using ProjectPath = RENNOTIX.Tools.G2Utility.ProjectPath;

namespace RENNOTIX.Editor.SceneSearchService
{
    /// <summary>
    /// A search location is a folder, a scene file (.entity or .template) or an include file, told
    /// apart only by extension; anything with another extension counts as a folder.
    /// </summary>
    sealed class SearchLocation
    {
        /// <summary>
        /// Scene and include files are parsed here, so constructing one reads the file and any
        /// files it includes.
        /// </summary>
        public SearchLocation(string path)
        {
            FilePath = path;

            if (!IsFolder)
            {
                GenerateReferencedDocuments();
            }
        }

        /// <summary>
        /// The path to the file or folder used as the source for this search.
        /// </summary>
        public string FilePath { get; private set; }


        /// <summary>
        /// Indicates that the search location is an include file.
        /// </summary>
        public bool IsInclude
        {
            get
            {
                return Path.GetExtension(FilePath).Equals(INCLUDE_EXTENSION, StringComparison.InvariantCultureIgnoreCase);
            }
        }


        /// <summary>
        /// Indicates that the search location is a scene file.
        /// </summary>
        public bool IsScene
        {
            get
            {
                string extension = Path.GetExtension(FilePath).ToLowerInvariant();
                return (extension == SCENE_EXTENSION || extension == TEMPLATE_EXTENSION); 
            }
        }


        /// <summary>
        /// Indicates that the search location is a folder. 
        /// </summary>
        public bool IsFolder
        {
            get { return !IsInclude && !IsScene; }
        }


        /// <summary>
        /// The list of external documents referenced by this document.
        /// </summary>
        public IList<string> ReferencedDocuments { get; private set; }

        /// <summary>
        /// Indicates that the folder or include contains another search location, or is otherwise included in another search location. 
        /// </summary>
        public bool IsIncludedInOtherLocation { get; internal set; }

        /// <summary>
        /// The collection object containing this item. 
        /// </summary>
        public SearchLocationCollection Collection { get; internal set; }


        /// <summary>
        /// Indexes all references to one or more external documents for this location's file.
        /// </summary>
        private void GenerateReferencedDocuments()
        {
            List<string> refs = new List<string>();
            // Breadth-first walk: each include found is queued and read in turn, so references of
            // references are also collected. Each path is read only once, so includes that
            // reference each other are not read again.
            List<string> pathsToProcess = new List<string>() { FilePath };
            HashSet<string> visitedPaths = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            bool isFirstDoc = true;
            bool firstStickyIsSticky = false;
            string firstStickyInsertedInto = "";

            while (pathsToProcess.Count > 0)
            {
                string path = pathsToProcess[0];
                pathsToProcess.RemoveAt(0);
                if (!visitedPaths.Add(path))
                    continue;

                string insertedInto;
                bool isSticky;
                IList<string> includes;
                GetDocumentInfo(path, out insertedInto, out isSticky, out includes);
                if (includes != null)
                {
                    refs.AddRange(includes);
                    pathsToProcess.AddRange(includes);
                }

                // Only the first document read, this location's own file, decides the sticky state
                // and the parent it is inserted into.
                if (isFirstDoc)
                {
                    firstStickyInsertedInto = insertedInto;
                    firstStickyIsSticky = isSticky;
                    isFirstDoc = false;
                }
            }

            // If we're indexing a sticky include, find all included files in the chain too.
            // Remember that they'll already be referenced through the includes of the files the stickies are referenced by.
            if (firstStickyIsSticky && IsInclude)
                FindStickyIncludes(firstStickyInsertedInto, refs);

            // Paths are lowercased as they are found, so callers must compare against lowercased
            // paths.
            ReferencedDocuments = new System.Collections.ObjectModel.ReadOnlyCollection<string>(refs);
        }


        /// <summary>
        /// Follows the chain of documents this one is inserted into and adds the sticky includes of the last one to the references.
        /// </summary>
        /// <param name="startDoc">The document the chain starts from.</param>
        /// <param name="refs">The list receiving the sticky includes.</param>
        static void FindStickyIncludes(string startDoc, List<string> refs)
        {
            string findThisDoc = startDoc;
            IList<string> includes = null;

            // Traverse the tree of sticky-includes until we find the path we're indexing...
            while (!string.IsNullOrEmpty(findThisDoc))
            {
                string insertedInto;
                bool isSticky;
                GetDocumentInfo(findThisDoc, out insertedInto, out isSticky, out includes);
                findThisDoc = insertedInto;
            }

            // Now includes is the list of all references from that file.
            if (includes != null && includes.Count > 0)
                refs.AddRange(includes.Where(IsStickyInclude));
        }


        /// <summary>
        /// Check to see if the path is a sticky include by reloading the file's sticky flag.
        /// </summary>
        static bool IsStickyInclude(string path)
        {
            string i;
            bool s;
            IList<string> c;

            GetDocumentInfo(path, out i, out s, out c);
            return s;
        }


        static string baseURI = null;
        static string BaseURI
        {
            get
            {
                // Built once per process from the active project path, so later project changes
                // are not reflected.
                if (baseURI == null)
                {
                    string projectPath = ProjectPath.Path;
                    if (string.IsNullOrEmpty(projectPath))
                        G2Debug.Fail("No project active. Entity data cannot be validated.");

                    baseURI = "file:///" + projectPath.Replace('\\', '/') + "/G2Dist/";
                }
                return baseURI;
            }
        }

        /// <summary>
        /// Creates an XmlDocument and loads the file at the specified path.
        /// </summary>
        static XmlDocument LoadXmlDocument(string path)
        {
            // Validation errors and warnings are both raised as exceptions, so any schema warning
            // makes the load fail.
            ValidationEventHandler schemaValidationEventhandler = delegate(object sender, ValidationEventArgs e)
            {
                throw new XmlException("Error validating file", e.Exception);
            };
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.ValidationType = ValidationType.Schema;
                    settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessSchemaLocation;
                    settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;
                    settings.ValidationEventHandler += schemaValidationEventhandler;

                    using (XmlReader r = XmlReader.Create(fs, settings, BaseURI))
                    {
                        var doc = new XmlDocument();
                        doc.Load(r);
                        return doc;
                    }
                }
            }
            catch (IOException io)
            {
                throw new DocException(io);
            }
            catch (XmlException x)
            {
                throw new DocException(x);
            }
        }


        private sealed class DocException : Exception
        {
            public DocException(Exception innerException)
                : base(innerException.ToString(), innerException)
            {
            }
        }


        private const string INCLUDE_EXTENSION = ".include";
        private const string SCENE_EXTENSION = ".entity";
        private const string TEMPLATE_EXTENSION = ".template";


        /// <summary>
        /// Creates and XML document and loads the file at the specified path.
        /// </summary>
        /// <param name="path">The path to the include file.</param>
        /// <param name="insertedInto">The path to the file this document was inserted into. This is an empty string for scene files.</param>
        /// <param name="isSticky">Indicates if the file is a sticky include. This is always false for scene files.</param>
        /// <param name="includes">The list of external references to other include files found in the document.</param>
        static void GetDocumentInfo(string path, out string insertedInto, out bool isSticky, out IList<string> includes)
        {
            // Defaults are set first so that every failure path returns an empty, non-sticky,
            // uninserted result.
            insertedInto = "";
            isSticky = false;
            includes = new List<string>();

            try
            {
                XmlDocument doc = LoadXmlDocument(path);

                XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);
                // The root's default namespace is bound to the "g2" prefix because XPath needs a
                // prefix to match namespaced elements.
                nsm.AddNamespace("g2", doc.DocumentElement.Attributes["xmlns"].Value);

                // Find all references in the root entity.
                XmlNodeList nodeList = doc.SelectNodes("//g2:EntityGraphData/g2:Content[1]/g2:Entity[1]/g2:Include", nsm);
                foreach (XmlNode inc in nodeList)
                {
                    includes.Add(Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(inc.InnerText.AsResourceID()).ToLowerInvariant());
                }

                // Only include files carry InsertedInto and sticky data; scene files keep the
                // defaults.
                if (path.EndsWith(INCLUDE_EXTENSION, StringComparison.InvariantCultureIgnoreCase))
                {
                    // First check if this include is inserted into another parent file.
                    nodeList = doc.SelectNodes("//g2:EntityGraphData/g2:Content[@InsertedInto]", nsm);
                    // Exactly one InsertedInto match is required; zero or several leave the parent
                    // empty.
                    if (nodeList.Count == 1)
                        insertedInto = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(nodeList[0].Attributes["InsertedInto"].Value.AsResourceID());

                    // Now check if it's a sticky include.
                    nodeList = doc.SelectNodes("//g2:EntityGraphData/g2:Content/g2:Entity[1]/g2:ExtraDataElement[@Key = \"StickyIncludeRoot\" and text() = \"True\"]", nsm);
                    isSticky = nodeList.Count == 1;
                }
            }
            catch (NullReferenceException)
            {
                // We ran into an invalid include.  We'll continue doing this every
                // time until the user fixes the problem, but at least it won't kill
                // the running process.
                return;
            }
            catch (DocException)
            {
            }
        }
    }
}
