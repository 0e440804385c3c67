/*
 * Defines an attribute that gives a class, struct or enum a G2 type name, an optional custom
 * serializer name and an alignment.
 */
using System;

namespace RENNOTIX.Tools.G2Utility
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum)]
	public class G2TypeAttribute : Attribute
	{
        /// <summary>
        /// Lets subclasses omit the name, leaving G2TypeName null.
        /// </summary>
        protected G2TypeAttribute()
        {}

        private string g2TypeName;

        public G2TypeAttribute(string g2TypeName)
		{
			this.g2TypeName = g2TypeName;
		}

        public string G2TypeName
        {
            get { return this.g2TypeName; }
        }

        private string customSerializerName;
        public string CustomSerializerName
        {
            get { return this.customSerializerName; }
            set { this.customSerializerName = value; }
        }

        /// <summary>
        /// Stays 0 unless set as a named argument where the attribute is applied.
        /// </summary>
        private int alignment;
        public int Alignment
        {
            get { return this.alignment; }
            set { this.alignment = value; }
        }
    }
}
