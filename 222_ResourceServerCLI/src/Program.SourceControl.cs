/*
 * Exposes source-control commands for resources to the command-line program. Each handler passes
 * the command and its items to a shared helper, together with a lambda that calls the matching
 * ResourceSourceControl operation on the shared SourceControl.Instance, and returns the helper's
 * result.
 */
using RENNOTIX.Base.SourceControl;
using RENNOTIX.Tools.Resource;
using System.Collections.Generic;

namespace ResourceServerCLI
{
  partial class Program
  {
    private static bool HandleAddResourceToSourceControl(string command, List<string> items)
    {
      return ExecuteResourceIDCommand(command, items, resourceID => ResourceSourceControl.AddToSourceControl(SourceControl.Instance, resourceID));
    }

    /// <summary>
    /// Check-out uses its own helper because its lambda also receives a get-latest action, which is
    /// forwarded to ResourceSourceControl.CheckOut with the resource ID.
    /// </summary>
    private static bool HandleCheckOut(string command, List<string> items)
    {
      return ExecuteCheckOutCommand(command, items, (resourceID, getLatestAction) => ResourceSourceControl.CheckOut(SourceControl.Instance, resourceID, getLatestAction));
    }

    private static bool HandleGetLatest(string command, List<string> items)
    {
      return ExecuteResourceIDCommand(command, items, resourceID => ResourceSourceControl.GetLatest(SourceControl.Instance, resourceID));
    }

    private static bool HandleRevert(string command, List<string> items)
    {
      return ExecuteResourceIDCommand(command, items, resourceID => ResourceSourceControl.Revert(SourceControl.Instance, resourceID));
    }

    private static bool HandleDelete(string command, List<string> items)
    {
      return ExecuteResourceIDCommand(command, items, resourceID => ResourceSourceControl.Delete(SourceControl.Instance, resourceID));
    }
  }
}
