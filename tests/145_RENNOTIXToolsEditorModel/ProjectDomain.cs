using System;
using System.IO;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;

namespace Tests.EditorModel
{
	/// <summary>
	/// Runs a test body in its own application domain over a fresh project folder (the project path
	/// and the resource locator are per process), so files of the model resolve into that folder.
	/// </summary>
	internal static class ProjectDomain
	{
		public static void Run(CrossAppDomainDelegate body)
		{
			string project = Path.Combine(Path.GetTempPath(), "editormodel-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(project, "assembly"));
			File.WriteAllText(Path.Combine(project, "project-settings.ini"), "[G2]\n");
			File.WriteAllText(Path.Combine(project, "resource-config.ini"), "[resource-protocols]\nassembly=project:/assembly\n");
			Directory.CreateDirectory(Path.Combine(project, "G2Dist"));
			File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "G2Dist", "EntitySceneVersion123.xsd"), Path.Combine(project, "G2Dist", "EntitySceneVersion123.xsd"));
			var domain = AppDomain.CreateDomain("editormodel", null, new AppDomainSetup { ApplicationBase = TestContext.CurrentContext.TestDirectory });
			try
			{
				domain.SetData("project", project);
				domain.DoCallBack(StartApplication);
				domain.DoCallBack(body);
			}
			finally
			{
				// The domain stays loaded: under Mono 6.8 a domain that writes a scene after another
				// one that wrote one was unloaded crashes the process (SIGSEGV in NestedDictionary).
				Directory.Delete(project, true);
			}
		}

		public static string Project
		{
			get { return (string)AppDomain.CurrentDomain.GetData("project"); }
		}

		static void StartApplication()
		{
			// No resource server is spawned for the temporary project: one would outlive the domain.
			RENNOTIX.Tools.Resource.ResourceDatabase.DefaultConnectBehavior = RENNOTIX.Tools.Resource.ResourceDatabase.ConnectBehavior.OnlyAcceptIncomingConnections;
			new G2Application(new[] { "-ao", "ProjectPath", Project }, "Tests", false, false, false);
		}
	}
}
