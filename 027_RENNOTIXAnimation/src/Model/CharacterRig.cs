/*
 * Reads a character rig from an XML resource into a flat list of bones. CharacterRig.Load reads
 * the resource stream, selects each Joint element under the root Rig element and asks
 * CharacterRigBone.Load to build a bone from it. Joints that lack a required attribute are
 * skipped. Bones refer to their parent by index number, not by object reference.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Animation.Model
{
    public class CharacterRigBone
    {
        public readonly uint Index;
        public readonly string Name;
        public readonly uint Parent;
        public readonly bool Visible;
        public static CharacterRigBone Load(XmlNode node)
        {
            XmlAttributeCollection attr = node.Attributes;
            // A node must have index, name and parent; visible is optional. A node lacking one
            // returns null, and that null is left out of the bone list.
            if (attr["index"] == null || attr["name"] == null || attr["parent"] == null)
            {
                return null;
            }

            // uint.Parse throws on text that is not a number or is negative, and that ends the
            // whole rig load.
            uint index = uint.Parse(attr["index"].Value);
            string name = attr["name"].Value;
            uint parent = uint.Parse(attr["parent"].Value);
            XmlAttribute visibleAttr = attr["visible"];
            // Only the exact lowercase text "true" makes a bone visible. "True" or "1" both give
            // false.
            bool visible = visibleAttr != null && visibleAttr.Value == "true";

            return new CharacterRigBone(index, name, parent, visible);
        }

        private CharacterRigBone(uint index, string name, uint parent, bool visible)
        {
            Index = index;
            Name = name;
            Parent = parent;
            Visible = visible;
        }
    }

    public class CharacterRig
    {
        public readonly string guid;
        public readonly string name;
        public readonly List<CharacterRigBone> Bones;

        public static CharacterRig Load(ResourceID fileID)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the XML loader from fetching external entities or DTDs.
            doc.XmlResolver = null;
            using (Stream stream = Singleton<ResourceDatabase>.Instance.LoadResource(fileID, 100))
            {
                doc.Load(stream);
                stream.Close();
            }

            List<CharacterRigBone> boneList = new List<CharacterRigBone>();
            // The path starts at the document root, so only Joint elements directly under the root
            // Rig element are read; joints nested deeper are not.
            foreach (XmlNode bone in doc.SelectNodes("Rig/Joint"))
            {
                CharacterRigBone newBone = CharacterRigBone.Load(bone);
                if (newBone != null)
                    boneList.Add(newBone);
            }

            CharacterRig result = new CharacterRig(boneList);
            return result;
        }

        private CharacterRig(List<CharacterRigBone> bones)
        {
            Bones = bones;
        }
    }

}
