using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.ToolsBase.BugDatabase;

namespace Tests.BugDatabaseFiling
{
    [TestFixture]
    public class BugDatabaseTests
    {
        private const string JIRA_SETTINGS =
            "<BugDatabase Default='{0}'><JiraHtml>" +
            "<Base URL='http://127.0.0.1:9/jira' CreatePath='{1}' /><Project ID='10100' />" +
            "<Components><Tech IDs='3,7' /><Game IDs='5' /></Components></JiraHtml></BugDatabase>";

        private static XmlNode Settings(string connection, string createPath)
        {
            var document = new XmlDocument();
            document.LoadXml(string.Format(JIRA_SETTINGS, connection, createPath));
            return document.DocumentElement;
        }

        private sealed class RecordingConnection : ConnectionBase
        {
            public BugDatabase.Context context;
            public string description;

            public override void CreateBug(BugDatabase.Context context, string description)
            {
                this.context = context;
                this.description = description;
            }
        }

        [Test]
        public void Initialize_ConfiguresJiraFromTheSettingsAndBuildsItsCreateUrl()
        {
            BugDatabase.Instance.Initialize(Settings("jirahtml", "/secure/CreateIssueDetails!init.jspa"));

            var jira = (ConnectionJiraHtml)BugDatabase.Instance.Connection;
            Assert.AreEqual(10100, jira.ProjectId);
            CollectionAssert.AreEqual(new[] { 3, 7 }, jira.TechComponentIds);
            CollectionAssert.AreEqual(new[] { 5 }, jira.GameComponentIds);
            var parameters = new Dictionary<string, string[]> { { "components", new[] { "3", "7" } }, { "description", new[] { "a b&c" } } };
            Assert.AreEqual("http://127.0.0.1:9/jira/secure/CreateIssueDetails!init.jspa?components=3&components=7&description=a+b%26c", jira.BuildUrl(parameters));
        }

        [Test]
        public void CreateBug_HandsTheContextsTemplateWithTheInfoToTheConnection()
        {
            var connection = new RecordingConnection();
            BugDatabase.Instance.Connection = connection;

            BugDatabase.Instance.CreateBug(BugDatabase.Context.TECH, "Seen in level 3");
            Assert.AreEqual(BugDatabase.Context.TECH, connection.context);
            StringAssert.StartsWith("Overview:", connection.description);
            StringAssert.Contains("Additional notes:" + Environment.NewLine + Environment.NewLine + "Seen in level 3" + Environment.NewLine, connection.description);

            BugDatabase.Instance.CreateBug(BugDatabase.Context.GAME, "Falls through floor");
            StringAssert.StartsWith("Reproduction Rate:", connection.description);
            StringAssert.Contains("Additional info:" + Environment.NewLine + Environment.NewLine + "Falls through floor" + Environment.NewLine, connection.description);
        }

        /// <summary>
        /// Help > Report Bug as the editor sets it up: the database from the shipped editorsettings'
        /// /Settings/Help/BugDatabase, a game bug whose create page (with the scene line) goes to
        /// the browser through xdg-open; a recording xdg-open stands first on PATH here.
        /// </summary>
        [Test]
        public void CreateBug_OpensTheTrackersCreatePageWithTheSceneLine()
        {
            string folder = Path.Combine(Path.GetTempPath(), "bugdb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Environment.GetEnvironmentVariable("PATH");
            try
            {
                string opener = Path.Combine(folder, "xdg-open");
                File.WriteAllText(opener, "#!/bin/sh\nprintf '%s' \"$1\" > \"$0.url\"\n");
                System.Diagnostics.Process.Start("chmod", "+x " + opener).WaitForExit();
                Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
                var settings = new XmlDocument();
                settings.Load(Path.Combine(TestContext.CurrentContext.TestDirectory, "editorsettings.xml"));
                BugDatabase.Instance.Initialize(settings.SelectSingleNode("/Settings/Help/BugDatabase"));

                BugDatabase.Instance.CreateBug(BugDatabase.Context.GAME, "Scene: assembly:/scenes/example.entity");
                for (int i = 0; i < 100 && !File.Exists(opener + ".url"); i++)
                    Thread.Sleep(100);
                string url = File.ReadAllText(opener + ".url");
                StringAssert.StartsWith("http://127.0.0.1:15811/jira/secure/CreateIssueDetails!init.jspa?pid=10000&components=2&issuetype=1&description=", url);
                StringAssert.Contains("Scene%3a+assembly%3a%2fscenes%2fexample.entity", url);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(folder, true);
            }
        }

        [TestCase("Bugzilla", "/create")]
        [TestCase("JiraHtml", " ")]
        public void CreateBug_WithoutAUsableConnection_Throws(string connection, string createPath)
        {
            BugDatabase.Instance.Initialize(Settings(connection, createPath));

            Assert.IsNull(BugDatabase.Instance.Connection);
            Assert.Throws<BugDatabase.NoBugDatabaseException>(() => BugDatabase.Instance.CreateBug(BugDatabase.Context.GAME, "x"));
        }
    }
}
