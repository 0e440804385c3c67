/*
 * Reads a JIRA project ID and per-context component ID lists from the settings node, then files a
 * bug by building a create-issue URL and opening it in the browser. Initialize must succeed before
 * CreateBug is useful: it needs the base URL and create path, a project ID of at least zero, and
 * non-empty tech and game component lists. CreateBug uses the context to pick a component list and
 * passes it with the description to the private BuildUrl, which fills the query map for the base
 * class's BuildUrl.
 */
using System;
using System.Collections.Generic;

using RENNOTIX.Tools.G2Utility;
using System.Xml;

namespace RENNOTIX.ToolsBase.BugDatabase
{
    /// <summary>
    /// Connection to a JIRA-instance-based bug database through its HTML interface
    /// </summary>
    public class ConnectionJiraHtml : ConnectionHtml
    {
        public int ProjectId { get; set; }
        public int[] TechComponentIds { get; set; }
        public int[] GameComponentIds { get; set; }
        
        public override bool Initialize(System.Xml.XmlNode settings)
        {
            bool baseInit = base.Initialize(settings);

            // A missing or blank ID leaves ProjectId unchanged, 0 on a new instance, which still
            // passes the check at the end; non-numeric text makes Convert.ToInt32 throw.
            string projectId = BugDatabase.GetSetting(settings, "/Project", "ID");
            if (!StringUtil.IsNullOrWhiteSpace(projectId))
            {
                ProjectId = System.Convert.ToInt32(projectId);
            }
            
            // IDs is comma-separated, so "12,34" becomes {12, 34}; an empty entry such as "12,,34"
            // throws.
            string techComponentIds = BugDatabase.GetSetting(settings, "/Components/Tech", "IDs");
            if (!StringUtil.IsNullOrWhiteSpace(techComponentIds))
            {
                TechComponentIds = CommaStringToIds(techComponentIds);
            }

            string gameComponentIds = BugDatabase.GetSetting(settings, "/Components/Game", "IDs");
            if (!StringUtil.IsNullOrWhiteSpace(gameComponentIds))
            {
                GameComponentIds = CommaStringToIds(gameComponentIds);
            }

            return baseInit && ProjectId >= 0 && !EnumerableUtil.IsEmpty(TechComponentIds) && !EnumerableUtil.IsEmpty(GameComponentIds);
        }

        // Creates a bug of the given context with the given description
        public override void CreateBug(BugDatabase.Context context, string description)
        {
            string url = null;

            // Build the query
            switch (context)
            {
                case BugDatabase.Context.GAME:
                    url = BuildUrl(GameComponentIds, description);
                    break;

                case BugDatabase.Context.TECH:
                    url = BuildUrl(TechComponentIds, description);
                    break;
            }

            // Bring up the component search form with this query
            LaunchUrl(url);
        }
        private string BuildUrl( int[] componentIds, string description)
        {
            // Add any relevant query parameters
            Dictionary<string, string[]> parameters = new Dictionary<string, string[]>();

            // With ProjectId 100 and components {12, 34}, the query gets pid=100, components=12,
            // components=34 and issuetype=1.
            parameters["pid"] = new string[] { ProjectId.ToString() };
            parameters["components"] = IdsToStrings(componentIds);
            parameters["issuetype"] = new string [] { "1" };

            // A blank description adds no description parameter.
            if(!StringUtil.IsNullOrWhiteSpace(description))
            {
                parameters["description"] = new string[] { description };
            }

            return BuildUrl(parameters);
        }
    }
}
