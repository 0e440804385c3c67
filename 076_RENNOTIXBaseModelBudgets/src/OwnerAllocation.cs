using RENNOTIX.Tools.G2Utility;
using System;
using System.Xml.Serialization;

namespace RENNOTIX.Base.Model.Budgets
{
    /// <summary>
    /// Configures the target memory allocation for an individual runtime resource owner.
    /// </summary>
    public sealed class OwnerAllocation
    {
        private StorageSize amount;
        private RuntimeResourceOwnerID owner;

        /// <summary>
        /// The name of the owner.
        /// </summary>
        [XmlAttribute]
        public RuntimeResourceOwnerID Name { get { return this.owner; } set { this.owner = value; } }

        /// <summary>
        /// The amount allocated to the owner.
        /// </summary>
        [XmlAttribute("Amount")]
        public string AmountString
        {
            get { return this.amount.ToString(); }
            // Parse failures are raised so the serializer fails the whole Budget element. An
            // unparsable amount is not skipped.
            set { if (!StorageSize.TryParse(value, out amount)) throw new FormatException(string.Format("String '{0}' cannot be parsed as a storage size.", value)); }
        }

        /// <summary>
        /// <see cref="AmountString"/>
        /// </summary>
        public StorageSize Amount { get { return this.amount; } set { this.amount = value; } }
    }
}
