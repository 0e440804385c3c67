/*
 * Describes a named enum type whose items are held in parallel lists of names, numeric values and
 * display names. Values are carried as SerializedValue objects holding the enum name and the item
 * name. A set of names, rebuilt lazily when missing, speeds up validity checks. String parsing
 * either throws on an unknown name or falls back to the first item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Exchange;

namespace RENNOTIX.Tools.TypeSystem
{
	[Serializable]
	[G2Type("ZEnumType")]
	public class EnumType : DynamicType
	{
		/// <summary>
		/// itemNames and itemValues are parallel lists: index i in one matches index i in the
		/// other.
		/// </summary>
		private List<string> itemNames;
		private List<uint> itemValues;
		private List<string> itemDisplayNames;
		private List<string> deprecatedItemNames;
		private bool taggedForFullParsing;
		private bool isEditorEnum;
		/// <summary>
		/// Not serialized, so it is null after deserialization and rebuilt on first use of
		/// NameCollection. It is a snapshot of itemNames and does not follow later edits made
		/// through ItemNames.
		/// </summary>
		[NonSerialized]
		private Set<string> nameCollection;

		#region Constructors and Serialization Methods

		public EnumType(string name, List<string> itemNames, List<uint> itemValues, List<string> itemDisplayNames, bool taggedForFullParsing, bool isEditorEnum = false)
			: base(name)
		{
			this.itemNames = itemNames;
			this.itemValues = itemValues;
			this.itemDisplayNames = itemDisplayNames;
			this.taggedForFullParsing = taggedForFullParsing;
			this.isEditorEnum = isEditorEnum;

			this.deprecatedItemNames = new List<string>();

			InitializeNameCollection();
		}

		/// <summary>
		/// Leaves every list null, including deprecatedItemNames.
		/// </summary>
		public EnumType() { }

		#endregion

		#region Properties

		public bool IsEditorEnum
		{
			get
			{
				return this.isEditorEnum;
			}
		}

		public override Type CLRType
		{
			get { return typeof(SerializedValue); }
		}

		public override object DefaultValue
		{
			get
			{
				if (itemNames.Count > 0)
				{
					// The first item is the default; an enum with no items has a null default.
					return new SerializedValue(Name, itemNames[0]);
				}
				else
				{
					return null;
				}
			}
		}

		public IEnumerable<SerializedValue> Items
		{
			get
			{
				foreach (string itemName in itemNames)
				{
					yield return new SerializedValue(Name, itemName);
				}
			}
		}

		public List<string> ItemNames
		{
			get
			{
				return itemNames;
			}
		}

		public List<uint> ItemValues
		{
			get
			{
				return itemValues;
			}
		}

		public List<string> ItemDisplayNames
		{
			get
			{
				return itemDisplayNames;
			}
		}

		public List<string> DeprecatedItemNames
		{
			get
			{
				return deprecatedItemNames;
			}
		}

		public uint ValueForName(string name)
		{
			// An unknown name makes IndexOf return -1, and the list indexer then throws
			// ArgumentOutOfRangeException. With duplicate names, the first match is used.
			// NameForValue behaves the same way for values.
			return itemValues[itemNames.IndexOf(name)];
		}

		public string NameForValue(uint value)
		{
			return itemNames[itemValues.IndexOf(value)];
		}

		public bool IsTaggedForFullParsing
		{
			get
			{
				return taggedForFullParsing;
			}
		}

		/// <summary>
		/// Returns a Set enabling quick lookup of enum names.
		/// </summary>
		public G2Utility.Set<string> NameCollection
		{
			get
			{
				if (nameCollection == null)
				{
					this.InitializeNameCollection();
				}
				return nameCollection;
			}
		}

		private void InitializeNameCollection()
		{
			this.nameCollection = new Set<string>();
			foreach (string itemName in this.itemNames)
			{
				this.nameCollection.Add(itemName);
			}
		}

		#endregion // Properties

		#region Methods

		public override bool IsValueValid(object o)
		{
			if (o == null) return false;
			// Requires the exact SerializedValue type and checks only the item name it holds, not
			// its enum name.
			if (o.GetType() != typeof(SerializedValue)) return false;
			return this.NameCollection.Contains(((SerializedValue)o).Content);
		}

		public SerializedValue SerializedValueFromString(string itemName)
		{
			if (!itemNames.Contains(itemName))
			{
				throw new FormatException(string.Format("Enum {0} does not contain item {1}", Name, itemName));
			}
			return new SerializedValue(Name, itemName);
		}

		public override object FromString(string str)
		{
			return this.SerializedValueFromString(str);
		}

		public override object FromStringOrTypeDefault(string str)
		{
			// Unlike FromString, an unknown name returns DefaultValue instead of throwing.
			if (itemNames.Contains(str))
			{
				return new SerializedValue(Name, str);
			}
			else
			{
				return DefaultValue;
			}
		}

		public string ToString(SerializedValue boxedObject)
		{
			return boxedObject.Content;
		}

		public override string ObjectToString(object o)
		{
			// Any object that is not a SerializedValue throws InvalidCastException.
			return ToString((SerializedValue)o);
		}
		#endregion // Methods
	}
}
