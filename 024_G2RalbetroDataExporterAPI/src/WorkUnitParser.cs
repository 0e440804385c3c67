/*
 * Reads one .wwu XML file into the project. The work unit's previous children are set aside. The
 * XML tree is then walked recursively, passing down the current folder path, the nearest
 * dependency ancestor and the inherited conversion set. Each node becomes an object registered
 * with the project and the work unit, and public objects also get an exported file. Earlier
 * children that no longer appear are marked as deleted, and currentWorkUnit is shared state valid
 * only during the walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

using RENNOTIX.Tools.G2Utility;

namespace G2RalbetroDataExporterAPI
{
    internal class WorkUnitParser
    {
        private RalbetroProject ralbetroProject;
        private WorkUnit currentWorkUnit;

        public WorkUnitParser(RalbetroProject project)
        {
            this.ralbetroProject = project;
        }

        public WorkUnit Parse(string workUnitPath)
        {
            using (var xmlReader = XmlReader.Create(workUnitPath))
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlReader);

                // Expects RalbetroDocument, then the first child (which names the top-level
                // category), then WorkUnit; a file without these fails on a null reference.
                XmlNode ralbetroDocNode = xmlDoc["RalbetroDocument"];
                XmlNode ralbetroProjectNode = ralbetroDocNode.FirstChild;
                XmlNode ralbetroWorkUnitNode = ralbetroProjectNode["WorkUnit"];

                WorkUnit workUnit = null;
                Parse(workUnitPath, ralbetroWorkUnitNode, out workUnit);
                return workUnit;
            }
        }

        private void Parse(string wuPath, XmlNode wuNode, out WorkUnit wu)
        {
            // The work unit element must carry an ID attribute; new Guid throws FormatException on
            // a malformed value.
            Guid guid = new Guid(wuNode.Attributes["ID"].Value);

            wu = ralbetroProject.GetOrCreateWorkUnit(guid, wuPath);

            SetPhysicalSubdirectory(wuPath, wuNode, wu);

            // Only a work unit without a parent work unit takes its virtual subpath from its own
            // Name here.
            if (wu.ParentWorkUnit == null)
            {
                wu.VirtualSubpath = wuNode.Attributes["Name"].Value;
            }

            // Snapshot of the children from the previous parse, compared after the walk to find
            // objects that disappeared from the file.
            RalbetroObject[] prevObjects = new RalbetroObject[wu.ChildObjects.Count];
            wu.ChildObjects.CopyTo(prevObjects);
            wu.ChildObjects.Clear();

            // Set before ParseNode because AddRalbetroObject and AddHiddenObject read
            // currentWorkUnit; cleared afterwards so no stale work unit leaks into later calls.
            currentWorkUnit = wu;

            ParseNode(wuNode, string.Empty, null, null, false);

            currentWorkUnit = null;

            // Any earlier child not found again in the fresh list is queued for deletion; the
            // project decides after all files are parsed.
            foreach (var prevObj in prevObjects)
            {
                if (!wu.ChildObjects.Contains(prevObj))
                {
                    ralbetroProject.MarkRalbetroObjectAsDeleted(prevObj, wu);
                }
            }

            wu.PushParentObjectToChildren();
        }

        /// <summary>
        /// Node types listed in NonLeafObjectTypes recurse into their children. All others become a
        /// single object that covers their whole subtree.
        /// </summary>
        private void ParseNode(XmlNode node, string relativeDirectory, XmlNode parentDependency, RalbetroObjectRef conversionRef, bool conversionOverridden)
        {
            if (IsLeafNode(node))
            {
                AddRalbetroObject(node, relativeDirectory, parentDependency, conversionRef, conversionOverridden);
            }
            else
            {
                ParseNonLeafNode(node, relativeDirectory, parentDependency, conversionRef, conversionOverridden);
            }
        }

        private void ParseNonLeafNode(XmlNode node, string relativeDirectory, XmlNode parentDependency,
            RalbetroObjectRef conversionRef, bool conversionOverridden)
        {
            // Node names are lowercased so type checks here and in RalbetroObject lists ignore case.
            string nodeType = node.Name.ToLower();
            if ("folder" == nodeType)
            {
                // For example, relativeDirectory "Music" plus folder "Combat" gives "Music/Combat"
                // (with the platform separator). That value is passed to children as their virtual
                // subpath.
                relativeDirectory = System.IO.Path.Combine(relativeDirectory, node.Attributes["Name"].Value);
            }

            // The children list is detached before hashing and dependency scanning, so this
            // object's hash and dependencies cover only its own XML. Each child is handled by its
            // own recursive call.
            XmlNode childrenNode = node["ChildrenList"];
            if (childrenNode != null)
            {
                node.RemoveChild(childrenNode);
            }

            bool overridden;
            // An override always replaces the inherited conversion set, but a plain conversion set
            // is taken only when nothing was inherited. For example, if A is inherited and this
            // node sets B without override, children keep A; with override, they get B.
            RalbetroObjectRef newConversionRef = GetConversionSet(node, out overridden);
            if (overridden || (newConversionRef != null && conversionRef == null))
            {
                conversionOverridden = overridden;
                conversionRef = newConversionRef;
            }

            RalbetroObject nodeObj = AddRalbetroObject(node, relativeDirectory, parentDependency, conversionRef, conversionOverridden);

            if (childrenNode != null)
            {
                // Only use this node as parent dependency if it is a valid dependency
                bool isNewDependency = nodeObj.IsValidDependency;
                // Children of a node that cannot be a dependency keep the nearer dependency
                // ancestor.
                XmlNode newParentDependency = isNewDependency ? node : parentDependency;

                foreach (XmlNode childNode in childrenNode.ChildNodes)
                {
                    ParseNode(childNode, relativeDirectory, newParentDependency, conversionRef, conversionOverridden);
                }
            }

            // Work unit nodes need a PersistMode attribute. In "reference" mode the child work
            // unit is registered on the current one with its guid, parent dependency, directory
            // (current path plus its name) and conversion set. The directory change affects only
            // this call, since the children were already parsed.
            if ("workunit" == nodeType)
            {
                string persistMode = node.Attributes["PersistMode"].Value.ToLower();
                if ("reference" == persistMode)
                {
                    RalbetroObjectRef parentRef = null;
                    if (parentDependency != null)
                    {
                        parentRef = new RalbetroObjectRef(parentDependency);
                    }
                    relativeDirectory = System.IO.Path.Combine(relativeDirectory, node.Attributes["Name"].Value);
                    currentWorkUnit.AddWorkUnitRef(nodeObj.guid, parentRef, relativeDirectory, conversionRef);
                }
            }
        }

        private void SetPhysicalSubdirectory(string wuPath, XmlNode wuNode, WorkUnit wu)
        {
            // Starts with the name of the element that encloses WorkUnit, the first child of
            // RalbetroDocument.
            wu.PhysicalSubpath = wuNode.ParentNode.Name;

            string workunitPath = wuPath.Replace('\\', '/');
            // Skips the project root and its first folder. For project "c:/proj" and file
            // "c:/proj/Events/Sub/A.wwu", subdirStart is the slash after "Events" and subdirEnd is
            // the slash before "A.wwu", so "Sub" is appended. A file directly in the first folder
            // adds nothing.
            int subdirStart = workunitPath.IndexOf('/', ralbetroProject.ProjectPath.Length + 1);
            int subdirEnd = workunitPath.LastIndexOf('/');
            if (subdirEnd > subdirStart)
            {
                string subdir = workunitPath.Substring(subdirStart + 1, subdirEnd - (subdirStart + 1));
                wu.PhysicalSubpath = System.IO.Path.Combine(wu.PhysicalSubpath, subdir);
            }
        }

        private RalbetroObjectRef GetConversionSet(XmlNode node, out bool overridden)
        {
            // Looks only at this node's own ReferenceList and PropertyList. overridden is true
            // only when a Conversion reference exists and OverrideConversion is "True"; with no
            // reference, the result is null and not overridden.
            XmlNode convReferenceNode = node.SelectSingleNode("./ReferenceList/Reference[@Name='Conversion']/ObjectRef");
            if (convReferenceNode == null)
            {
                overridden = false;
                return null;
            }

            XmlNode overridenNode = node.SelectSingleNode("./PropertyList/Property[@Name='OverrideConversion' and @Value='True']");
            if (overridenNode != null)
            {
                overridden = true;
            }
            else
            {
                overridden = false;
            }

            return new RalbetroObjectRef(convReferenceNode);
        }

        private bool IsLeafNode(XmlNode node)
        {
            string nodeType = node.Name.ToLower();
            return !RalbetroObject.NonLeafObjectTypes.Contains(nodeType);
        }

        private RalbetroObject AddRalbetroObject(XmlNode node, string relativeDirectory, XmlNode parentDependency,
            RalbetroObjectRef conversionRef, bool conversionOverridden)
        {
            // The hash covers the node's XML as ASCII. For a non-leaf node the ChildrenList was
            // removed earlier, so edits to children do not change it.
            MD5 hash = new MD5(Encoding.ASCII.GetBytes(node.OuterXml));

            RalbetroObject obj = new RalbetroObject()
            {
                guid = new Guid(node.Attributes["ID"].Value),
                type = node.Name.ToLower(),
                name = node.Attributes["Name"].Value,
                xmlContentHash = hash,
                workUnit = currentWorkUnit,
                ralbetroDependencies = new List<RalbetroObjectRef>(),
                wavDependencies = new List<WavFileRef>()
            };

            // Only objects that can be dependencies get their references, hidden IDs and audio
            // files read.
            if (obj.IsValidDependency)
            {
                ReadDependencies(node, parentDependency, obj, conversionRef, conversionOverridden);
            }

            ralbetroProject.AddRalbetroObject(obj);
            currentWorkUnit.AddChildObject(obj);

            if (obj.IsPublicObject)
            {
                var publicObj = new ExportedFile()
                {
                    rootObject = obj,
                    virtualSubpath = relativeDirectory,
                    customData = string.Empty
                };

                // customData carries the event's name, or the node's whole XML for state and
                // switch groups; other types keep the empty string.
                switch (obj.type)
                {
                    case "event":
                        publicObj.customData = obj.name;
                        break;
                    case "stategroup":
                    case "switchgroup":
                        publicObj.customData = node.OuterXml;
                        break;
                    default:
                        break;
                }

                ralbetroProject.AddExportedFile(publicObj);
            }

            return obj;
        }

        private void ReadDependencies(XmlNode node, XmlNode parentDependency, RalbetroObject obj, RalbetroObjectRef conversionRef, bool conversionOverridden)
        {
            if (parentDependency != null)
            {
                AddObjectDependencyFromNode(parentDependency, obj.guid, obj.ralbetroDependencies);
            }

            // Each query uses ".//", so it matches at any depth under this node, not only direct
            // children.
            XmlNodeList depNodes = node.SelectNodes(".//AttenuationRef");
            foreach (XmlNode depNode in depNodes)
            {
                AddObjectDependencyFromNode(depNode, obj.guid, obj.ralbetroDependencies);
            }

            depNodes = node.SelectNodes(".//EffectRef");
            foreach (XmlNode depNode in depNodes)
            {
                AddObjectDependencyFromNode(depNode, obj.guid, obj.ralbetroDependencies);
            }

            // ObjectRefs under a Reference named Conversion are skipped because conversion sets
            // are tracked separately and passed down the tree.
            depNodes = node.SelectNodes(".//ObjectRef");
            foreach (XmlNode depNode in depNodes)
            {
                var parentNode = depNode.ParentNode;
                if (parentNode.Name == "Reference")
                {
                    var name = parentNode.Attributes["Name"].Value;
                    if (name == "Conversion")
                    {
                        continue;
                    }
                }
                AddObjectDependencyFromNode(depNode, obj.guid, obj.ralbetroDependencies);
            }

            depNodes = node.SelectNodes(".//GameParameterRef");
            foreach (XmlNode depNode in depNodes)
            {
                AddObjectDependencyFromNode(depNode, obj.guid, obj.ralbetroDependencies);
            }

            depNodes = node.SelectNodes(".//GroupRef");
            foreach (XmlNode depNode in depNodes)
            {
                AddObjectDependencyFromNode(depNode, obj.guid, obj.ralbetroDependencies);
            }

            // Every direct child of any ChildrenList or ElementList below is mapped to this
            // object, so lookups by those IDs resolve to it.
            var childrenNodes = node.SelectNodes(".//ChildrenList");
            foreach (XmlNode childrenNode in childrenNodes)
            {
                foreach (XmlNode childNode in childrenNode.ChildNodes)
                {
                    AddHiddenObject(childNode, obj.guid);
                }
            }

            var elementNodes = node.SelectNodes(".//ElementList");
            foreach (XmlNode elementNode in elementNodes)
            {
                foreach (XmlNode childNode in elementNode.ChildNodes)
                {
                    AddHiddenObject(childNode, obj.guid);
                }
            }

            var audioFileNodes = node.SelectNodes(".//AudioFileSource");
            foreach (XmlNode audioFileNode in audioFileNodes)
            {
                AddWavDependencyFromNode(audioFileNode, parentDependency, obj, conversionRef, conversionOverridden);
            }
        }

        private void AddObjectDependencyFromNode(XmlNode node, Guid objID, List<RalbetroObjectRef> dependencies)
        {
            RalbetroObjectRef objRef = new RalbetroObjectRef(node);
            // Empty guids, references to the object itself and entries already in the list (by
            // Contains) are skipped.
            if (objRef.guid != Guid.Empty && objRef.guid != objID)
            {
                if (!dependencies.Contains(objRef))
                {
                    dependencies.Add(objRef);
                }
            }
        }

        private void AddHiddenObject(XmlNode node, Guid rootObjID)
        {
            // On some nodes (such as Auxiliary buses), this attribute is not included,
            // in which case the node is skipped
            if (node.Attributes["ID"] != null)
            {
                Guid nodeID = new Guid(node.Attributes["ID"].Value);
                ralbetroProject.AddHiddenObject(nodeID, rootObjID, currentWorkUnit);
            }
        }

        /// <summary>
        /// Object nodes sit inside a list element, so the owning object is two levels up; returns
        /// null if the first level is missing.
        /// </summary>
        private XmlNode GetParentObjectNodeOf(XmlNode objectNode)
        {
            XmlNode childrenNode = objectNode.ParentNode;
            XmlNode objNode = null;
            if (childrenNode != null)
            {
                objNode = childrenNode.ParentNode;
            }
            return objNode;
        }

        private void AddWavDependencyFromNode(XmlNode node, XmlNode parentDependency, RalbetroObject obj,
            RalbetroObjectRef parentConversionRef, bool conversionOverridden)
        {
            var languageNode = node["Language"];
            var audioFileNode = node["AudioFile"];
            var convFileIDNodes = node["ConvertedFileIDList"];
            var language = (languageNode.InnerText != "SFX") ? "Voices" : "";
            var path = System.IO.Path.Combine(language, languageNode.InnerText, audioFileNode.InnerText);

            var parentObjectNode = GetParentObjectNodeOf(node);
            // Starts from the conversion set inherited through the tree and refines it from the
            // ancestors between this source and the dependency ancestor.
            var conversionRef = parentConversionRef;

            // Search back up the ancestors in the object tree, until we find an override or the original dependency
            for (var parentNode = parentObjectNode; parentNode != null && parentNode != parentDependency; parentNode = GetParentObjectNodeOf(parentNode))
            {
                bool overridden;
                var nodeConvRef = GetConversionSet(parentNode, out overridden);
                if (nodeConvRef != null)
                {
                    // An override ends the search and marks the reference as overridden. A plain
                    // set is used only when nothing was inherited, and each farther ancestor that
                    // has one replaces the nearer.
                    if (overridden)
                    {
                        conversionOverridden = true;
                        conversionRef = nodeConvRef;
                        break;
                    }
                    else if (parentConversionRef == null)
                    {
                        conversionRef = nodeConvRef;
                    }
                }
            }

            var wavRef = new WavFileRef() { path = path, workUnit = currentWorkUnit };
            wavRef.SetConversionRef(conversionRef, conversionOverridden);

            // Check if the parent object is streamed
            var streamedPropNode = parentObjectNode.SelectSingleNode("./PropertyList/Property[@Name='IsStreamingEnabled']/ValueList/Value");
            // Streaming is read from the owning object's IsStreamingEnabled property, so
            // parentObjectNode must not be null here.
            bool streamed = (streamedPropNode != null) && (streamedPropNode.InnerText == "True");
            if (streamed)
            {
                var shortIDs = new Dictionary<byte, int>();

                // Parse ShortID
                var shortIDAttribute = node.Attributes["ShortID"];
                if (shortIDAttribute != null)
                {
                    // Slot 0 holds the source's ShortID; Convert.ToInt32 throws FormatException on
                    // non-numeric text.
                    shortIDs[0] = Convert.ToInt32(shortIDAttribute.Value);
                }

                // Parse ConvertedFileIDList
                if (convFileIDNodes != null)
                {
                    foreach (XmlNode convFileIDNode in convFileIDNodes.ChildNodes)
                    {
                        if (convFileIDNode != null)
                        {
                            var convID = Convert.ToInt32(convFileIDNode.Attributes["ID"].Value);
                            // A missing Platform attribute, or any platform other than the three
                            // named, uses slot 0 and replaces the ShortID stored there.
                            byte platformNum = 0;
                            XmlAttribute platformAttribute = convFileIDNode.Attributes["Platform"];
                            if (platformAttribute != null)
                            {
                                switch (platformAttribute.Value)
                                {
                                    case "Windows":
                                        platformNum = 1;
                                        break;
                                    case "XboxOne":
                                        platformNum = 2;
                                        break;
                                    case "PS4":
                                        platformNum = 3;
                                        break;
                                    default:
                                        break;
                                }
                            }

                            // A later entry for the same platform overwrites an earlier one.
                            shortIDs[platformNum] = convID;
                        }
                    }
                }

                wavRef.SetStreamed(shortIDs);
            }

            obj.wavDependencies.Add(wavRef);
        }
    }
}
