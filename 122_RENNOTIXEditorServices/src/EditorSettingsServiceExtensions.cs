/*
 * Adds a lookup over IEditorSettingsService that returns the first matching attribute value for a
 * settings path, or a caller-given default.
 */
using RENNOTIX.Tools.Base;
using System.Xml;

namespace RENNOTIX.Editor.Services
{
    public static class EditorSettingsServiceExtensions
    {
		public static string GetValueOrDefault(this IEditorSettingsService settings, string nodePath, string attributeName, string defaultValue)
        {
            G2Debug.AssertNotNull(settings);
            G2Debug.AssertNotEmpty(nodePath, attributeName);

            // Occurrences and nodes are scanned in enumeration order and the first node carrying
            // the attribute wins; nodes whose Attributes is null (non-element nodes) are skipped,
            // and no match at all falls through to the default.
            foreach (IXmlNodeListOccurence occurence in settings.GetEditorSettingsNodes(nodePath))
                foreach (XmlNode value in occurence.Nodes)
                    if (value.Attributes != null && value.Attributes[attributeName] != null)
                        return value.Attributes[attributeName].Value;

            return defaultValue;
        }
    }
}
