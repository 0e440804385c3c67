using System.Collections.Generic;
using System.Configuration;
using System.Windows.Forms;

namespace Metrics
{
  /// <summary>
  /// Singleton Class to read in and store configuration from files passed in.
  /// </summary>
  public class MetricsConfig
  {
    //The following is an implementation of the "Initialization On Demand Holder" singleton pattern
    private class InternalInstance
    {
      /// <summary>
      /// The empty static constructor keeps the singleton from being created before Instance is
      /// first read.
      /// </summary>
      static InternalInstance() { }
      internal static readonly MetricsConfig Instance = new MetricsConfig();
    }

    public static MetricsConfig Instance
    {
      get { return InternalInstance.Instance; }
    }

    public string ConfigFile { get; set; }

    /// <summary>
    /// Both lists are returned by reference, so callers that modify them change them for every user
    /// of the singleton.
    /// </summary>
    private List<string> tableExceptionList = new List<string>();
    private List<string> columnExceptionList = new List<string>();

    public MetricsConfig()
    {
      ConfigFile = "";
      tableExceptionList.Add("Metadata");
      tableExceptionList.Add("Session");
      tableExceptionList.Add("UserPermissions");

      columnExceptionList.Add("MetadataId");
      columnExceptionList.Add("SessionID");
    }

    /// <summary>
    /// Gets application settings from the invidual's config file if the file was specified through ConfigFile.
    /// </summary>
    /// <param name="key"></param>
    /// <returns>The value of the setting</returns>
    public string GetAppSetting(string key)
    {
      // Only an empty string is checked; a null ConfigFile reaches the configuration API.
      if (ConfigFile == "")
      {
        MessageBox.Show("[MetricsConfig]: Configuration file wasn't specified");
        return "";
      }

      //Open the deciated config file, ConfigFile, to read settings
      ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
      configMap.ExeConfigFilename = ConfigFile;
      Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);

      // A key absent from appSettings yields a null entry, so an empty string is returned.
      KeyValueConfigurationElement setting = config.AppSettings.Settings[key];
      if (setting == null)
      {
        return "";
      }
      return setting.Value; 
    }

    /// <summary>
    /// Returns the list of tables the user should not be able to edit
    /// </summary>
    /// <returns>List of table names</returns>
    public List<string> GetTableExceptionList()
    {
      return tableExceptionList;
    }

    /// <summary>
    /// Returns the list of columns the user should not be able to edit
    /// </summary>
    /// <returns>List of column names</returns>
    public List<string> GetColumnExceptionList()
    {
      return columnExceptionList;
    }
  }
}
