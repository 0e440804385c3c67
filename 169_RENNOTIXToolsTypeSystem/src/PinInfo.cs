using System;
using System.IO;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Tools.TypeSystem
{
	/// Representation of pin information in an Entity. Pin names must be unique within an entity.
	[Serializable]
	[G2Type ("SEntityPinDescriptor")]
	public struct PinInfo
	{
		/// The pin name. Must be unique within an entity.
		[G2Name ("sName")]
		private string name;

		/// The display name for the pin, no uniqueness guarantees are made.
		[G2Name ("sDisplayName")]
		private string displayName;
		
		/// Data type for the pin.
		[G2Name ("type")]
		private ResourceID type;

		/// Help text to display.
		[G2Name ("sHelpText")]
		private string helpText;

		/// Placeholder pins are removed on collect.
		[G2Name ("bIsPlaceholder")]
		private bool isPlaceholder;
		
		/// Constructs a pin, null strings are replaced by the empty string.
		public PinInfo (string name, string displayName, ResourceID type, string helpText, bool isPlaceholder)
		{
			// Null strings become empty strings, so Serialize never writes a null.
			this.name = name != null ? name : "";
			this.displayName = displayName != null ? displayName : "";
			this.type = type;
			this.helpText = helpText != null ? helpText : "";
			this.isPlaceholder = isPlaceholder;
		}
		/// <summary>
		/// Convenience overload for a pin that is not a placeholder.
		/// </summary>
		public PinInfo (string name, string displayName, ResourceID type, string helpText)
			: this (name, displayName, type, helpText, false)
		{
		}
		
		/// Deserialize a pin from a resource.
		public static PinInfo Deserialize (Stream stream)
		{
			// The read order must match Serialize exactly: name, display name, type, help text,
			// placeholder flag.
			var name = SerializationHelper.DeserializeString (stream);
			var displayName = SerializationHelper.DeserializeString (stream);
			ResourceID type = SerializationHelper.DeserializeResourceID (stream);
			var helpText = SerializationHelper.DeserializeString (stream);
			// Any nonzero value reads as true. Serialize only writes 1 or 0.
			var isPlaceholder = SerializationHelper.DeserializeInt (stream) != 0;
			return new PinInfo (name, displayName, type, helpText, isPlaceholder);
		}

		/// Serialize a pin to a resource.
		public static void Serialize (Stream stream, PinInfo pinInfo)
		{
			// The write order must stay in step with Deserialize.
			SerializationHelper.SerializeString (stream, pinInfo.name);
			SerializationHelper.SerializeString (stream, pinInfo.displayName);
			SerializationHelper.SerializeResourceID (stream, pinInfo.type);
			SerializationHelper.SerializeString (stream, pinInfo.helpText);
			SerializationHelper.SerializeInt (stream, pinInfo.isPlaceholder ? 1 : 0);
		}

		/// Returns the name of this pin.
		/// Pin names are unique per entitytype.
		public String Name
		{
			get {
				return name;
			}
		}

		public String DisplayName
		{
			get {
				return displayName;
			}
		}
		
		public String HelpText 
		{
			get {
				return helpText;
			}
		}

		/// Data type of the pin.
		public ResourceID DataTypeID
		{
			get {
				return type;
			}
		}

		/// True if this is a placeholder pin that will be removed after collect.
		public bool IsPlaceholder
		{
			get {
				return isPlaceholder;
			}
		}
	}
}
