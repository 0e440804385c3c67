/*
 * Models an exported project object and lightweight references to other objects, both compared and
 * hashed by GUID alone. The object's type string drives its classification: fixed lists of type
 * names decide whether it is public, global or non-leaf, whether it can be a dependency, and
 * whether it may carry wav dependencies. RalbetroObjectRef can be built from an XML node by
 * reading its ID and Name attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using RENNOTIX.Tools.G2Utility;

namespace G2RalbetroDataExporterAPI
{
    public class RalbetroObject
    {
        public Guid guid;
        public string type;
        public string name;
        public MD5 xmlContentHash;
        public WorkUnit workUnit; // The work unit that owns this object (the object may not be located under 'its' work unit)

        // If it's an event, these are the objects you can trigger with it
        // If it's a switch container, these are the switch and state objects
        public List<RalbetroObjectRef> ralbetroDependencies;
        public List<WavFileRef> wavDependencies;

        public bool CanHaveWavDependencies
        {
            // Only the exact lowercase type "event" qualifies, because string comparison here is
            // ordinal and case-sensitive.
            get { return type == "event"; }
        }

        public bool IsPublicObject
        {
            get { return publicObjectTypes.Contains(type); }
        }

        public bool IsGlobalObject
        {
            get { return globalObjectTypes.Contains(type); }
        }

        public bool IsNonLeafObject
        {
            get { return nonLeafObjectTypes.Contains(type); }
        }

        public bool IsValidDependency
        {
            // Any type not in the invalid list counts as valid, including types unknown to these
            // lists.
            get { return !invalidDependencyTypes.Contains(type); }
        }

        /// <summary>
        /// Returns the shared static array rather than a copy.
        /// </summary>
        public static string[] GlobalObjectTypes
        {
            get { return globalObjectTypes; }
        }

        public static string[] NonLeafObjectTypes
        {
            get { return nonLeafObjectTypes; }
        }

        private static string[] publicObjectTypes = new string[] { "event", "stategroup", "switchgroup", "conversion"};
        private static string[] globalObjectTypes = new string[] { "bus", "auxbus", "motionbus" };
        private static string[] nonLeafObjectTypes = new string[] { "workunit", "folder", "actormixer", "bus", "auxbus", "motionbus" };
        private static string[] invalidDependencyTypes = new string[] { "workunit", "folder" };

        public override bool Equals(object obj)
        {
            RalbetroObject other = obj as RalbetroObject;
            if (other == null)
                return false;
            // Type, name, hash and dependencies are ignored, so in a HashSet or Dictionary two
            // objects with the same guid collapse to one entry.
            return (this.guid == other.guid);
        }

        public override int GetHashCode()
        {
            // Hashes the same field Equals compares, so equal objects always share a hash code.
            return guid.GetHashCode();
        }
    }
    
    public class RalbetroObjectRef
    {
        public Guid guid;
        public string name;

        public RalbetroObjectRef()
        { }

        public RalbetroObjectRef(XmlNode node)
        {
            // A missing ID or Name attribute makes the indexer return null and this constructor
            // throw, and a malformed ID makes the Guid constructor throw FormatException.
            this.guid = new Guid(node.Attributes["ID"].Value);
            this.name = node.Attributes["Name"].Value;
        }

        public override bool Equals(object obj)
        {
            RalbetroObjectRef other = obj as RalbetroObjectRef;
            if (other == null)
                return false;
            // Uses the same guid-only identity as RalbetroObject.
            return (this.guid == other.guid);
        }

        public override int GetHashCode()
        {
            return guid.GetHashCode();
        }
    }
}
