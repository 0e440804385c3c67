// File: Program.cs
namespace MaxScriptAccess
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Windows.Forms;

  using RENNOTIX.Tools.Base;
  using RENNOTIX.Tools.G2Utility;

  using Microsoft.Win32;

  /// <summary>
  /// Validates the inputs, locates the tool through settings and registry, then runs the rig script
  /// headless.
  /// </summary>
  static class Program
  {
    [STAThread]
    static int Main(string[] args)
    {
      G2Application m_Application = new G2Application(args, "Code-Tools", false);

      // Exactly two arguments are accepted: the rig file and the trajectory bone name.
      if(args.Length != 2)
      {
        MessageBox.Show("This program must be called with an xmd file and the name of the trajectory bone as a command line", "Morpheme File Error!");
        return 1;
      }			
		
      string xmdPath = args[0];
      string trajectoryBoneName = args[1];

      if (!File.Exists(xmdPath))
      {
        MessageBox.Show(xmdPath + " rig does not exist on disk!", "Morpheme File Error!");
        return 1;
      }

      if(trajectoryBoneName.Length == 0)
      {
        MessageBox.Show("The name of the trajectory bone has not been supplied.");
        return 1;
      }
		
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      // The script reads the rig path and bone name from these variables, so they must be set
      // before the tool is started; the child process inherits them.
      Environment.SetEnvironmentVariable("ANIMPATH", xmdPath);
      Environment.SetEnvironmentVariable("TRAJECTORYBONENAME", trajectoryBoneName);

      string luaFile = Path.Combine(BuildPath.Path, "morpheme\\scripts\\create_rig.lua");
      if( ! File.Exists( luaFile ) )
      {
        MessageBox.Show( luaFile + " does not exist on disk!", "Morpheme File Error!" );
        return 1;
      }
      
      string registryKeyProperty = "MorphemeRegistryKey64Bit";
      string regKey = "";
      try
      {
        // The property name resolves to "MorphemeRegistryKey64Bit_Primary" in the main settings
        // file; its value is a subkey path under HKEY_LOCAL_MACHINE.
        RegistryKey regKeyResult = GetRegistryKeyFromSettingsProperty(Path.Combine(ProjectPath.Path, "settings.xml"), registryKeyProperty + "_Primary");
        if (regKeyResult == null)
        {
          //Throw error
          throw new ApplicationException("Failed to resolve Morpheme Connect installation folder.\nPlease make sure you have at least one of the three previous versions installed.");
        }
        else
        {
          // Reads the key's default value, which is expected to hold the install folder; the
          // executable name is appended to it below.
          regKey = (string)regKeyResult.GetValue("");
        }
      }
      catch(Exception e)
      {
        MessageBox.Show(e.ToString());
        return 1;
      }
		
      // The script path is wrapped in quotes so a build path containing spaces still reaches the
      // tool as one argument.
      string args3 = "-nogui -script \"" + luaFile + "\"";
      ExecuteFile(regKey + "\\morphemeConnect.exe", args3);
      return 0;
    }

    /// <summary>
    /// This function starts the specified executable with the given command line arguments and waits for it
    /// to exit. If the process cannot be started, the error is shown and the program exits.
    /// </summary>
    /// <param name="fullPath">A fully qualified path to the executable to start</param>
    /// <param name="command">The command line arguments passed to the executable</param>
    public static void ExecuteFile(string fullPath, string command)
    {
      ProcessStartInfo startInformation = new ProcessStartInfo()
        {
          CreateNoWindow = false,
          UseShellExecute = false,
          FileName = fullPath,
          Arguments = command
        };		

      try
      {
        Process process = Process.Start(startInformation);
        // Blocks until the tool exits, so this program's exit code of 0 follows the script run.
        process.WaitForExit();
      }
      catch( Exception e )
      {
        MessageBox.Show(e.ToString());
        Environment.Exit(1);
      }
    }

    /// <summary>
    /// This function is use to find and return a value from a settings.xml file by just specifying the name of what you are
    /// looking for.
    /// </summary>
    /// <param name="xmlFilePath">The full path of the settings.xml file.</param>
    /// <param name="searchName">The name to look for in the settings.xml file.</param>
    /// <returns>The value found within the setting.xml file returned as a string.</returns>
    public static string GetFromSettingsXml(string xmlFilePath, string searchName)
    {
      G2Debug.Require(xmlFilePath != null);
      G2Debug.Require(searchName != null);

      string mPath = "";

      System.Xml.XmlDocument docMain = new System.Xml.XmlDocument();
      try
      {
        docMain.Load(xmlFilePath);
        // If no node matches, SelectSingleNode returns null and the exception ends the program
        // through the catch below.
        mPath = docMain.SelectSingleNode(searchName).Value;
      }
      catch( Exception e)
      {
        MessageBox.Show(e.ToString());
        Environment.Exit(1);
      }
      return mPath;
    }

    public static RegistryKey GetRegistryKeyFromSettingsProperty(string settingsFilePath, string propertyName)
    {
      // The XPath selects the value attribute of the matching Property element, so the node's
      // Value is the attribute text.
      string registryKeyPath = GetFromSettingsXml(settingsFilePath, "//Property[@name='" + propertyName + "']/@value");

      return Registry.LocalMachine.OpenSubKey(registryKeyPath);
    }
  }
}
