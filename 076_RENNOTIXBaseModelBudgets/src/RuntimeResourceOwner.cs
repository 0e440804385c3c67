using System;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Base.Model.Budgets
{
    class RuntimeResourceOwnerAttribute : Attribute
    {
        public string Name { get; private set; }
        public string ShortName { get; private set; }

        public RuntimeResourceOwnerAttribute(string name, string shortName)
        {
            G2Debug.Assert(!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(shortName), "Owner must specify both a name and a shortname!");
            // The short name must be letters or digits only.
            G2Debug.Assert(shortName.All(char.IsLetterOrDigit), "Owner's shortname must only contains alphadecimal characters without spaces or punctuation!");
            this.Name = name;
            this.ShortName = shortName;
        }
    }

    /// <summary>
    /// Represents a client to the resource manager for memory allocatation purposes.
    /// <seealso cref="RuntimeResourceOwnerID"/>
    /// </summary>
    public sealed class RuntimeResourceOwner
    {
        /// <summary>
        /// The identifier for this resource owner.
        /// <seealso cref="RuntimeResourceOwnerID"/>
        /// </summary>
        public RuntimeResourceOwnerID ID { get; private set; }

        /// <summary>
        /// The full name of the resource owner.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// A short form name.
        /// </summary>
        public string ShortName { get; private set; }

        internal RuntimeResourceOwner(RuntimeResourceOwnerID id, string name, string shortName)
        {
            this.ID = id;
            this.Name = name;
            this.ShortName = shortName;
        }

        /// <summary>
        /// Returns the name of the resource owner.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
