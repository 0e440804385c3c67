/*
 * Exposes the executable directory path and its validity by forwarding both to BuildPath.
 */
namespace RENNOTIX.Tools.G2Utility
{
    public static class ExecutableDirectory
    {
        public static string Path
        {
            get
            {
                return BuildPath.Path;
            }
        }
        public static bool IsValid
        {
            get { return BuildPath.IsValid; }
        }
    }
}
