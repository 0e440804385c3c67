/*
 * Holds one named texture version as a map from layers to channel strings, plus slicing and
 * interpretation settings and a pack description, and writes it as XML or checks it for problems.
 * Write emits the version attributes, then a Layers element built from filtered layers, then the
 * pack description's own XML. IsConsistent stops at the first failed check and appends one message
 * describing it. VersionTreeNode puts a Version behind a WinForms tree node, creating it with the
 * node's name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace TextureMonger
{
    /// <summary>
    /// Keys are layers and values are channel strings. Write reads entries in the dictionary's
    /// enumeration order, which decides which repeated channel values get dropped.
    /// </summary>
    public class Version : Dictionary<Layer, string>
    {
        public enum InterpretMode
        {
            Plain = 0,
            Cube,
            Volume
        }
        private string name;
        /// <summary>
        /// Starts empty rather than null, and the AlphaChannel getter also turns a stored null into
        /// an empty string.
        /// </summary>
        private string alphaChannel = "";
        /// <summary>
        /// Rows and columns both default to 1, the lowest allowed value, so a new version is one
        /// unsliced image.
        /// </summary>
        private int rowSlices = 1;
        private int columnSlices = 1;
        /// <summary>
        /// With no assignment this is Plain, the zero member.
        /// </summary>
        private InterpretMode interpretAs;
        public const int MinRowSlices = 1;
        public const int MaxRowSlices = 4096;
        public const int MinColumnSlices = 1;
        public const int MaxColumnSlices = 4096;
        private PackSettingsDescription packSettingsDescription;

        public static bool IsRowValueOk(int value)
        {
            return (value >= MinRowSlices) && (value <= MaxRowSlices);
        }

        public static bool IsColumnValueOk(int value)
        {
            return (value >= MinColumnSlices) && (value <= MaxColumnSlices);
        }

        public Version(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string AlphaChannel
        {
            get { return alphaChannel == null ? "" : alphaChannel; }
            set { alphaChannel = value; }
        }

        public int RowSlices
        {
            get { return rowSlices; }
            // Out-of-range values are ignored without any error, so setting 0 or 5000 leaves the
            // previous count in place.
            set { if (IsRowValueOk(value)) rowSlices = value; }
        }

        public int ColumnSlices
        {
            get { return columnSlices; }
            set { if (IsColumnValueOk(value)) columnSlices = value; }
        }

        public InterpretMode InterpretAs
        {
            get { return interpretAs; }
            set { interpretAs = value; }
        }

        public PackSettingsDescription Description
        {
            get { return packSettingsDescription; }
            set { packSettingsDescription = value; }
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("Version");
            writer.WriteAttributeString("name", name);
            writer.WriteAttributeString("alphachannelname", alphaChannel);
            writer.WriteAttributeString("rowslices", rowSlices.ToString());
            writer.WriteAttributeString("columnslices", columnSlices.ToString());
            // The enum's member name is written, such as "Cube".
            writer.WriteAttributeString("interpretas", interpretAs.ToString());
            // Holds the channel value of the last Layer element written, so a run of equal values
            // is written only once.
            string lastChannel = "";
            writer.WriteStartElement("Layers");
            foreach (KeyValuePair<Layer, string> pair in this)
            {
                var layer = pair.Key;
                // Only layers whose type is "section_begin" are written, and every other layer is
                // skipped.
                if (layer.Type == "section_begin")
                {
                    // A value is compared only with the previously written one. For example,
                    // "RGB", "RGB", "A" writes two elements, but "RGB", "A", "RGB" writes three.
                    if (pair.Value != lastChannel)
                    {
                        lastChannel = pair.Value;
                        writer.WriteStartElement("Layer");
                        writer.WriteAttributeString("id", layer.Id.ToString());
                        writer.WriteAttributeString("name", layer.Name);
                        writer.WriteAttributeString("type", layer.Type);
                        writer.WriteAttributeString("channels", pair.Value);
                        writer.WriteAttributeString("exportall", "yes");
                        writer.WriteEndElement(); // Layer
                    }
                }
            }
            // WriteFullEndElement always writes an explicit closing tag, even when no Layer
            // elements were written.
            writer.WriteFullEndElement(); // Layers
            // The pack description is nested inside Version, after Layers.
            if (packSettingsDescription != null)
                packSettingsDescription.Write(writer);
            writer.WriteFullEndElement(); // Version
        }

        /// <summary>
        /// The caller supplies the errors list. The checks run in a fixed order: entries exist, a
        /// description exists, it has a parent, and the parent has a non-empty name. Plain and
        /// Volume need only these four, while Cube adds slice and resolution checks.
        /// </summary>
        public bool IsConsistent(List<string> errors)
        {
            if (Count == 0)
            {
                errors.Add("No groups assigned.");
                return false;
            }
            if (this.packSettingsDescription == null)
            {
                errors.Add("Missing pack description.");
                return false;
            }
            if (this.packSettingsDescription.Parent == null)
            {
                errors.Add("Missing pack description parent.");
                return false;
            }
            if (this.packSettingsDescription.Parent.Name == "")
            {
                errors.Add("Pack description parent has no name.");
                return false;
            }
            switch (this.interpretAs)
            {
                case InterpretMode.Cube:
                    // A cube needs exactly 3 row slices and 4 column slices, so 4,3 fails.
                    if ((this.rowSlices != 3) || (this.columnSlices != 4))
                    {
                        errors.Add(string.Format("Cube map slices are wrong. Expected 3,4 - found {0},{1} .", this.rowSlices, this.columnSlices));
                        return false;
                    }
                    // Each platform the description reports must have a square resolution.
                    foreach (string platform in this.packSettingsDescription.GetPlatforms())
                    {
                        string resolution = this.packSettingsDescription.Get(platform, "resolution");
                        // "512x512" splits into two parts and passes. Parts after the second are
                        // not read, so "512x512x6" also passes. "256x128" parses but fails the
                        // square check, and "512" has one part and fails here.
                        string[] parts = resolution.Split(new char[] { 'x' });
                        if (parts.Length < 2)
                        {
                            errors.Add(string.Format("Resolution setting '{0}' is invalid for platform '{1}'.", resolution, platform));
                            return false;
                        }
                        else
                        {
                            int x;
                            if (!int.TryParse(parts[0], out x))
                            {
                                errors.Add(string.Format("Failed to parse x resolution '{0}' as integer for platform '{1}'.", parts[0], platform));
                                return false;
                            }
                            int y;
                            if (!int.TryParse(parts[1], out y))
                            {
                                errors.Add(string.Format("Failed to parse y resolution '{0}' as integer for platform '{1}'.", parts[1], platform));
                                return false;
                            }
                            if (x != y)
                            {
                                errors.Add(string.Format("Resolution must be square, but is '{0}' for platform '{1}'.", resolution, platform));
                                return false;
                            }
                        }
                    }
                    break;
            }
            return true;
        }
    }

    /// <summary>
    /// The Initialized flag is only stored and read here, and nothing in this class sets it.
    /// </summary>
    public class VersionTreeNode : TreeNode
    {
        private Version version;
        private bool initialized;

        public Version Version
        {
            get { return version; }
            set { version = value; }
        }

        public bool Initialized
        {
            get { return initialized; }
            set { initialized = value; }
        }

        public VersionTreeNode(string name)
            : base(name)
        {
            // The version starts with the node's text as its name. Name is also set so the node
            // can be looked up by key in its collection, but later renames of either one do not
            // update the other.
            version = new Version(name);
            this.Name = name;
        }
    }
}
