/*
 * Defines the classes that XmlSerializer maps onto a SoundBanksInfo XML document. The root carries
 * Platform and SchemaVersion attributes plus RootPaths, Arguments, DialogueEvents, StreamedFiles
 * and SoundBanks child elements, and each SoundBank entry in turn holds lists of events, dialogue
 * events, referenced streamed file ids and further file and source lists. Every wrapper class
 * forwards its list operations to a typed collection, and the items of that collection are written
 * as repeated elements directly inside the wrapper. Value-type attributes pair a backing field
 * with a bool Specified flag that only the public setter raises, so an attribute is written only
 * after it has been assigned or read from input. Every child-object and collection property
 * creates an empty instance the first time it is read, so reading a property is enough to make
 * that element appear when the object is serialized again.
 */
using System;
using NORNERIO.Ralbetro.InfoFile;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
namespace NORNERIO.Ralbetro.InfoFile
{
#pragma warning disable 1591 // disable warnings on XML comments not being present
	/// <summary>
	/// Document root; with IsNullable false on the root, the serializer writes no xsi:nil form for
	/// it, and XmlRoot fixes the element name regardless of the class name.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlRoot(ElementName = "SoundBanksInfo", IsNullable = false)]
	public class SoundBanksInfo
	{
		/// <summary>
		/// Written as the Platform attribute only while __PlatformSpecified is true; the Platform
		/// type itself is declared elsewhere.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlAttribute(AttributeName = "Platform", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public Platform __Platform;

		/// <summary>
		/// XmlSerializer pairs this flag with __Platform by the member name plus Specified: when
		/// false the attribute is omitted on output, and on input the serializer sets it to true
		/// when the attribute is present. XmlIgnore keeps the flag itself out of the XML.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public bool __PlatformSpecified;

		/// <summary>
		/// Mapped to xs:unsignedInt, so input must parse as a value in the UInt32 range 0 to
		/// 4294967295; a negative or larger number makes deserialization fail instead of wrapping.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute(AttributeName = "SchemaVersion", DataType = "unsignedInt", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public UInt32 __SchemaVersion;

		/// <summary>
		/// Same pairing as __PlatformSpecified; while false, a SchemaVersion of 0 is
		/// indistinguishable from an absent attribute in the object, but only the former is
		/// written.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public bool __SchemaVersionSpecified;

		/// <summary>
		/// With IsNullable false, a null field drops the RootPaths element entirely rather than
		/// writing an xsi:nil element.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "RootPaths", Type = typeof(RootPaths), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public RootPaths __RootPaths;

		/// <summary>
		/// Holds the Arguments wrapper; the same omit-when-null rule applies.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "Arguments", Type = typeof(Arguments), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public Arguments __Arguments;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "DialogueEvents", Type = typeof(DialogueEvents), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public DialogueEvents __DialogueEvents;

		/// <summary>
		/// StreamedFiles wrapper whose File items carry the per-file boolean attributes defined
		/// further down.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "StreamedFiles", Type = typeof(StreamedFiles), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public StreamedFiles __StreamedFiles;

		/// <summary>
		/// SoundBanks wrapper; each SoundBank item owns its own nested lists.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName = "SoundBanks", Type = typeof(SoundBanks), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public SoundBanks __SoundBanks;

		/// <summary>
		/// XmlIgnore keeps the serializer working only through the double-underscore fields, so
		/// these wrapper properties never produce duplicate XML.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public Platform Platform
		{
			get { return this.__Platform; }
			set
			{
				// Assigning __Platform directly skips this flag, and the value would then be
				// silently left out of the output.
				this.__Platform = value;
				this.__PlatformSpecified = true;
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public UInt32 SchemaVersion
		{
			get { return this.__SchemaVersion; }
			set
			{
				// Even assigning 0 here sets the flag, so SchemaVersion="0" is written; only
				// values never set through this property stay off the output.
				this.__SchemaVersion = value;
				this.__SchemaVersionSpecified = true;
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public RootPaths RootPaths
		{
			// Lazy creation means the getter never returns null; for example, reading RootPaths on
			// a freshly deserialized object that had no RootPaths element stores a new empty
			// instance, and the next serialization writes an empty RootPaths element.
			get
			{
				if (this.__RootPaths == null)
				{
					this.__RootPaths = new RootPaths();
				}
				return this.__RootPaths;
			}
			// Assigning null is allowed and drops the element from output, but the next read
			// through the getter recreates an empty one.
			set { this.__RootPaths = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public Arguments Arguments
		{
			// Same create-on-read rule as RootPaths, so a caller can call Arguments.Add without
			// checking for null first.
			get
			{
				if (this.__Arguments == null)
				{
					this.__Arguments = new Arguments();
				}
				return this.__Arguments;
			}
			set { this.__Arguments = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public DialogueEvents DialogueEvents
		{
			// Reading Count or enumerating through this getter also creates the wrapper, which is
			// enough to make an empty DialogueEvents element appear on output.
			get
			{
				if (this.__DialogueEvents == null)
				{
					this.__DialogueEvents = new DialogueEvents();
				}
				return this.__DialogueEvents;
			}
			set { this.__DialogueEvents = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public StreamedFiles StreamedFiles
		{
			// Same create-on-read rule; the setter stores the caller's instance by reference, so
			// later changes made through either reference show up in the other.
			get
			{
				if (this.__StreamedFiles == null)
				{
					this.__StreamedFiles = new StreamedFiles();
				}
				return this.__StreamedFiles;
			}
			set { this.__StreamedFiles = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public SoundBanks SoundBanks
		{
			// Same create-on-read rule as the other child properties of the root.
			get
			{
				if (this.__SoundBanks == null)
				{
					this.__SoundBanks = new SoundBanks();
				}
				return this.__SoundBanks;
			}
			set { this.__SoundBanks = value; }
		}
	}

#pragma warning restore 1591
}


namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// Path settings as five string child elements; strings need no Specified flags because a null
	/// string is simply omitted under IsNullable false.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "RootPaths")]
	public class RootPaths
	{
		/// <summary>
		/// Each path field maps to one element of the same name; an empty string is still written
		/// as an empty element, only null is left out.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "ProjectRoot", DataType = "string", Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public System.String __ProjectRoot;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "SourceFilesRoot", DataType = "string", Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public System.String __SourceFilesRoot;

		[System.Xml.Serialization.XmlElement(ElementName = "SoundBanksRoot", DataType = "string", Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public System.String __SoundBanksRoot;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "ExternalSourcesInputFile", DataType = "string", Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public System.String __ExternalSourcesInputFile;

		[System.Xml.Serialization.XmlElement(ElementName = "ExternalSourcesOutputRoot", DataType = "string", Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public System.String __ExternalSourcesOutputRoot;

		/// <summary>
		/// Plain pass-through with no lazy default, so a path never set or absent from the input
		/// reads back as null.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public string ProjectRoot
		{
			get { return this.__ProjectRoot; }
			set { this.__ProjectRoot = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public string SourceFilesRoot
		{
			get { return this.__SourceFilesRoot; }
			set { this.__SourceFilesRoot = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public string SoundBanksRoot
		{
			get { return this.__SoundBanksRoot; }
			set { this.__SoundBanksRoot = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public string ExternalSourcesInputFile
		{
			get { return this.__ExternalSourcesInputFile; }
			set { this.__ExternalSourcesInputFile = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public string ExternalSourcesOutputRoot
		{
			get { return this.__ExternalSourcesOutputRoot; }
			set { this.__ExternalSourcesOutputRoot = value; }
		}
	}
}


namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// Wrapper around the top-level argument list; it holds no data of its own beyond the
	/// collection.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "Arguments")]
	public class Arguments
	{
		/// <summary>
		/// XmlElement on a collection field writes each item as a sibling Argument element inside
		/// Arguments, with no extra container element; Type tells the serializer which class to
		/// create for each Argument element on input.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName = "Argument", Type = typeof(Argument), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public ArgumentCollection __ArgumentCollection;

		/// <summary>
		/// DispId(-4) is the COM new-enum id, letting COM clients enumerate the list; the public
		/// GetEnumerator also lets C# foreach walk it, though items come back typed as object.
		/// </summary>
		[System.Runtime.InteropServices.DispId(-4)]
		public IEnumerator GetEnumerator()
		{
			return this.ArgumentCollection.GetEnumerator();
		}

		/// <summary>
		/// Forwards to the typed collection, creating it first if needed, and passes back whatever
		/// that collection's Add returns.
		/// </summary>
		public Argument Add(Argument obj)
		{
			return this.ArgumentCollection.Add(obj);
		}

		/// <summary>
		/// Read-only indexer; to replace an item, remove it and add the new one.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public Argument this[int index]
		{
			get { return this.ArgumentCollection[index]; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public int Count
		{
			// Reading Count on a new instance creates an empty collection as a side effect, so it
			// reports 0 rather than throwing.
			get { return this.ArgumentCollection.Count; }
		}

		public void Clear()
		{
			this.ArgumentCollection.Clear();
		}

		/// <summary>
		/// Fetches the item at index and then removes it by value rather than by position,
		/// returning the item that was looked up.
		/// </summary>
		public Argument Remove(int index)
		{
			Argument tempVar = this.ArgumentCollection[index];
			this.ArgumentCollection.Remove(tempVar);
			return tempVar;
		}

		/// <summary>
		/// Accepts any object by calling Remove through the ArrayList type; no result tells the
		/// caller whether anything was removed.
		/// </summary>
		public void Remove(object obj)
		{
			((ArrayList)this.ArgumentCollection).Remove(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public ArgumentCollection ArgumentCollection
		{
			// Never returns null; the setter replaces the whole list with the caller's collection
			// instance.
			get
			{
				if (this.__ArgumentCollection == null)
				{
					this.__ArgumentCollection = new ArgumentCollection();
				}
				return this.__ArgumentCollection;
			}
			set { this.__ArgumentCollection = value; }
		}
	}
}


namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// An argument entry: the fields inherited from NameID plus a list of Value children.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "Argument")]
	public class Argument:NameID
	{
		/// <summary>
		/// Each Value child is read as a plain NameID, so values carry only what NameID defines and
		/// have no nested lists.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "Value", Type = typeof(NameID), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public NameIDCollection __ValueCollection;

		/// <summary>
		/// Enumerates this argument's values, not the arguments of the parent list.
		/// </summary>
		[System.Runtime.InteropServices.DispId(-4)]
		public IEnumerator GetEnumerator()
		{
			return this.ValueCollection.GetEnumerator();
		}

		public NameID Add(NameID obj)
		{
			return this.ValueCollection.Add(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public NameID this[int index]
		{
			get { return this.ValueCollection[index]; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public int Count
		{
			get { return this.ValueCollection.Count; }
		}

		public void Clear()
		{
			this.ValueCollection.Clear();
		}

		/// <summary>
		/// Same fetch-then-remove-by-value approach as Arguments.Remove(int).
		/// </summary>
		public NameID Remove(int index)
		{
			NameID tempVar = this.ValueCollection[index];
			this.ValueCollection.Remove(tempVar);
			return tempVar;
		}

		/// <summary>
		/// Untyped removal through ArrayList, mirroring the wrapper classes.
		/// </summary>
		public void Remove(object obj)
		{
			((ArrayList)this.ValueCollection).Remove(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public NameIDCollection ValueCollection
		{
			// Create-on-read, so an argument read from XML without Value children gets an empty
			// list on first access.
			get
			{
				if (this.__ValueCollection == null)
				{
					this.__ValueCollection = new NameIDCollection();
				}
				return this.__ValueCollection;
			}
			set { this.__ValueCollection = value; }
		}
	}
}


namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// Wrapper for the document-level dialogue event list, written as repeated DialogueEvent
	/// elements.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "DialogueEvents")]
	public class DialogueEvents
	{
		/// <summary>
		/// Items are the DialogueEvent class below, which carries its own Argument list, unlike the
		/// DialogueEvent items inside a SoundBank.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "DialogueEvent", Type = typeof(DialogueEvent), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public DialogueEventCollection __DialogueEventCollection;

		[System.Runtime.InteropServices.DispId(-4)]
		public IEnumerator GetEnumerator()
		{
			// Same COM and foreach enumeration contract as the other wrappers.
			return this.DialogueEventCollection.GetEnumerator();
		}

		public DialogueEvent Add(DialogueEvent obj)
		{
			return this.DialogueEventCollection.Add(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public DialogueEvent this[int index]
		{
			get { return this.DialogueEventCollection[index]; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public int Count
		{
			get { return this.DialogueEventCollection.Count; }
		}

		public void Clear()
		{
			this.DialogueEventCollection.Clear();
		}

		public DialogueEvent Remove(int index)
		{
			// Looks the event up by index, then removes that object from the collection.
			DialogueEvent tempVar = this.DialogueEventCollection[index];
			this.DialogueEventCollection.Remove(tempVar);
			return tempVar;
		}

		public void Remove(object obj)
		{
			((ArrayList)this.DialogueEventCollection).Remove(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public DialogueEventCollection DialogueEventCollection
		{
			get
			{
				// Create-on-read, like the other wrappers' collection getters.
				if (this.__DialogueEventCollection == null)
				{
					this.__DialogueEventCollection = new DialogueEventCollection();
				}
				return this.__DialogueEventCollection;
			}
			set { this.__DialogueEventCollection = value; }
		}
	}
}


namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// Dialogue event entry: the NameID fields plus the arguments it references.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "DialogueEvent")]
	public class DialogueEvent:NameID
	{
		/// <summary>
		/// Argument children here are deserialized as plain NameID, not as the Argument class, so
		/// they carry no Value lists even though the element name matches the top-level Argument
		/// element.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName = "Argument", Type = typeof(NameID), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public NameIDCollection __ArgumentCollection;

		[System.Runtime.InteropServices.DispId(-4)]
		public IEnumerator GetEnumerator()
		{
			// Enumerates this event's argument references.
			return this.ArgumentCollection.GetEnumerator();
		}

		public NameID Add(NameID obj)
		{
			return this.ArgumentCollection.Add(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public NameID this[int index]
		{
			get { return this.ArgumentCollection[index]; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public int Count
		{
			get { return this.ArgumentCollection.Count; }
		}

		public void Clear()
		{
			this.ArgumentCollection.Clear();
		}

		public NameID Remove(int index)
		{
			// Same fetch-then-remove-by-value pattern used by every wrapper in this file.
			NameID tempVar = this.ArgumentCollection[index];
			this.ArgumentCollection.Remove(tempVar);
			return tempVar;
		}

		public void Remove(object obj)
		{
			((ArrayList)this.ArgumentCollection).Remove(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public NameIDCollection ArgumentCollection
		{
			get
			{
				// Create-on-read collection for this event's arguments.
				if (this.__ArgumentCollection == null)
				{
					this.__ArgumentCollection = new NameIDCollection();
				}
				return this.__ArgumentCollection;
			}
			set { this.__ArgumentCollection = value; }
		}
	}
}


namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// Wrapper for the document-level list of streamed files.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "StreamedFiles")]
	public class StreamedFiles
	{
		/// <summary>
		/// Each File element is created as the File class, which adds two optional boolean
		/// attributes to FileDescriptorType.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "File", Type = typeof(File), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public FileCollection __FileCollection;

		[System.Runtime.InteropServices.DispId(-4)]
		public IEnumerator GetEnumerator()
		{
			return this.FileCollection.GetEnumerator();
		}

		/// <summary>
		/// Forwards to the lazily created FileCollection.
		/// </summary>
		public File Add(File obj)
		{
			return this.FileCollection.Add(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public File this[int index]
		{
			get { return this.FileCollection[index]; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public int Count
		{
			get { return this.FileCollection.Count; }
		}

		public void Clear()
		{
			this.FileCollection.Clear();
		}

		public File Remove(int index)
		{
			// Looks the file up by index, then removes that object from the collection.
			File tempVar = this.FileCollection[index];
			this.FileCollection.Remove(tempVar);
			return tempVar;
		}

		public void Remove(object obj)
		{
			((ArrayList)this.FileCollection).Remove(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public FileCollection FileCollection
		{
			get
			{
				// Create-on-read, like the other collection getters.
				if (this.__FileCollection == null)
				{
					this.__FileCollection = new FileCollection();
				}
				return this.__FileCollection;
			}
			set { this.__FileCollection = value; }
		}
	}
}


namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// File entry: the FileDescriptorType members plus two optional boolean attributes, each gated
	/// by its own Specified flag.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "File")]
	public class File:FileDescriptorType
	{
		/// <summary>
		/// Boolean DataType writes lowercase true or false; the attribute is emitted only while
		/// __UsingReferenceLanguageAsStandInSpecified is true.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlAttribute(AttributeName = "UsingReferenceLanguageAsStandIn", DataType = "boolean", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public System.Boolean __UsingReferenceLanguageAsStandIn;

		/// <summary>
		/// Raised by the serializer when the attribute appears in input; if absent, the field stays
		/// false and the attribute stays off the output.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public bool __UsingReferenceLanguageAsStandInSpecified;

		/// <summary>
		/// Same gating as above, through __RSXSpecified.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlAttribute(AttributeName = "RSX", DataType = "boolean", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public System.Boolean __RSX;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlIgnore]
		public bool __RSXSpecified;

		[System.Xml.Serialization.XmlIgnore]
		public bool UsingReferenceLanguageAsStandIn
		{
			get { return this.__UsingReferenceLanguageAsStandIn; }
			// Assigning false still raises the flag, so an explicit false is written while an
			// untouched false is omitted.
			set
			{
				this.__UsingReferenceLanguageAsStandIn = value;
				this.__UsingReferenceLanguageAsStandInSpecified = true;
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public bool RSX
		{
			get { return this.__RSX; }
			// Same explicit-false rule as UsingReferenceLanguageAsStandIn.
			set
			{
				this.__RSX = value;
				this.__RSXSpecified = true;
			}
		}
	}
}


namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// Wrapper for the list of SoundBank entries under the root.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "SoundBanks")]
	public class SoundBanks
	{
		/// <summary>
		/// Items are written flat as repeated SoundBank elements inside SoundBanks.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName = "SoundBank", Type = typeof(SoundBank), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public SoundBankCollection __SoundBankCollection;

		[System.Runtime.InteropServices.DispId(-4)]
		public IEnumerator GetEnumerator()
		{
			// Enumeration yields SoundBank objects typed as object.
			return this.SoundBankCollection.GetEnumerator();
		}

		public SoundBank Add(SoundBank obj)
		{
			return this.SoundBankCollection.Add(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public SoundBank this[int index]
		{
			get { return this.SoundBankCollection[index]; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public int Count
		{
			get { return this.SoundBankCollection.Count; }
		}

		public void Clear()
		{
			this.SoundBankCollection.Clear();
		}

		public SoundBank Remove(int index)
		{
			// Looks the bank up by index, then removes that object from the collection.
			SoundBank tempVar = this.SoundBankCollection[index];
			this.SoundBankCollection.Remove(tempVar);
			return tempVar;
		}

		public void Remove(object obj)
		{
			((ArrayList)this.SoundBankCollection).Remove(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public SoundBankCollection SoundBankCollection
		{
			get
			{
				// Create-on-read collection, like the other wrappers.
				if (this.__SoundBankCollection == null)
				{
					this.__SoundBankCollection = new SoundBankCollection();
				}
				return this.__SoundBankCollection;
			}
			set { this.__SoundBankCollection = value; }
		}
	}
}


namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// SoundBank entry: the FileDescriptorType members plus six optional child lists, each left off
	/// the output while its field is null.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "SoundBank")]
	public class SoundBank:FileDescriptorType
	{
		/// <summary>
		/// Child list of events; IncludedEvents, IncludedFullFiles and the others follow the same
		/// null-means-absent rule.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "IncludedEvents", Type = typeof(IncludedEvents), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public IncludedEvents __IncludedEvents;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "IncludedDialogueEvents", Type = typeof(IncludedDialogueEvents), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public IncludedDialogueEvents __IncludedDialogueEvents;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "ReferencedStreamedFiles", Type = typeof(ReferencedStreamedFiles), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public ReferencedStreamedFiles __ReferencedStreamedFiles;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "IncludedFullFiles", Type = typeof(IncludedFullFiles), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public IncludedFullFiles __IncludedFullFiles;

		/// <summary>
		/// The IncludedPrefetchFiles and ExternalSources types are declared elsewhere; here they
		/// are only lazily created and serialized.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "IncludedPrefetchFiles", Type = typeof(IncludedPrefetchFiles), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public IncludedPrefetchFiles __IncludedPrefetchFiles;

		[System.Xml.Serialization.XmlElement(ElementName = "ExternalSources", Type = typeof(ExternalSources), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public ExternalSources __ExternalSources;

		[System.Xml.Serialization.XmlIgnore]
		public IncludedEvents IncludedEvents
		{
			// Create-on-read; for example, a loop that reads IncludedEvents.Count on every bank
			// adds an empty IncludedEvents element to each bank that had none when the document is
			// written back.
			get
			{
				if (this.__IncludedEvents == null)
				{
					this.__IncludedEvents = new IncludedEvents();
				}
				return this.__IncludedEvents;
			}
			set { this.__IncludedEvents = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public IncludedDialogueEvents IncludedDialogueEvents
		{
			// Same create-on-read side effect for IncludedDialogueEvents.
			get
			{
				if (this.__IncludedDialogueEvents == null)
				{
					this.__IncludedDialogueEvents = new IncludedDialogueEvents();
				}
				return this.__IncludedDialogueEvents;
			}
			set { this.__IncludedDialogueEvents = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public ReferencedStreamedFiles ReferencedStreamedFiles
		{
			// Same create-on-read side effect for the referenced streamed file ids.
			get
			{
				if (this.__ReferencedStreamedFiles == null)
				{
					this.__ReferencedStreamedFiles = new ReferencedStreamedFiles();
				}
				return this.__ReferencedStreamedFiles;
			}
			set { this.__ReferencedStreamedFiles = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public IncludedFullFiles IncludedFullFiles
		{
			// Same create-on-read side effect; IncludedFullFiles needs a parameterless constructor
			// for both this getter and the serializer.
			get
			{
				if (this.__IncludedFullFiles == null)
				{
					this.__IncludedFullFiles = new IncludedFullFiles();
				}
				return this.__IncludedFullFiles;
			}
			set { this.__IncludedFullFiles = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public IncludedPrefetchFiles IncludedPrefetchFiles
		{
			// Same rule for IncludedPrefetchFiles.
			get
			{
				if (this.__IncludedPrefetchFiles == null)
				{
					this.__IncludedPrefetchFiles = new IncludedPrefetchFiles();
				}
				return this.__IncludedPrefetchFiles;
			}
			set { this.__IncludedPrefetchFiles = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public ExternalSources ExternalSources
		{
			// Same rule for ExternalSources.
			get
			{
				if (this.__ExternalSources == null)
				{
					this.__ExternalSources = new ExternalSources();
				}
				return this.__ExternalSources;
			}
			set { this.__ExternalSources = value; }
		}
	}
}


namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// Wrapper for one bank's event list, written as repeated Event elements.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "IncludedEvents")]
	public class IncludedEvents
	{
		/// <summary>
		/// Items are the Event class, which adds an optional MaxAttenuation attribute to NameID.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "Event", Type = typeof(Event), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public EventCollection __EventCollection;

		[System.Runtime.InteropServices.DispId(-4)]
		public IEnumerator GetEnumerator()
		{
			// Enumeration yields Event objects typed as object.
			return this.EventCollection.GetEnumerator();
		}

		public Event Add(Event obj)
		{
			return this.EventCollection.Add(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public Event this[int index]
		{
			get { return this.EventCollection[index]; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public int Count
		{
			get { return this.EventCollection.Count; }
		}

		public void Clear()
		{
			this.EventCollection.Clear();
		}

		public Event Remove(int index)
		{
			// Looks the event up by index, then removes that object from the collection.
			Event tempVar = this.EventCollection[index];
			this.EventCollection.Remove(tempVar);
			return tempVar;
		}

		public void Remove(object obj)
		{
			((ArrayList)this.EventCollection).Remove(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public EventCollection EventCollection
		{
			get
			{
				// Create-on-read collection, like the other wrappers.
				if (this.__EventCollection == null)
				{
					this.__EventCollection = new EventCollection();
				}
				return this.__EventCollection;
			}
			set { this.__EventCollection = value; }
		}
	}
}


namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// Event inside a bank: the NameID fields plus one optional numeric attribute.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "Event")]
	public class Event:NameID
	{
		/// <summary>
		/// Mapped to xs:double; it defaults to 0 and is emitted only while
		/// __MaxAttenuationSpecified is true.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute(AttributeName = "MaxAttenuation", DataType = "double", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public double __MaxAttenuation;

		/// <summary>
		/// Raised by the serializer when MaxAttenuation appears in input, and by the property
		/// setter.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public bool __MaxAttenuationSpecified;

		[System.Xml.Serialization.XmlIgnore]
		public double MaxAttenuation
		{
			get { return this.__MaxAttenuation; }
			// Setting 0 through this property still raises the flag, so MaxAttenuation="0" is
			// written.
			set
			{
				this.__MaxAttenuation = value;
				this.__MaxAttenuationSpecified = true;
			}
		}
	}
}


namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// A bank's dialogue event list; its items use a separate type from the document-level
	/// DialogueEvents list.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "IncludedDialogueEvents")]
	public class IncludedDialogueEvents
	{
		/// <summary>
		/// Element name DialogueEvent matches the top-level list, but items are created as
		/// IncludedDialogueEventsDialogueEvent, so they have no Argument children.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "DialogueEvent", Type = typeof(IncludedDialogueEventsDialogueEvent), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public IncludedDialogueEventsDialogueEventCollection __DialogueEventCollection;

		[System.Runtime.InteropServices.DispId(-4)]
		public IEnumerator GetEnumerator()
		{
			// Enumeration yields IncludedDialogueEventsDialogueEvent objects typed as object.
			return this.DialogueEventCollection.GetEnumerator();
		}

		public IncludedDialogueEventsDialogueEvent Add(IncludedDialogueEventsDialogueEvent obj)
		{
			return this.DialogueEventCollection.Add(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public IncludedDialogueEventsDialogueEvent this[int index]
		{
			get { return this.DialogueEventCollection[index]; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public int Count
		{
			get { return this.DialogueEventCollection.Count; }
		}

		public void Clear()
		{
			this.DialogueEventCollection.Clear();
		}

		public IncludedDialogueEventsDialogueEvent Remove(int index)
		{
			// Looks the entry up by index, then removes that object from the collection.
			IncludedDialogueEventsDialogueEvent tempVar = this.DialogueEventCollection[index];
			this.DialogueEventCollection.Remove(tempVar);
			return tempVar;
		}

		public void Remove(object obj)
		{
			((ArrayList)this.DialogueEventCollection).Remove(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public IncludedDialogueEventsDialogueEventCollection DialogueEventCollection
		{
			get
			{
				// Create-on-read collection, like the other wrappers.
				if (this.__DialogueEventCollection == null)
				{
					this.__DialogueEventCollection = new IncludedDialogueEventsDialogueEventCollection();
				}
				return this.__DialogueEventCollection;
			}
			set { this.__DialogueEventCollection = value; }
		}
	}
}


namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// Adds nothing to NameID; it carries its own XmlType name so it does not clash with
	/// DialogueEvent in the serializer's type map.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "IncludedDialogueEventsDialogueEvent")]
	public class IncludedDialogueEventsDialogueEvent:NameID
	{
	}
}


namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// A bank's list of streamed files it refers to, by id only.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "ReferencedStreamedFiles")]
	public class ReferencedStreamedFiles
	{
		/// <summary>
		/// Uses the same File element name as StreamedFiles but maps to
		/// ReferencedStreamedFilesFile, which carries only an Id.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlElement(ElementName = "File", Type = typeof(ReferencedStreamedFilesFile), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false)]
		public ReferencedStreamedFilesFileCollection __FileCollection;

		[System.Runtime.InteropServices.DispId(-4)]
		public IEnumerator GetEnumerator()
		{
			// Enumeration yields ReferencedStreamedFilesFile objects typed as object.
			return this.FileCollection.GetEnumerator();
		}

		public ReferencedStreamedFilesFile Add(ReferencedStreamedFilesFile obj)
		{
			return this.FileCollection.Add(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public ReferencedStreamedFilesFile this[int index]
		{
			get { return this.FileCollection[index]; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public int Count
		{
			get { return this.FileCollection.Count; }
		}

		public void Clear()
		{
			this.FileCollection.Clear();
		}

		public ReferencedStreamedFilesFile Remove(int index)
		{
			// Looks the reference up by index, then removes that object from the collection.
			ReferencedStreamedFilesFile tempVar = this.FileCollection[index];
			this.FileCollection.Remove(tempVar);
			return tempVar;
		}

		public void Remove(object obj)
		{
			((ArrayList)this.FileCollection).Remove(obj);
		}

		[System.Xml.Serialization.XmlIgnore]
		public ReferencedStreamedFilesFileCollection FileCollection
		{
			get
			{
				// Create-on-read collection, like the other wrappers.
				if (this.__FileCollection == null)
				{
					this.__FileCollection = new ReferencedStreamedFilesFileCollection();
				}
				return this.__FileCollection;
			}
			set { this.__FileCollection = value; }
		}
	}
}


namespace NORNERIO.Ralbetro.InfoFile
{
	/// <summary>
	/// Reference by id alone; it does not derive from NameID or FileDescriptorType.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlType(TypeName = "ReferencedStreamedFilesFile")]
	public class ReferencedStreamedFilesFile
	{
		/// <summary>
		/// xs:unsignedInt attribute holding the referenced file's id; it is written only while
		/// __IdSpecified is true.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced), System.Xml.Serialization.XmlAttribute(AttributeName = "Id", DataType = "unsignedInt", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public System.UInt32 __Id;

		/// <summary>
		/// Raised by the serializer when the Id attribute is present in input; when it is absent,
		/// the id stays 0 and is not written back.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public bool __IdSpecified;

		[System.Xml.Serialization.XmlIgnore]
		public UInt32 Id
		{
			get { return this.__Id; }
			set
			{
				// Assigning through the property raises the flag, so even an id of 0 is written;
				// setting __Id directly leaves the attribute off the output.
				this.__Id = value;
				this.__IdSpecified = true;
			}
		}
	}
}
