using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Resource
{
    /// <summary>
    /// Values start at 1, so a default zero value is neither Added, Removed nor Modified.
    /// </summary>
    public enum ResourceChange
    {
        Added = 1,
        Removed = 2,
        Modified = 3,
    }

    /// <summary>
    /// Raised with the kind of change and the affected resource ID.
    /// </summary>
    public delegate void ResourceChangedHandler(ResourceChange change, ResourceID id);
    public delegate void ResourceDatabaseDisconnectedHandler();
}
