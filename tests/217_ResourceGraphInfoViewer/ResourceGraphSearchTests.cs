/*
 * Runs the search tool's entry point inside this process on a graph file written once per fixture,
 * and captures what it prints. Run swaps console output and error for string writers and restores
 * them even if Main throws. The tests check listing and search output, regex case handling and
 * argument errors.
 */
using System;
using System.IO;
using System.Reflection;
using NUnit.Framework;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using Tests.EngineResourceGraphFile;

namespace Tests.ResourceGraphSearch
{
	[TestFixture]
	public class ResourceGraphSearchTests
	{
		private string path;

		[OneTimeSetUp]
		public void WriteGraph()
		{
			path = Path.Combine(Path.GetTempPath(), "search_" + Guid.NewGuid().ToString("N") + ".info.gz");
			ResourceInfoMap.Save(ResourceGraphFileTests.MakeDocument(), path);
		}

		[OneTimeTearDown]
		public void DeleteGraph()
		{
			File.Delete(path);
		}

		/// <summary>
		/// Standard output; what goes to standard error is appended after it.
		/// </summary>
		static string Run(params string[] args)
		{
			TextWriter stdout = Console.Out, stderr = Console.Error;
			var output = new StringWriter();
			var errors = new StringWriter();
			Console.SetOut(output);
			Console.SetError(errors);
			try
			{
				Assembly.LoadFrom(Path.Combine(TestContext.CurrentContext.TestDirectory, "ResourceGraphSearch.exe")).EntryPoint.Invoke(null, new object[] { args });
			}
			finally
			{
				Console.SetOut(stdout);
				Console.SetError(stderr);
			}
			// Only standard output loses its carriage returns; the error text is appended as
			// written.
			return output.ToString().Replace("\r", "") + errors;
		}

		[Test]
		public void Main_PrintsMatchingSourceResourcesSortedWithTheEntitiesThatUseThem()
		{
			StringAssert.StartsWith("assembly:/textures/roof.texture\nassembly:/textures/wall.texture\n\nFound in:\n\nTown\\Market\\Wall:\n  assembly:/textures/wall.texture\n\n"
				+ "Referencing entity not found for assembly:/textures/roof.texture\n", Run("-l", "-s", "TEXTURES", path));
		}

		[Test]
		public void Main_MatchesARegexCaseSensitivelyWithCapitalR()
		{
			StringAssert.StartsWith("assembly:/levels/town.entity\n", Run("-r", "^ASSEMBLY:/LEVELS", path));
			// Capital R matches case-sensitively, so the upper-case pattern finds none of the
			// lower-case paths.
			StringAssert.DoesNotContain("assembly:", Run("-R", "^ASSEMBLY:/LEVELS", path));
		}

		/// <summary>
		/// With path x the read error comes before the bad pattern '(' is parsed;
		/// Main_ReportsABadPattern gives the real file to reach the pattern error.
		/// </summary>
		[TestCase(new[] { "-s", "wall" }, "Usage: ")]
		[TestCase(new[] { "-r", "a", "-s", "b", "x" }, "Only one of -r or -s is permitted, not both\n")]
		[TestCase(new[] { "x", "-s", "b" }, "Path must be the last argument\n")]
		[TestCase(new[] { "-r", "(", "x" }, "Unable to read resource graph")]
		public void Main_ReportsBadArguments(string[] args, string expected)
		{
			StringAssert.Contains(expected, Run(args));
		}

		[Test]
		public void Main_ReportsABadPattern()
		{
			StringAssert.Contains("Unable to parse regex pattern '('", Run("-r", "(", path));
		}
	}
}
