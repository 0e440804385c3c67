using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Text;

using RENNOTIX.Tools.G2Utility;
using System.Web;

namespace RENNOTIX.ToolsBase.BugDatabase
{
    /// <summary>
    /// Connection for HTML-based browser interfaces to bug databases
    /// </summary>
    public abstract class ConnectionHtml : ConnectionBase
    {
        /// <summary>
        /// Cached so every split reuses the same separator array.
        /// </summary>
        private static char[] STRING_SPLIT_COMMA = ",".ToCharArray();

        /////////////////////////////////////
        // SETTINGS

        /// <summary>
        /// The base URL to build all queries with
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// The path used to create a new bug
        /// </summary>
        public string CreatePath { get; set; }


        /////////////////////////////////////
        // GENERAL OPERATIONS 

        public override bool Initialize(System.Xml.XmlNode settings)
        {
            bool baseInit = base.Initialize(settings);

            BaseUrl = BugDatabase.GetSetting(settings, "/Base", "URL");
            CreatePath = BugDatabase.GetSetting(settings, "/Base", "CreatePath");

            // Both the URL and create path must be non-blank, because BuildUrl concatenates them
            // directly.
            return baseInit && !StringUtil.IsNullOrWhiteSpace(BaseUrl) && !StringUtil.IsNullOrWhiteSpace(CreatePath);
        }
        
        /// <summary>
        /// Build a complete URL from the create path and a map of query parameters
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public string BuildUrl(Dictionary<string, string[]> parameters)
        {
            // Build a request query string for everything in the query
            StringBuilder query = new StringBuilder();
            // The separator starts empty so the first pair gets no leading "&".
            string separation = "";
            foreach (KeyValuePair<string, string[]> param in parameters)
            {
                // A key with several values is repeated, e.g. components [3, 7] gives
                // "components=3&components=7".
                foreach (string value in param.Value)
                {
                    // Only values are URL-encoded; keys are written as given.
                    query.AppendFormat("{0}{1}={2}", separation, param.Key, HttpUtility.UrlEncode(value));
                    separation = "&";
                }
            }

            // Build and return the url with the query
            string url = string.Format("{0}{1}?{2}", BaseUrl, CreatePath, query);
            return url;
        }

        /////////////////////////////////////
        // UTILITY FUNCTIONS

        public static void LaunchUrl(string url)
        {
            if (!StringUtil.IsNullOrWhiteSpace(url))
            {
                // Hands the URL to the shell, which opens it in the default browser; Mono's shell
                // does not open URLs, so there xdg-open does.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    Process.Start("xdg-open", "\"" + url + "\"");
                }
                else
                {
                    Process.Start(url);
                }
            }
        }

        protected static string[] IdsToStrings(int[] ids)
        {
            return ids.Select(i => i.ToString()).ToArray();
        }
        protected static int[] CommaStringToIds(string commaSeparated)
        {
            // Any blank or non-numeric entry, such as a trailing comma in "3,7,", makes
            // Convert.ToInt32 throw.
            return commaSeparated.Split(STRING_SPLIT_COMMA).Select(s => Convert.ToInt32(s)).ToArray();
        }
    }
}
