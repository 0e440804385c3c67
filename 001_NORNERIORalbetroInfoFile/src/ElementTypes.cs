/*
 * Classes that XmlSerializer maps to and from the elements and attributes of the sound-bank
 * report. Each keeps its data in public double-underscore fields that carry the XML attributes,
 * and exposes plain properties marked XmlIgnore over them. Numeric Id attributes follow the
 * serializer's Specified convention, so an Id is written only after it has been set through the
 * property or read from a document. The classes that hold file lists create their FileCollection
 * on first access, so code can add files without checking for null.
 */
using System;

namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// The platforms the sound banks are generated for, by the names the sound project writes.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "Platform")]
	public enum Platform
	{
		/// <summary>
		/// Serialized under these member names; with no explicit values they are numbered 0, 1, 2
		/// in this order, so reordering them changes any stored numeric value.
		/// </summary>
		Windows,
		XboxOne,
		PS4
	}

	/// <summary>
	/// An object named by the sound project: its Name and numeric Id attributes.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "NameID")]
	public class NameID
	{
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlAttribute(AttributeName = "Id", DataType = "unsignedInt", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public System.UInt32 __Id;

		/// <summary>
		/// XmlSerializer pairs this with __Id by its name: while it is false the Id attribute is
		/// not written, and reading a document sets it to true when the attribute is present.
		/// Assigning __Id directly leaves it false.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public bool __IdSpecified;

		/// <summary>
		/// When null, XmlSerializer writes no Name attribute, and reading a document without one
		/// leaves it null.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlAttribute(AttributeName = "Name", DataType = "string", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public System.String __Name;

		[System.Xml.Serialization.XmlIgnore]
		public UInt32 Id
		{
			get { return this.__Id; }
			// Setting any value, zero included, marks the Id as present, so it is then written as
			// Id="0".
			set
			{
				this.__Id = value;
				this.__IdSpecified = true;
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public string Name
		{
			get { return this.__Name; }
			set { this.__Name = value; }
		}
	}

	/// <summary>
	/// A generated file: its Id and Language attributes, and its ShortName and Path elements.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "FileDescriptorType")]
	public class FileDescriptorType
	{
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlAttribute(AttributeName = "Id", DataType = "unsignedInt", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public System.UInt32 __Id;

		[System.Xml.Serialization.XmlIgnore, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public bool __IdSpecified;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlAttribute(AttributeName = "Language", DataType = "string", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public System.String __Language;

		/// <summary>
		/// IsNullable = false: a null ShortName is written as no element at all, not as an element
		/// marked nil.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "ShortName", DataType = "string", Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public System.String __ShortName;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "Path", DataType = "string", Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public System.String __Path;

		[System.Xml.Serialization.XmlIgnore]
		public UInt32 Id
		{
			get { return this.__Id; }
			set
			{
				this.__Id = value;
				this.__IdSpecified = true;
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public string Language
		{
			get { return this.__Language; }
			set { this.__Language = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public string ShortName
		{
			get { return this.__ShortName; }
			set { this.__ShortName = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public string Path
		{
			get { return this.__Path; }
			set { this.__Path = value; }
		}
	}

	/// <summary>
	/// The files a sound bank holds whole.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "IncludedFullFiles")]
	public class IncludedFullFiles
	{
		/// <summary>
		/// No wrapper element: each File child of this element becomes one item, added through the
		/// collection's typed Add while reading.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "File", Type = typeof(File), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public FileCollection __FileCollection;

		[System.Xml.Serialization.XmlIgnore]
		public FileCollection FileCollection
		{
			// Creates the list on first read, so callers get an empty list instead of null; an
			// empty list writes no File elements, just as null does.
			get
			{
				if (this.__FileCollection == null)
				{
					this.__FileCollection = new FileCollection();
				}
				return this.__FileCollection;
			}
			set { this.__FileCollection = value; }
		}
	}

	/// <summary>
	/// The streamed files whose start a sound bank holds for prefetching.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "IncludedPrefetchFiles")]
	public class IncludedPrefetchFiles
	{
		/// <summary>
		/// Same mapping as in IncludedFullFiles, under a different element type name.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "File", Type = typeof(File), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public FileCollection __FileCollection;

		[System.Xml.Serialization.XmlIgnore]
		public FileCollection FileCollection
		{
			get
			{
				if (this.__FileCollection == null)
				{
					this.__FileCollection = new FileCollection();
				}
				return this.__FileCollection;
			}
			set { this.__FileCollection = value; }
		}
	}

	/// <summary>
	/// The external sources a sound bank refers to, each an object named by Name and Id.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "ExternalSources")]
	public class ExternalSources
	{
		/// <summary>
		/// Unlike the file lists, no property creates this list on demand, so code that uses it
		/// must allow for null.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "Source", Type = typeof(NameID), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public NameIDCollection __SourceCollection;
	}
}
