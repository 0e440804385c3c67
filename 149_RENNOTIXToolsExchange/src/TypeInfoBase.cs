using System;
using System.Xml;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// Describes one .NET type known under a G2 type name, which is also the name of its XML
	/// element. Subclasses write and read the value's XML themselves; TypeManager finds them by
	/// reflection.
	/// </summary>
	public abstract class TypeInfoBase
	{
		protected TypeInfoBase(Type type, string xmlElementName)
		{
			Type = type;
			TypeName = xmlElementName;
		}

		public Type Type { get; private set; }

		public string TypeName { get; private set; }

		/// <summary>
		/// False for a type known by name only, which G2XmlSerializer writes field by field.
		/// </summary>
		internal virtual bool HasOwnXmlForm
		{
			get { return true; }
		}

		/// <summary>
		/// Whether this type info can read the given node; subclasses with more than one XML
		/// form tell them apart here.
		/// </summary>
		public virtual bool CanDeserializeFromNode(XmlNode node)
		{
			return true;
		}

		public abstract object DeserializeXml(XmlNode node, G2XmlSerializer serializer);

		public abstract void SerializeXml(object o, Type type, XmlWriter writer, G2XmlSerializer serializer);
	}
}
