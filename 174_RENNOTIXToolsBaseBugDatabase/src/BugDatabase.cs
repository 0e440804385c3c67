using System;
using System.Linq;
using System.Text;
using System.Xml;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.BugDatabase
{
    /// <summary>
    /// Singleton class representing a Bug Database
    /// Bug Databases are a collection of usable bug-filing mechanisms 
    /// designed to work in an interface-agnostic fashion
    /// </summary>
    public class BugDatabase
    {
        /// <summary>
        /// Created eagerly when the type loads, but stays unusable until Initialize finds a working
        /// connection.
        /// </summary>
        public static BugDatabase Instance = new BugDatabase();

        public class NoBugDatabaseException : Exception
        {
            public NoBugDatabaseException() : base() { }
        }
        
        /////////////////////////////////////
        // MEMBERS

        public ConnectionBase Connection { get; set; }
        #region //private
        private XmlNode Settings { get; set; }
        #endregion

        public enum Context
        {
            GAME,
            TECH
        }

        /////////////////////////////////////
        // GENERAL OPERATIONS

        /// <summary>
        /// Initialize the Database
        /// </summary>
        /// <param name="settings"></param>
        public void Initialize(XmlNode settings)
        {
            // Clear the Connection
            Connection = null;

            // Set the XML settings as local
            Settings = settings;

            // Get the app-specific override
            string connectionApp = G2Application.Instance.GetApplicationOption("BugDatabase");

            // Get the default if nothing was found
            if (StringUtil.IsNullOrWhiteSpace(connectionApp))
            {
                // Only the root node's own "Default" attribute is read here, since an empty
                // section makes the XPath ".", which selects the settings node itself.
                connectionApp = GetSetting(Settings, "", "Default");
            }

            // Intialize a new one from that setting
            ConnectionBase newConnection = null;
            string sectionIDString = null;
            // Matching is case-insensitive, so "JiraHtml" and "jirahtml" both pick the Jira
            // connection; any other value leaves the section null and no connection is made.
            if (connectionApp != null && connectionApp.ToLower() == "jirahtml")
            {
                newConnection = new ConnectionJiraHtml();
                sectionIDString = "/JiraHtml";
            }

            // Get the  settings node for the new Connection
            XmlNode connectionSettings = GetSubSection(Settings, sectionIDString);

            // Initialize the new connection
            if (newConnection != null && newConnection.Initialize(connectionSettings))
            {
                Connection = newConnection;
            }
        }

        /// <summary>
        /// Create a new bug with the given context and description
        /// </summary>
        /// <param name="context"></param>
        /// <param name="additionalInfo"></param>
        public void CreateBug(Context context, string additionalInfo = "")
        {
            // No Connection was set, throw
            if (Connection == null)
            {
                // Thrown when Initialize never ran or found no usable connection settings.
                throw new NoBugDatabaseException();
            }

            // Build the bug description based on the relevant info we have
            string description = null;
            // A context outside GAME and TECH leaves the description null, so the connection
            // receives a null description.
            switch (context)
            {
                case Context.GAME:
                    description = GameBugDescription(additionalInfo);
                    break;

                case Context.TECH:
                    description = TechBugDescription(additionalInfo);
                    break;
            }

            // Create the bug!
            Connection.CreateBug(context, description);
        }
        
        /////////////////////////////////////
        // DESCRIPTION TEMPLATES

        /// <summary>
        /// Creates the Tech description with provided additional info
        /// </summary>
        /// <param name="additionalInfo"></param>
        /// <returns></returns>
        private static string TechBugDescription(string additionalInfo)
        {
            StringBuilder b = new StringBuilder();

            b.AppendLine("Overview:");
            b.AppendLine("");
            b.AppendLine("Reproduction steps:");
            b.AppendLine("");
            b.AppendLine("");
            b.AppendLine("");
            b.AppendLine("Result:");
            b.AppendLine("Expected Result:");
            b.AppendLine("");
            b.AppendLine("Workaround:");
            b.AppendLine("");
            b.AppendLine("Additional notes:");
            b.AppendLine("");
            
            // The caller's text sits under "Additional notes:", between the blank template
            // headings above and the build and debug fields below.
            b.AppendLine(additionalInfo);

            b.AppendLine("");
            b.AppendLine("");
            b.AppendLine("Debug Info and screenshots attached to bug:");

            b.AppendLine("");
            b.AppendLine("Repro-rate: X/X - XXX%");
            b.AppendLine("");
            b.AppendLine("Build(s) used: ");

            b.AppendLine("Build version: ");
            b.AppendLine("Console: ");
            b.AppendLine("Virtual Memory: ");
            b.AppendLine("Data from: ");
            b.AppendLine("Data downloaded via: ");
            b.AppendLine("");
            b.AppendLine("Crashlog:");
            b.AppendLine("");
            b.AppendLine("");

            return b.ToString();
        }

        /// <summary>
        /// Creates the Game description with provided additional info
        /// </summary>
        /// <param name="additionalInfo"></param>
        /// <returns></returns>
        private static string GameBugDescription(string additionalInfo)
        {
            StringBuilder b = new StringBuilder();

            b.AppendLine("Reproduction Rate:");
            b.AppendLine("");
            b.AppendLine("Main Description:");
            b.AppendLine("");
            b.AppendLine("Additional info:");
            b.AppendLine("");
            
            // The caller's text sits under "Additional info:", ahead of the reproduction steps and
            // debug sections.
            b.AppendLine(additionalInfo);
            
            b.AppendLine("");
            b.AppendLine("Reproduction steps:");
            b.AppendLine("");
            b.AppendLine("Debug info:");

            return b.ToString();
        }

        /////////////////////////////////////
        // XML SETTINGS ACCESSSORS

        /// <summary>
        /// Get an XML sub-section from the passed in node
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="section"></param>
        /// <returns></returns>
        internal static System.Xml.XmlNode GetSubSection(XmlNode settings, string section)
        {
            // A null section means no connection type was matched, so nothing is looked up.
            if (settings == null || section == null)
            {
                return null;
            }

            // Try to query from here
            try
            {
                // Return the section
                return settings.SelectSingleNode("." + section);
            }
            // catch any exceptions
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Retrieve a setting at the given section and key
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        internal static string GetSetting(System.Xml.XmlNode settings, string section, string key)
        {
            // Get the section
            XmlNode settingsNode = BugDatabase.GetSubSection(settings, section);

            // Sanity check and get the value attribute
            if (settingsNode != null && settingsNode.Attributes != null)
            {
                XmlAttribute attr = settingsNode.Attributes[key];
                if (attr != null)
                {
                    return attr.Value;
                }
            }

            // Null covers a missing node, a node without attributes and a missing key alike.
            return null;
        }

    }
}
