/*
 * Reads the database connection strings from the "WebServices" section of the project's settings.
 * Each string is looked up by its property name on every access. A missing setting triggers a
 * debug assertion, and the looked-up value is still returned.
 */
namespace RENNOTIX.ToolsBase.Model.StatisticsDB
{
    using RENNOTIX.Tools.G2Utility;

    public sealed class ConnectionHelper
    {
        public static string ConnectionString
        {
            get
            {
                return GetConnectionString("StatisticsDBConnectionString");
            }
        }

        public static string AutoBuildG2ConnectionString
        {
            get { return GetConnectionString("AutobuildDBConnectionString"); }
        }

        private static string GetConnectionString(string propertyName)
        {
            string connectionString = ProjectPath.GetSettingsString("WebServices", propertyName);
            RENNOTIX.Tools.Base.G2Debug.Assert(connectionString != null, "Connection string {0} not defined in project's settings.xml.", propertyName);
            return connectionString;
        }
    }
}
