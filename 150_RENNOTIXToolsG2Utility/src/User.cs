using System;
using System.Security.Principal;

using RENNOTIX.Tools.Base;


namespace RENNOTIX.Tools.G2Utility
{
  public static class User
  {
    /// <summary>
    /// Retrieves the current user name.
    /// </summary>
    /// <returns>
    /// Result object containing the user name.
    /// </returns>
    public static Result<string> GetName()
    {
      try
      { 
        WindowsIdentity identity = WindowsIdentity.GetCurrent();

        string     name   = identity.Name;
        
        // if the name contains a domain, split it and remove it
        if (name.Contains(@"\")) { name = name.Split(new string[] { @"\" }, StringSplitOptions.None)[1]; }
        
        return Result.Success(name);
      }
      catch (Exception e) 
      {
        return Result.Failure("Getting user name FAILED: '{0}'", e.ToString());
      }
    }
  }
}
