/*
 * Reads and writes material instance files: XML with an Instance root holding a Platforms list and
 * a top-level Attributes list of bare _id entries. Each platform Element in the Platforms list
 * carries its own attribute Elements. Load walks the platform section with an XmlNodeReader,
 * telling platforms from attributes by depth, and builds one MaterialPlatformInstance per
 * platform; SaveAs writes the same layout back. CreateNew builds a fresh single "PC" platform from
 * a material class's attribute definitions, and ChangeClass builds such an instance for another
 * class and carries the old values over. Every path that produces an instance ends by making its
 * enum attributes agree with the class definitions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;
using Action = System.Action;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    public class MaterialInstance
    {
        /// <summary>
        /// Keyed by platform name; because it is a SortedList, it also fixes the order in which
        /// platforms are written.
        /// </summary>
        private SortedList<string, MaterialPlatformInstance> platforms;

        /// <summary>
        /// IDs read from the top-level Attributes section and written back unchanged by SaveAs;
        /// nothing else in this class uses them.
        /// </summary>
        private List<int> attributeIDs;

        private ResourceID resourceID;

        public MaterialInstance()
        {
            platforms = new SortedList<string, MaterialPlatformInstance>();
            attributeIDs = new List<int>();
        }

        public IDictionary<string, MaterialPlatformInstance> Platforms => platforms;

        /// <summary>
        /// The new instance takes the source's resource ID, so its saves go to the source's file.
        /// Only platforms present in the new instance are filled, which from CreateNew means just
        /// "PC"; platforms found only in the source are dropped. Returns null if the new class
        /// cannot be loaded.
        /// </summary>
        public static MaterialInstance ChangeClass(MaterialInstance source, ResourceID newClassID)
        {
            var newMaterialInstance = CreateNew(newClassID, source.resourceID);
            if (newMaterialInstance == null)
                return null;
            foreach (var platformName in newMaterialInstance.platforms.Keys)
                if (source.platforms.ContainsKey(platformName))
                {
                    var dest = newMaterialInstance.platforms[platformName];
                    var src = source.platforms[platformName];
                    dest.CopyAttributesFrom(src);
                }
            newMaterialInstance.RepairBrokenEnums();
            // Saved a second time, now with the copied values; CreateNew already saved the bare
            // instance.
            FlowUtil.RepeatedTry(new Action(newMaterialInstance.Save), 10, new[] {typeof(IOException), typeof(UnauthorizedAccessException)});
            return newMaterialInstance;
        }

        /// <summary>
        /// Returns null when the material class cannot be loaded; otherwise the instance is passed
        /// to Save before it is returned.
        /// </summary>
        public static MaterialInstance CreateNew(ResourceID materialClassResID, ResourceID destResID)
        {
            var materialClass = MaterialClass.LoadFromResource(materialClassResID, null);
            if (materialClass == null)
                return null;

            // The platform's ClassName is the definitions file name without a ".mcd" ending,
            // matched case-insensitively: "Metal.MCD" becomes "Metal", and a name with any other
            // ending is kept whole.
            var className = materialClass.MaterialCommonDefinitionsFilename;
            if (className.EndsWith(".mcd", StringComparison.InvariantCultureIgnoreCase))
                className = className.Remove(className.Length - 4);

            var newInstance = new MaterialInstance();
            var platform = new MaterialPlatformInstance(newInstance)
            {
                Name = "PC",
                ClassName = className,
                Class = materialClass
            };
            // IDs are pre-incremented, so the first attribute gets 2, the next 3, and so on.
            var nextID = 1;
            foreach (var attrDef in materialClass.MaterialCommonDefinitions.AttributeDefinitions.Values)
            {
                var attr = CreateAttribute(attrDef);
                attr.ID = ++nextID;
                // Add throws if two definitions produce the same attribute name.
                platform.Attributes.Add(attr.Name, attr);
            }
            newInstance.platforms.Add("PC", platform);
            newInstance.resourceID = destResID;

            FlowUtil.RepeatedTry(new Action(newInstance.Save), 10, new[] {typeof(IOException), typeof(UnauthorizedAccessException)});
            return newInstance;
        }

        public void AddMissingAttributes()
        {
            foreach (var platform in platforms.Values)
                platform.AddMissingAttributes();
        }

        public static MaterialInstance Load(ResourceID id)
        {
            string error;
            return Load(id, out error);
        }

        /// <summary>
        /// On failure returns null with a message in error; on success error is null. The resource
        /// stream comes from ResourceDatabase and is disposed by the using block on every path.
        /// </summary>
        public static MaterialInstance Load(ResourceID id, out string error)
        {
            using (var resStream = Singleton<ResourceDatabase>.Instance.LoadResource(id, 100))
            {
                if (resStream == null)
                {
                    error = "Load resource " + id + " failed.";
                    return null;
                }

                var xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.Load(resStream);
                }
                catch (XmlException ex)
                {
                    // Only the line number of the XML fault is reported.
                    error = "Xml loading error on line: " + ex.LineNumber;
                    return null;
                }
                var newMatInstance = new MaterialInstance {ResourceID = id};
                // Now we retrive the platform elements
                var androidPlatformName = string.Empty;
                var platformName = string.Empty;
                // Collects the attributes of the platform being read; it is flushed into a
                // platform and cleared when that platform's end tag is reached.
                var attrDict = new SortedList<string, MaterialAttribute>();
                var rootNode = xmlDoc.SelectSingleNode("/Instance/Platforms");
                if (rootNode != null)
                {
                    // Depths are relative to the Platforms node: 0 is Platforms itself, 1 a
                    // platform Element, 2 its Attributes wrapper, 3 an attribute Element, and
                    // deeper levels belong to an enum's PossibleValues list.
                    var instanceReader = new XmlNodeReader(rootNode);

                    while (instanceReader.Read())
                    {
                        if (instanceReader.IsStartElement() && instanceReader.Name == "Element")
                        {
                            // A platform start: its name and class name are kept until the
                            // matching end tag builds the platform. A name rejected by
                            // MaterialAttribute.IsNameValid aborts the whole load.
                            if (instanceReader.Depth == 1)
                            {
                                androidPlatformName = instanceReader.GetAttribute("ClassName");
                                platformName = instanceReader.GetAttribute("Name");
                                var isValidName = MaterialAttribute.IsNameValid(platformName);
                                if (!isValidName)
                                {
                                    error = "The Element name \"" + platformName + "\" is invalid.";
                                    return null;
                                }
                            }
                            else if (instanceReader.Depth == 3)
                            {
                                // A missing _id reaches Convert.ToInt32 as null and becomes 0.
                                var attributeID = instanceReader.GetAttribute("_id");
                                var attName = instanceReader.GetAttribute("Name");
                                var isValidName = MaterialAttribute.IsNameValid(attName);
                                if (!isValidName)
                                {
                                    error = "The Attribute name \"" + attName + "\" is invalid.";
                                    return null;
                                }
                                // Of the optional XML attributes listed in INTERESTING_ATTRIBUTES,
                                // only those that are present and non-empty go into the
                                // definition's Params.
                                var attrDef = new MaterialCommonDefinitions.AttributeDefinition(attName, instanceReader.GetAttribute("_class"), instanceReader.GetAttribute("Value"));
                                foreach (var intAttName in INTERESTING_ATTRIBUTES)
                                {
                                    var param = instanceReader.GetAttribute(intAttName);
                                    if (!string.IsNullOrEmpty(param))
                                        attrDef.Params.Add(intAttName, param);
                                }
                                MaterialAttribute attr = null;
                                // An unrecognised _class leaves attr null, and the attribute is
                                // skipped without an error.
                                switch (attrDef.Class)
                                {
                                    case "ZMaterialIntAttribute":
                                        var intAttr = new MaterialIntAttribute();
                                        intAttr.InitializeFromDefinition(attrDef);
                                        attr = intAttr;
                                        break;
                                    case "ZMaterialBoolAttribute":
                                        var boolAttr = new MaterialBoolAttribute();
                                        boolAttr.InitializeFromDefinition(attrDef);
                                        attr = boolAttr;
                                        break;
                                    case "ZMaterialColorAttribute":
                                        var colorAttr = new MaterialColorAttribute();
                                        colorAttr.InitializeFromDefinition(attrDef);
                                        attr = colorAttr;
                                        break;
                                    case "ZMaterialColorRGBAAttribute":
                                        var colorRgbaAttr = new MaterialColorRGBAAttribute();
                                        colorRgbaAttr.InitializeFromDefinition(attrDef);
                                        attr = colorRgbaAttr;
                                        break;
                                    case "ZMaterialEnumAttribute":

                                        // Reads forward through the nested PossibleValues list so
                                        // its Elements are not treated as depth-3 attributes by
                                        // the outer loop. It stops at the closing PossibleValues
                                        // tag, or at the end of the attribute's own Element.
                                        var enumDepth = instanceReader.Depth;
                                        // A self-closing enum element has no children and no end
                                        // tag, so the loop is skipped and the value list stays
                                        // empty.
                                        var enumIsEmpty = instanceReader.IsEmptyElement;
                                        while (!enumIsEmpty && instanceReader.Read())
                                        {
                                            if (instanceReader.NodeType == XmlNodeType.EndElement &&
                                                instanceReader.Name == "PossibleValues")
                                                break;

                                            if (instanceReader.NodeType == XmlNodeType.EndElement &&
                                                instanceReader.Depth <= enumDepth)
                                                break;

                                            if (instanceReader.Name == "Element")
                                                attrDef.PossibleValues.Add(instanceReader.GetAttribute("Name"));
                                        }

                                        var enumAttr = new MaterialEnumAttribute();
                                        enumAttr.InitializeFromDefinition(attrDef);
                                        attr = enumAttr;
                                        break;
                                    case "ZMaterialFloatAttribute":
                                        var floatAttr = new MaterialFloatAttribute();
                                        floatAttr.InitializeFromDefinition(attrDef);
                                        attr = floatAttr;
                                        break;
                                    case "ZMaterialResourceIdentifierAttribute":
                                        var resAttr = new MaterialResourceAttribute();
                                        resAttr.InitializeFromDefinition(attrDef);
                                        attr = resAttr;
                                        break;
                                }
                                if (attr != null)
                                {
                                    attr.ID = Convert.ToInt32(attributeID);
                                    G2Debug.Assert(!string.IsNullOrEmpty(attr.Name));
                                    // Add throws if one platform holds two attributes with the
                                    // same name.
                                    attrDict.Add(attr.Name, attr);
                                }
                            }
                        }
                        else if (instanceReader.NodeType == XmlNodeType.EndElement &&
                                 instanceReader.Name == "Element" && instanceReader.Depth == 1)
                        {
                            // A platform end tag. Only the "PC" platform gets its MaterialClass
                            // loaded, by class name; for other platforms Class stays null, so the
                            // class-driven repairs skip them. A platform written as an empty
                            // element produces no end tag and is never added. A repeated platform
                            // name makes Platforms.Add throw.
                            var platform = new MaterialPlatformInstance(newMatInstance);
                            if (platformName == "PC")
                                platform.Class = MaterialClass.LoadFromFile(androidPlatformName, null);
                            platform.Name = platformName;
                            platform.ClassName = androidPlatformName;
                            foreach (var attributeName in attrDict.Keys)
                                platform.Attributes.Add(attributeName, attrDict[attributeName]);
                            newMatInstance.Platforms.Add(platformName, platform);
                            attrDict.Clear();
                            // Reset the strings
                            androidPlatformName = string.Empty;
                            platformName = string.Empty;
                        }
                    }
                }

                // Second pass: collects the _id of every Element in the top-level Attributes
                // section; elements without _id are skipped.
                rootNode = xmlDoc.SelectSingleNode("/Instance/Attributes");
                if (rootNode != null)
                {
                    var instanceReader = new XmlNodeReader(rootNode);
                    while (instanceReader.Read())
                    {
                        if (instanceReader.IsStartElement() && instanceReader.Name == "Element")
                        {
                            var elementID = instanceReader.GetAttribute("_id");
                            if (elementID != null)
                                newMatInstance.attributeIDs.Add(Convert.ToInt32(elementID));
                        }
                    }
                }

                resStream.Close();
                // Runs after all platforms are built, so each platform's Class is already set when
                // its enums are checked.
                newMatInstance.RepairBrokenEnums();
                error = null;
                return newMatInstance;
            }
        }

        /// <summary>
        /// Writes to the file path the resource database gives for ResourceID.
        /// </summary>
        public void Save()
        {
            SaveAs(Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(resourceID));
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. Output is UTF-8 without a byte order mark,
        /// indented with one tab per level.
        /// </summary>
        public void SaveAs(string fileName)
        {
            var warnings = new List<string>();
            using (var outStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            using (var writer = new XmlTextWriter(outStream, new UTF8Encoding(false))
            {
                Formatting = Formatting.Indented,
                Indentation = 1,
                IndentChar = '\t'
            })
            {
                writer.WriteStartElement("Instance");
                writer.WriteStartElement("Platforms");
                foreach (var platformName in platforms.Keys)
                {
                    writer.WriteStartElement("Element");
                    writer.WriteAttributeString("_class", "ZMaterialPlatform");
                    writer.WriteAttributeString("Name", platformName);
                    writer.WriteAttributeString("ClassName", platforms[platformName].ClassName);
                    // IsUnique is "1" whenever the platform holds at least one attribute, whether
                    // serialised or not.
                    writer.WriteAttributeString("IsUnique", platforms[platformName].Attributes.Count > 0 ? "1" : "0");
                    writer.WriteStartElement("Attributes");

                    var p = platforms[platformName];
                    var materialClass = p.Class;
                    if (materialClass != null)
                        _ = materialClass.MaterialCommonDefinitions;

                    // Attributes whose ShouldSerialize is false, such as those added by
                    // AddMissingAttributes, are left out of the file; the rest write themselves in
                    // name order.
                    foreach (var attrName in p.Attributes.Keys)
                    {
                        var attr = p.Attributes[attrName];
                        if (attr.ShouldSerialize)
                            attr.WriteToXml(writer, warnings);
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                // The _id list read by Load, written back in the order it was read.
                writer.WriteStartElement("Attributes");
                foreach (var id in attributeIDs)
                {
                    writer.WriteStartElement("Element");
                    writer.WriteAttributeString("_id", id.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.Close();
            }
        }

        public ResourceID ResourceID
        {
            get { return resourceID; }
            set { resourceID = value; }
        }

        /// <summary>
        /// Maps a definition's class string to the matching attribute type and initialises the
        /// attribute from the definition. An unknown class triggers G2Debug.Fail and returns null.
        /// Used by CreateNew and by MaterialPlatformInstance.AddMissingAttributes.
        /// </summary>
        internal static MaterialAttribute CreateAttribute(MaterialCommonDefinitions.AttributeDefinition attrDef)
        {
            MaterialAttribute transferAttr = null;
            switch (attrDef.Class)
            {
                case "ZMaterialIntAttribute":
                    var intAttr = new MaterialIntAttribute();
                    intAttr.InitializeFromDefinition(attrDef);
                    transferAttr = intAttr;
                    break;
                case "ZMaterialFloatAttribute":
                    var floatAttr = new MaterialFloatAttribute();
                    floatAttr.InitializeFromDefinition(attrDef);
                    transferAttr = floatAttr;
                    break;
                case "ZMaterialBoolAttribute":
                    var boolAttr = new MaterialBoolAttribute();
                    boolAttr.InitializeFromDefinition(attrDef);
                    transferAttr = boolAttr;
                    break;
                case "ZMaterialColorAttribute":
                    var colorAttr = new MaterialColorAttribute();
                    colorAttr.InitializeFromDefinition(attrDef);
                    transferAttr = colorAttr;
                    break;
                case "ZMaterialColorRGBAAttribute":
                    var colorRGBAAttr = new MaterialColorRGBAAttribute();
                    colorRGBAAttr.InitializeFromDefinition(attrDef);
                    transferAttr = colorRGBAAttr;
                    break;
                case "ZMaterialEnumAttribute":
                    var enumAttr = new MaterialEnumAttribute();
                    enumAttr.InitializeFromDefinition(attrDef);
                    transferAttr = enumAttr;
                    break;
                case "ZMaterialResourceIdentifierAttribute":
                    var resAttr = new MaterialResourceAttribute();
                    resAttr.InitializeFromDefinition(attrDef);
                    transferAttr = resAttr;
                    break;
                default:
                    G2Debug.Fail("Invalid Attribute class found in MaterialCommonDefinitions: " + attrDef.Class);
                    return null;
            }
            G2Debug.Assert(!string.IsNullOrEmpty(transferAttr.Name));
            return transferAttr;
        }

        /// <summary>
        /// Optional XML attributes that Load copies from an attribute element into its definition's
        /// Params.
        /// </summary>
        private static readonly string[] INTERESTING_ATTRIBUTES = new[]
        {
            "MinValue",
            "MaxValue",
            "Precision",
            "Type"
        };

        /// <summary>
        /// Delegates to each platform; platforms without a loaded class or definitions are left
        /// alone.
        /// </summary>
        private void RepairBrokenEnums()
        {
            foreach (var platform in platforms.Values)
                platform.RepairBrokenEnums();
        }
    }
}
