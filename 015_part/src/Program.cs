/*
 * Reads ProjectPath.Path from ten parallel callers, then sets its private static isValid flag to
 * false by reflection, for 10000 rounds.
 */
using System;
using System.Threading.Tasks;
using System.Reflection;
using RENNOTIX.Tools.G2Utility;

public class Program
{
  public static void Main ()
  {
    for (var i = 0; i < 10000; i++)
    {
      Parallel.For (0, 10, (j) =>
        {
          UseProjectPath(j);
        });
      // Parallel.For returns only after all ten reads finish, so the flag is never cleared during
      // a read.
      ResetProjectPathInitialization ();
    }
  }

  static string UseProjectPath (int j)
  {
    var result = ProjectPath.Path;
    var trimmed = result.TrimEnd(new[] { '\\', '/' });
    return trimmed;
  }

  static void ResetProjectPathInitialization()
  {
    var field = typeof(ProjectPath).GetField ("isValid", BindingFlags.Static | BindingFlags.NonPublic);
    field.SetValue (null, false);
  }

}
