using System.Collections.Generic;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Business.Preview
{
	/// <summary>
	/// Reads values of an asset's preview data (its property dictionary).
	/// </summary>
	public static class PreviewInfo
	{
		/// <summary>
		/// The stored text, or an empty string when the preview data lacks the key.
		/// </summary>
		public static string GetPropertyOrDefault(this IDictionary<string, string> previewInfo, string key)
		{
			string value;
			return previewInfo != null && previewInfo.TryGetValue(key, out value) ? value : string.Empty;
		}
	}
}
