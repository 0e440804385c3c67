using System;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Exchange;
using System.Xml;

namespace RENNOTIX.Tools.TypeSystem
{
	[Serializable]
	/// <summary>
	/// Describes a run-time type.
	/// It identifies a single type, such as int, custom enum, or variant type.
	/// It also defines the default value for the type.
	/// This is useful for the engine as well as the type editor.
	/// Subclasses should also be serializable, because typically these type descriptions are stored in HW XML.
	/// Use LoadTypeInfo to load a type description from an item.
	/// </summary>
	public abstract class DynamicType
	{
		[G2Name("name")] private string name;

		//integrity checks
		public abstract System.Type CLRType { get; }
		public abstract object DefaultValue { get; }
		public abstract bool IsValueValid(object o);

		//conversions
		public abstract object FromString(string str);
		public abstract string ObjectToString(object o);

		//serialization & ctor
		public DynamicType(string name) { this.name = name; }
		/// <summary>
		/// Leaves name null until deserialization sets it.
		/// </summary>
		public DynamicType() { }

		//properties
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public static DynamicType LoadTypeInfo(ResourceID id)
		{
			using (Stream stream = Singleton<ResourceDatabase>.Instance.LoadResource(id, 100))
			{
				return LoadTypeInfo(stream);
			}
		}

		public static DynamicType LoadTypeInfo(Stream stream)
		{
			// Always disposes the stream, including one a caller passed in, so callers must not
			// use it afterwards.
			using (stream)
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(stream);

				// Returns null instead of throwing when the root deserializes to something other
				// than a DynamicType.
				return G2XmlSerializer.DefaultInstance.DeserializeWithName(typeof(object), "root", doc) as DynamicType;
			}
		}
			
		public delegate DynamicType TypeGetter(ResourceID typeID);

		/// <summary>
		/// Only a FormatException falls back to DefaultValue; any other exception from FromString
		/// reaches the caller.
		/// </summary>
		public virtual object FromStringOrTypeDefault(string str)
		{
			try
			{
				return FromString(str);
			}
			catch (FormatException)
			{
				return this.DefaultValue;
			}
		}
	}
}
