/*
 * Holds a language code together with two display-name strings: displayName and
 * ralbetroDisplayName.
 */
namespace G2RalbetroDataImportProcessing
{
    public struct LanguageEntry
    {
        public string code;
        public string displayName;
        public string ralbetroDisplayName;
    }
}
