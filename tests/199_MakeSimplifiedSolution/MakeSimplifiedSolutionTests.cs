/*
 * Tests the MakeSimplifiedSolution program and the VSUtils Solution and Project readers. Each test
 * gets its own temp folder, made in SetUp and deleted in TearDown. WriteSolution builds four
 * projects and three folders with references, a solution dependency, configuration lines and
 * nesting. RunMain loads the program and calls its entry point in-process to get the exit code.
 * The tests check which projects and folders the output keeps and where the reader fails. They
 * also check reading of vcproj references, project files without a namespace, newer header lines
 * and trailing blank lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NUnit.Framework;
using RENNOTIX.ToolsBase.VSUtils;

namespace Tests.MakeSimplifiedSolution
{
	[TestFixture]
	public class MakeSimplifiedSolutionTests
	{
		/// <summary>
		/// CS is the type of every project line, and FOLDER is the type of Outer, Inner and Docs.
		/// </summary>
		const string CS = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
		const string FOLDER = "{2150E333-8FDC-42A3-9474-1A3956D46DE8}";
		/// <summary>
		/// Each entry gets its own GUID, written out by hand so the tests can look it up.
		/// </summary>
		const string A = "{AAAAAAAA-0000-0000-0000-000000000001}";
		const string B = "{BBBBBBBB-0000-0000-0000-000000000002}";
		const string C = "{CCCCCCCC-0000-0000-0000-000000000003}";
		const string D = "{DDDDDDDD-0000-0000-0000-000000000004}";
		const string OUTER = "{EEEEEEEE-0000-0000-0000-000000000005}";
		const string INNER = "{FFFFFFFF-0000-0000-0000-000000000006}";
		const string DOCS = "{99999999-0000-0000-0000-000000000007}";

		string dir;

		[SetUp]
		public void SetUp()
		{
			dir = Path.Combine(Path.GetTempPath(), "MakeSimplifiedSolutionTests." + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(dir, true);
		}

		static string ProjectLine(string type, string name, string path, string guid)
		{
			// Writes only the Project line itself; callers append the sections and EndProject.
			return string.Format("Project(\"{0}\") = \"{1}\", \"{2}\", \"{3}\"\n", type, name, path, guid);
		}

		/// <summary>
		/// Writes one ProjectReference per GUID. Include is always "x", so only the GUID inside
		/// Project links the projects.
		/// </summary>
		void WriteCsproj(string name, params string[] references)
		{
			File.WriteAllText(Path.Combine(dir, name + ".csproj"),
				"<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup>" +
				string.Concat(references.Select(r => "<ProjectReference Include=\"x\"><Project>" + r + "</Project></ProjectReference>")) +
				"</ItemGroup></Project>");
		}

		/// <summary>
		/// A references B (project file, lower-case GUID) and depends on C (solution dependency); D stands alone
		/// inside folder INNER, itself inside OUTER; DOCS is a folder holding a solution item.
		/// </summary>
		string WriteSolution()
		{
			// A refers to B in lower case, but B is still kept at 677, so GUIDs match regardless
			// of case.
			WriteCsproj("A", B.ToLowerInvariant());
			WriteCsproj("B");
			WriteCsproj("C");
			// D refers to A, but nothing refers to D, so selecting A leaves D out.
			WriteCsproj("D", A);
			string sln = Path.Combine(dir, "All.sln");
			// A depends on C only through ProjectDependencies; configurations exist for A and D; D
			// nests in Inner, which nests in Outer.
			File.WriteAllText(sln,
				"Microsoft Visual Studio Solution File, Format Version 12.00\n# Visual Studio 2012\n" +
				ProjectLine(CS, "A", "A.csproj", A) +
				"\tProjectSection(ProjectDependencies) = postProject\n\t\t" + C + " = " + C + "\n\tEndProjectSection\nEndProject\n" +
				ProjectLine(CS, "B", "B.csproj", B) + "EndProject\n" +
				ProjectLine(CS, "C", "C.csproj", C) + "EndProject\n" +
				ProjectLine(CS, "D", "D.csproj", D) + "EndProject\n" +
				ProjectLine(FOLDER, "Outer", "Outer", OUTER) + "EndProject\n" +
				ProjectLine(FOLDER, "Inner", "Inner", INNER) + "EndProject\n" +
				ProjectLine(FOLDER, "Docs", "Docs", DOCS) +
				"\tProjectSection(SolutionItems) = preProject\n\t\treadme.txt = readme.txt\n\tEndProjectSection\nEndProject\n" +
				"Global\n" +
				"\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\n\t\tDebug|x86 = Debug|x86\n\tEndGlobalSection\n" +
				"\tGlobalSection(ProjectConfigurationPlatforms) = postSolution\n" +
				"\t\t" + A + ".Debug|x86.ActiveCfg = Debug|x86\n\t\t" + D + ".Debug|x86.ActiveCfg = Debug|x86\n\tEndGlobalSection\n" +
				"\tGlobalSection(NestedProjects) = preSolution\n\t\t" + D + " = " + INNER + "\n\t\t" + INNER + " = " + OUTER + "\n\tEndGlobalSection\n" +
				"EndGlobal\n");
			return sln;
		}

		static int RunMain(params string[] args)
		{
			// The assembly loads from the test folder; the args array is wrapped as the single
			// parameter, and the result is cast to int as the exit code.
			Assembly program = Assembly.LoadFrom(Path.Combine(TestContext.CurrentContext.TestDirectory, "MakeSimplifiedSolution.exe"));
			return (int)program.EntryPoint.Invoke(null, new object[] { args });
		}

		[Test]
		public void Main_WritesSolutionWithNamedProjectsAndTheirDependencies()
		{
			string input = WriteSolution();
			string output = Path.Combine(dir, "A.sln");

			// Selecting A keeps B through the project reference and C through the solution
			// dependency, and leaves D out.
			Assert.AreEqual(0, RunMain(input, output, "A"));

			var result = new Solution();
			result.Read(output);
			CollectionAssert.AreEquivalent(new[] { "A", "B", "C" }, result.Projects.Select(p => p.Name));
			// The emptied folders (Inner, then Outer) go; the folder holding an item stays.
			Assert.IsNotNull(result.GetProjectByGuid(DOCS));
			Assert.IsNull(result.GetProjectByGuid(INNER));
			Assert.IsNull(result.GetProjectByGuid(OUTER));
			string text = File.ReadAllText(output);
			StringAssert.Contains(A + ".Debug|x86.ActiveCfg = Debug|x86", text);
			// D's GUID is gone entirely, including its configuration and nesting lines.
			StringAssert.DoesNotContain(D, text);
			// A's dependency section on C is kept.
			StringAssert.Contains("\t\t" + C + " = " + C, text);
		}

		[Test]
		public void Main_FailsOnTooFewArgumentsUnknownProjectOrMissingDependency()
		{
			string input = WriteSolution();
			string output = Path.Combine(dir, "out.sln");

			// Two arguments give no project name, so the exit code is 1; an unknown name also
			// gives 1.
			Assert.AreEqual(1, RunMain(input, output));
			Assert.AreEqual(1, RunMain(input, output, "NoSuchProject"));

			// B now refers to a GUID that isn't in the solution, so selecting A fails with 1 and
			// writes no file.
			File.WriteAllText(Path.Combine(dir, "B.csproj"),
				"<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup><ProjectReference Include=\"x\"><Project>{12345678-0000-0000-0000-000000000000}</Project></ProjectReference></ItemGroup></Project>");
			Assert.AreEqual(1, RunMain(input, output, "A"));
			Assert.IsFalse(File.Exists(output));
		}

		[Test]
		public void Solution_ReadRejectsUnknownLinesAndProjectTypes()
		{
			string sln = Path.Combine(dir, "bad.sln");
			// A line the reader doesn't know throws ApplicationException.
			File.WriteAllText(sln, "Microsoft Visual Studio Solution File, Format Version 12.00\n# Visual Studio 2012\nSomething else\n");
			Assert.Throws<ApplicationException>(() => new Solution().Read(sln));

			File.WriteAllText(Path.Combine(dir, "X.fsproj"), "<Project />");
			// Even with the CS type, ReadDependencies refuses the .fsproj file.
			var project = new Project(CS, "X", "X.fsproj", A);
			Assert.Throws<ApplicationException>(() => project.ReadDependencies(dir));
		}

		[Test]
		public void Project_ReadsVcprojReferencesAndMergesSolutionDependencies()
		{
			// References come from ReferencedProjectIdentifier, and a reference without that
			// attribute is skipped; B appears both here and as a solution dependency, yet it is
			// listed once.
			File.WriteAllText(Path.Combine(dir, "V.vcproj"),
				"<VisualStudioProject><References><ProjectReference ReferencedProjectIdentifier=\"" + B + "\" /><ProjectReference /></References></VisualStudioProject>");
			var project = new Project("{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}", "V", "V.vcproj", A);
			project.AddSolutionDependency(B);
			project.AddSolutionDependency(C);

			project.ReadDependencies(dir);

			CollectionAssert.AreEquivalent(new[] { B, C }, project.Dependencies);
		}

		[Test]
		public void Project_ReadsReferencesOfAProjectFileWithoutNamespace()
		{
			// The project file has no msbuild namespace, and its reference is still found.
			File.WriteAllText(Path.Combine(dir, "N.csproj"),
				"<Project Sdk=\"Microsoft.NET.Sdk\"><ItemGroup><ProjectReference Include=\"B.csproj\"><Project>" + B + "</Project></ProjectReference></ItemGroup></Project>");
			var project = new Project(CS, "N", "N.csproj", A);

			project.ReadDependencies(dir);

			CollectionAssert.AreEquivalent(new[] { B }, project.Dependencies);
		}

		[Test]
		public void Solution_ReadsTheVersionLinesOfANewerHeader()
		{
			string sln = Path.Combine(dir, "New.sln");
			// The VisualStudioVersion and MinimumVisualStudioVersion lines are accepted after the
			// header.
			File.WriteAllText(sln,
				"Microsoft Visual Studio Solution File, Format Version 12.00\n# Visual Studio 14\n" +
				"VisualStudioVersion = 14.0.25420.1\nMinimumVisualStudioVersion = 10.0.40219.1\n" +
				ProjectLine(CS, "B", "B.csproj", B) + "EndProject\n" +
				"Global\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\n\t\tDebug|x86 = Debug|x86\n\tEndGlobalSection\nEndGlobal\n");

			var solution = new Solution();
			solution.Read(sln);

			Assert.IsNotNull(solution.GetProjectByName("B"));
		}

		[Test]
		public void Solution_ReadsAFileEndingInBlankLines()
		{
			string sln = Path.Combine(dir, "Blank.sln");
			// Blank lines after EndGlobal don't stop the read.
			File.WriteAllText(sln,
				"Microsoft Visual Studio Solution File, Format Version 12.00\n# Visual Studio 2012\n" +
				ProjectLine(CS, "B", "B.csproj", B) + "EndProject\n" +
				"Global\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\n\t\tDebug|x86 = Debug|x86\n\tEndGlobalSection\nEndGlobal\n\n\n");

			var solution = new Solution();
			solution.Read(sln);

			Assert.IsNotNull(solution.GetProjectByName("B"));
		}
	}
}
