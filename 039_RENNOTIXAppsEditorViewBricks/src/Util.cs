/*
 * Extension method: a resource ID counts as a brick when valid and its extension equals "brick"
 * exactly.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.Bricks
{
   public static class Util
   {
      public static bool IsBrick(this ResourceID resourceId)
      {
         return resourceId.IsValid &&
                resourceId.Extension == "brick";
      }
   }
}
