using System;

namespace RENNOTIX.Tools.TypeSystem {

	/// <summary>
	/// Used by runtime generated types so that custom serializers can use generated type field to type id mappings.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class G2FieldTypeAttribute : Attribute {
		/// <summary>
		/// Holds the type name of the field's value as the source tool knows it; the binary writer
		/// reads it to tell resource pointer fields from plain resource IDs.
		/// </summary>
		private string g2TypeName;

		public G2FieldTypeAttribute(string g2TypeName) {
			this.g2TypeName = g2TypeName;
		}

		public string G2TypeName {
			get { return g2TypeName; }
		}
	}
}
