/*
 * Lists the platforms a report can come from; Unknown is value 0 and so is the default.
 */
namespace CrashReport.CrashService
{
    public enum Platform
    {
        Unknown,
        Win64,
        Ps4,
        Xb1
    }
}
