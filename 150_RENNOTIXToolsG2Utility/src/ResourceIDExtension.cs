/*
 * Extensions converting between strings and ResourceID that treat null and empty the same, so
 * callers can skip separate null checks.
 */
using System.Xml.Serialization;


namespace RENNOTIX.Tools.G2Utility {
	public static class ResourceIDExtension {

		public static ResourceID AsResourceID(this string s) {
			return !string.IsNullOrEmpty(s) ? new ResourceID(s) : ResourceID.Empty;
		}

		public static string AsString(this ResourceID id) {
			return (id != null) ? id.ToString() : string.Empty;
		}

		public static string AsString(this ResourceID id, string emptyString) {
			// Unlike the one-argument overload, an empty id also yields the caller's fallback text
			// rather than its own ToString.
			return (id != null && !id.IsEmpty) ? id.ToString() : emptyString;
		}

		public static bool IsNullOrEmpty(this ResourceID id) {
			return id == null || id.IsEmpty;
		}
	} // class ResourceIDExtension

} // namespace RENNOTIX.Tools.G2Utility
