/*
 * Describes one task run within a build as the origin of error messages. It holds the build and
 * task IDs together with the scene resource, platform and label used for display. It builds log
 * and build links into a build robot web service from a base URL. Equality and the hash use only
 * buildID and taskID, so origins that differ only in label, platform or scene compare equal.
 */
using System;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.StatisticsDB
{
    public sealed class TaskExecutionOrigin : IErrorMessageOrigin
    {
        private readonly int buildID;
        private readonly string label;
        public int BuildID
        {
            get { return buildID; }
        }
        private readonly string taskName;
        public string TaskName
        {
            get { return taskName; }
        }
        private readonly int taskID;
        public int TaskID
        {
            get { return taskID; }
        }
        public string Label
        {
            get { return label; }
        }

        private readonly ResourceID sceneResourceID;
        public ResourceID SceneResourceID
        {
            get { return sceneResourceID; }
        }
        private readonly TargetPlatformID platform;
        public TargetPlatformID Platform
        {
            get { return platform; }
        }

        public TaskExecutionOrigin(int buildID, string taskName, int taskID, ResourceID sceneResourceID, TargetPlatformID platform, string label)
        {
            this.buildID = buildID;
            this.taskName = taskName;
            this.taskID = taskID;
            this.sceneResourceID = sceneResourceID;
            this.platform = platform;
            this.label = label;
        }

        public Uri GetLogUrl(string buildRobotURL)
        {
            UriBuilder builder = new UriBuilder(buildRobotURL);
            // Appends log.py to the base path, for example "/robot" or "/robot/" becomes
            // "/robot/log.py"; setting Query replaces any query in the base URL.
            builder.Path = CombineURLPaths(builder.Path, "log.py");
            // Only taskName needs URL encoding, since the two IDs are integers.
            builder.Query = String.Format("b={0}&t={1}&s={2}", buildID, System.Web.HttpUtility.UrlEncode(taskName), taskID);
            return builder.Uri;
        }

        public Uri GetBuildUrl(string buildRobotURL)
        {
            UriBuilder builder = new UriBuilder(buildRobotURL);
            // Replaces any query and fragment in the base URL; the fragment is the build ID as
            // text.
            builder.Query = "namefilter=nightly";
            builder.Fragment = buildID.ToString();
            return builder.Uri;
        }

        public string Name
        {
            get
            {
                // The format indexes are out of argument order: scene, then platform, then build
                // ID and label.
                return String.Format("{0} on {3} (build {1} - {2})", sceneResourceID, buildID, label, platform);
            }
        }

        public override bool Equals(object obj)
        {
            TaskExecutionOrigin o = obj as TaskExecutionOrigin;
            return o != null && buildID == o.buildID && taskID == o.taskID;
        }

        public override int GetHashCode()
        {
            Hasher hasher = new Hasher();
            hasher.Append(buildID);
            hasher.Append(taskID);
            return hasher.Value;
        }

        /// <summary>
        /// A second path starting with "/" is treated as absolute and replaces path1; otherwise
        /// exactly one slash joins the two.
        /// </summary>
        private static string CombineURLPaths(string path1, string path2)
        {
            if (path2.StartsWith("/"))
                return path2;
            if (path1.EndsWith("/"))
                return path1 + path2;
            return path1 + "/" + path2;
        }
    }
}
