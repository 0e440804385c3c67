/*
 * String helpers on ResourceID that work on its text form: prefix tests, prefix and protocol
 * trimming, and a display name with its last extension removed.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.ResourceEditorHelpers
{
	public static class Extensions
	{
		public static bool IsUnderFolder(this ResourceID id, ResourceID folderID)
		{
			// This is a plain text prefix test, so "a:/ab" counts as under "a:/a".
			return id.ToString().StartsWith(folderID.ToString());
		}

		public static string WithoutLeading(this ResourceID id, ResourceID prefix)
		{
			// Only the prefix's length is used: for prefix "a:/x/" (5 characters), "a:/x/y.z"
			// gives "y.z".
			return id.ToString().Substring(prefix.ToString().Length);
		}

		public static string WithoutProtocol(this ResourceID id)
		{
			return id.ToString().Substring(id.ProtocolName.Length + 1);
		}

		public static string NameWithoutExtension(this ResourceID id)
		{
			if (ResourceID.IsNullOrEmpty(id))
			{
				return "<empty>";
			}

			string name = id.DisplayName;
			// Only the last dot is cut, so "a.b.c" gives "a.b".
			int lastIndex = name.LastIndexOf('.');

			if (lastIndex != -1)
			{
				return name.Substring(0, lastIndex);
			}

			return name;
		}
	}
}
