/*
 * Helpers for mixing WPF into Windows Forms. They make sure a WPF Application exists, host a WPF
 * element inside a Forms control, and read a file name from an OpenFileDialog through reflection.
 */
using System;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.Reflection;


namespace RENNOTIX.Tools.G2Utility
{
  public static class WinFormsUtil
  {
    public static void InitializeWpf()
    {
      // Creating an Application sets Application.Current, so later calls do nothing; the new
      // instance does not need to be stored.
      if (System.Windows.Application.Current == null)
        new System.Windows.Application();
    }

    public static Control EmbedWpf(this Control winFormControl, UIElement wpfElement)
    {
      ElementHost host = new G2ElementHost() { Dock = DockStyle.Fill, Child = wpfElement };
      
      winFormControl.Controls.Add(host);

      // Returns the host rather than the parent control, so callers can reconfigure or remove it.
      return host;
    }

    public static string GetInvalidFilename(this OpenFileDialog dialog)
    {
      if (dialog == null)
        return null;

      try 
      {
        PropertyInfo property = dialog.GetType().GetProperty("FileNamesInternal", BindingFlags.Instance | BindingFlags.NonPublic);

        if (property == null)
          return null;

        string[] fileNames = property.GetValue(dialog, null) as string[];
        
        if ((fileNames == null) ||
            (fileNames.Length < 1))
          return null;

        return fileNames[0].Trim();
      }
      catch (Exception) 
      {
        return null;
      }
    }

  }
}
