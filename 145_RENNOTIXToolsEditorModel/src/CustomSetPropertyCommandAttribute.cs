using System;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Model {

	/// <summary>
	/// Declares that an entity implements a custom method for setting its properties
	/// (e.g. when the property setters have side effects).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class CustomSetPropertyCommandAttribute : Attribute {

		/// <summary>
		/// Set once by the constructor and read-only afterwards.
		/// </summary>
		private string name;

		/// <summary>
		/// The name passed here is exposed unchanged through Name.
		/// </summary>
		public CustomSetPropertyCommandAttribute(string name)
			: base() {
			this.name = name;
		}

		public string Name {
			get {
				return name;
			}
		}
	}
}
