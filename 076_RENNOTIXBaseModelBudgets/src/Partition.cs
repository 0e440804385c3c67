using System;
using System.ComponentModel;
using System.Globalization;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Base.Model.Budgets
{
    [TypeConverter(typeof(PartitionTypeConverter))]
    public sealed class Partition
    {
        /// <summary>
        /// Special value indicating that contents of an entire partition should be considered in some contexts.
        /// </summary>
        public static readonly EntityID AnyEntityID = new EntityID("*");

        /// <summary>
        /// The converter is looked up once and reused by ToString.
        /// </summary>
        static readonly TypeConverter typeConverter = TypeConverters.GetTypeConverter(typeof(Partition));

        readonly EntityID streamingStateID;
        readonly EntityID templateRootID;

        /// <summary>
        /// Initializes a partition.
        /// </summary>
        /// <param name="streamingStateID"> Must not be null.</param>
        /// <param name="templateRootID"> May be null.</param>
        public Partition(EntityID streamingStateID, EntityID templateRootID)
        {
            this.streamingStateID = streamingStateID;
            this.templateRootID = templateRootID;
        }

        public EntityID StreamingStateID { get { return streamingStateID; } }

        public EntityID TemplateRootID { get { return templateRootID; } }

        /// <summary>
        /// Determines if this partition contains wildcards.
        /// </summary>
        public bool ContainsWildcards { get { return templateRootID == AnyEntityID || streamingStateID == AnyEntityID; } }

        /// <summary>
        /// Determines if this partition is wilcard match to another partition.
        /// </summary>
        public bool IsWildcardMatch(Partition other)
        {
            // A wildcard on either side matches any value on the other side, for each of the two
            // IDs independently. The match is symmetric.
            return (this.streamingStateID == other.streamingStateID || this.streamingStateID == AnyEntityID || other.streamingStateID == AnyEntityID) && 
                (this.templateRootID == other.templateRootID || this.templateRootID == AnyEntityID || other.templateRootID == AnyEntityID);
        }

        /// <summary>
        /// The string formatting of a partition.
        /// </summary>
        public override string ToString()
        {
            string text = typeConverter.ConvertToString(this);
            G2Debug.Assert(text != null);
            return text;
        }

        /// <summary>
        /// Determines if this instance is equal to another one.
        /// </summary>
        public override bool Equals(object obj)
        {
            Partition other = obj as Partition;
            // Equality is exact: a wildcard equals only another wildcard here, unlike
            // IsWildcardMatch.
            return other != null &&
                this.streamingStateID == other.streamingStateID &&
                this.templateRootID == other.templateRootID;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            var hasher = new Hasher();
            hasher.AppendObject(streamingStateID);
            hasher.AppendObject(templateRootID);
            return hasher.Value;
        }

        /// <summary>
        /// Determines if two instances are equal.
        /// </summary>
        public static bool operator ==(Partition a, Partition b)
        {
            return ObjectUtil.SafeEquals(a, b);
        }

        /// <summary>
        /// Determines if two instances are not equal.
        /// </summary>
        public static bool operator !=(Partition a, Partition b)
        {
            return !ObjectUtil.SafeEquals(a, b);
        }

        /// <summary>
        /// The template root comes first, with the streaming state in brackets, for example "Root
        /// (All)". Both wildcards display as "All".
        /// </summary>
        public string GetFriendlyName(Func<EntityID, string> getEntityName)
        {
            string friendlyName;

            if (StreamingStateID != null)
            {
                string streamingStateName = GetStreamingStateName(StreamingStateID, getEntityName);

                if (TemplateRootID != null)
                {
                    friendlyName = string.Format(CultureInfo.InvariantCulture, "{0} ({1})",
                        GetTemplateRootName(TemplateRootID, getEntityName),
                        streamingStateName);
                }
                else
                {
                    friendlyName = streamingStateName;
                }
            }
            else if (TemplateRootID != null)
            {
                friendlyName = GetTemplateRootName(TemplateRootID, getEntityName);
            }
            else
            {
                friendlyName = "Empty partition";
            }

            return friendlyName;
        }

        private static string GetTemplateRootName(EntityID templateRootID, Func<EntityID, string> getEntityName)
        {
            if (templateRootID == AnyEntityID)
            {
                return "All";
            }
            else
            {
                return getEntityName(templateRootID);
            }
        }

        private static string GetStreamingStateName(EntityID streamingStateID, Func<EntityID, string> getEntityName)
        {
            if (streamingStateID == AnyEntityID)
            {
                return "All";
            }
            else if (streamingStateID == EntityID.Empty)
            {
                // The empty ID stands for content that is not streamed, which matches the default
                // PartitionMatrix supplies.
                return "Non-streamable";
            }
            else
            {
                return getEntityName(streamingStateID);
            }
        }
    }
}
