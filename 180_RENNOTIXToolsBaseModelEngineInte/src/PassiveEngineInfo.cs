using System;
using System.Linq;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using System.Xml.Serialization;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
    /// <summary>
    /// Identifies a passive engine.
    /// </summary>
    public struct PassiveEngineKey
    {
        private readonly TargetType? targetType;
        private readonly string id;

        /// <summary>ctor</summary>
        /// <param name="targetType"></param>
        /// <param name="id"></param>
        public PassiveEngineKey(
            TargetType? targetType,
            string id
            )
        {
            this.targetType = targetType;
            this.id = id;
        }
        /// <summary>
        /// The target type of the passive engine.
        /// </summary>
        public TargetType? TargetType
        {
            get { return this.targetType; }
        }
        /// <summary>
        /// The ID of the passive engine.
        /// </summary>
        public string ID
        {
            get { return this.id; }
        }
        /// <see cref="object.ToString"/>
        public override string ToString()
        {
            // A default key has null targetType and id, so this then returns null. With a type set
            // it prints the enum name, a space and the id.
            if( targetType == null )
            {
                return id;
            }
            else
            {
                return targetType + " " + id;
            }
        }
        /// <see cref="Object.Equals(object)"/>
        public bool Equals(PassiveEngineKey other)
        {
            // Both parts compare by value, and a null target type only equals another null one.
            // Since this is a struct, there is no null key to handle.
            return this.targetType == other.targetType &&
                this.id == other.id;
        }
        /// <see cref="Object.Equals(object)"/>
        public override bool Equals(object obj)
        {
            return obj is PassiveEngineKey &&
                this.Equals((PassiveEngineKey)obj);
        }
        /// <see cref="Object.GetHashCode()"/>
        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares.
            var hasher = new Hasher();
            hasher.Append(this.targetType);
            hasher.Append(this.id);
            return hasher.Value;
        }

        /// <see cref="Object.Equals(object)"/>
        public static bool operator ==(PassiveEngineKey a, PassiveEngineKey b)
        {
            return a.Equals(b);
        }
        /// <see cref="Object.Equals(object)"/>
        public static bool operator !=(PassiveEngineKey a, PassiveEngineKey b)
        {
            return !a.Equals(b);
        }
    }


    /// <summary>
    /// Serializable configuration data for passive engines.
    /// Passive engine connections can all be described by this class.
    /// </summary>
    public class PassiveEngineInfo
    {
        /// <summary>ctor</summary>
        public PassiveEngineInfo()
        {
            // XmlSerializer runs this constructor before reading, so an element missing from
            // stored XML keeps these values: empty addresses and virtual memory on. Port stays 0,
            // not -1. The id is stored under the element name desc and the virtual memory flag as
            // the attribute EnableVirtualMemory, so renaming those breaks reading saved settings.
            this.addr = string.Empty;
            this.devAddr = string.Empty;
            this.enableVirtualMemory = true;
        }
        /// <summary>
        /// The label for the passive engine.
        /// </summary>
        public string Label
        {
            get { return GetLabel(this.Key, this.name); }
        }
        /// <param name="key"></param>
        /// <param name="name"></param>
        /// <returns>a display label for the passive engine</returns>
        public static string GetLabel(PassiveEngineKey key, string name)
        {
            var targetType = key.TargetType;
            var id = key.ID;
            // Without a target type the label is the id alone and the name is ignored.
            if( targetType == null )
            {
                return string.Format("{0}", id);
            }
            else if( name == null )
            {
                // For target type T and id "7": name null gives Unknown T (7), name "7" gives T
                // "7", and name "Lab" gives T "Lab" (7).
                return string.Format("Unknown {0} ({1})", targetType, id);
            }
            else if( name == id )
            {
                return string.Format("{0} \"{1}\"", targetType, name);
            }
            else
            {
                return string.Format("{0} \"{1}\" ({2})", targetType, name, id);
            }
        }

        /// <summary>
        /// The ID of the passive engine
        /// </summary>
        [XmlElement("desc")]
        public string id;
        /// <summary>
        /// The name of the passive engine
        /// </summary>
        public string name;
        /// <summary>
        /// The type of the passive engine.
        /// </summary>
        public TargetType? targetType;
        /// <summary>
        /// The main network address of the passive engine.
        /// </summary>
        public string addr;
        /// <summary>
        /// The port of the passive engien.
        /// </summary>
        public int port;
        /// <summary>
        /// The device network address of the passive engine.
        /// </summary>
        public string devAddr;
        /// <summary>
        /// True if Unify should attempt to connect to the passive engien when it starts.
        /// </summary>
        public bool autoConnect;
        /// <summary>
        /// True if virtual memory should be enabled when connecting to the passive engine.
        /// </summary>
        [XmlAttribute("EnableVirtualMemory")]
        public bool enableVirtualMemory;
        /// <summary>
        /// The last time this connection has been used.  Used for sorting a list of connections.
        /// </summary>
        public DateTime lastUsed;

        /// <summary>
        /// The key of this passive engine.
        /// </summary>
        [XmlIgnore]
        public PassiveEngineKey Key
        {
            // A new key is built from targetType and id on every read, so it always follows those
            // two fields. It is marked XmlIgnore and never stored.
            get { return new PassiveEngineKey( this.targetType, this.id ); }
        }
        /// <see cref="Object.Equals(object)"/>
        public bool Equals(PassiveEngineInfo other)
        {
            // lastUsed is compared too, so the same connection saved with different use times is
            // not equal.
            return other != null &&
                this.Key == other.Key &&
                this.addr == other.addr &&
                this.devAddr == other.devAddr &&
                this.port == other.port &&
                this.autoConnect == other.autoConnect &&
                this.enableVirtualMemory == other.enableVirtualMemory &&
                this.lastUsed == other.lastUsed;
        }
        /// <see cref="Object.Equals(object)"/>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as PassiveEngineInfo);
        }
        /// <see cref="Object.GetHashCode()"/>
        public override int GetHashCode()
        {
            // Appends the fields that Equals compares; a field added to one must be added to the
            // other.
            var hasher = new Hasher();
            hasher.Append(this.Key);
            hasher.Append(this.addr);
            hasher.Append(this.devAddr);
            hasher.Append(this.port);
            hasher.Append(this.autoConnect);
            hasher.Append(this.enableVirtualMemory);
            hasher.Append(this.lastUsed);
            return hasher.Value;
        }
        /// <see cref="Object.Equals(object)"/>
        public static bool operator ==(PassiveEngineInfo a, PassiveEngineInfo b)
        {
            return ObjectUtil.SafeEquals(a, b);
        }
        /// <see cref="Object.Equals(object)"/>
        public static bool operator !=(PassiveEngineInfo a, PassiveEngineInfo b)
        {
            return !ObjectUtil.SafeEquals(a, b);
        }
        /// <see cref="Object.ToString()"/>
        public override string ToString()
        {
            string address;
            // A port of -1 means no port is shown. For example, addr "host" with port 4000 gives
            // "host:4000", and with port -1 gives "host".
            if( this.port != -1 )
            {
                address = this.addr + ":" + this.port;
            }
            else
            {
                address = this.addr;
            }
            return string.Format(
                "{0} @ {1}",
                this.Label,
                address
                );
        }
    }
}
