/*
 * Unchanging pairing of a resource with the user string reported as holding its lock.
 */
namespace RENNOTIX.Tools.Services
{
  public sealed class LockedResource
  {
    private RENNOTIX.Tools.G2Utility.ResourceID resourceID;

    private string user;

    public LockedResource(RENNOTIX.Tools.G2Utility.ResourceID resourceID, string user)
    {
      this.resourceID = resourceID;
      this.user = user;
    }

    public RENNOTIX.Tools.G2Utility.ResourceID ResourceID
    {
      get
      {
        return resourceID;
      }
    }

    public string User
    {
      get
      {
        return user;
      }
    }

    /// <summary>
    /// For example, resource R locked by user U formats as "R (locked by U)".
    /// </summary>
    public override string ToString()
    {
      return string.Format("{0} (locked by {1})", ResourceID, User);
    }
  }
}
