/*
 * Reads and writes a small text record for a derived resource: a version line, the resource's own
 * version ID, then one line per dependency version ID. ToFileAsync ends each line with AppendLine,
 * and FromFileAsync splits on Environment.NewLine, so the two agree on line endings. A record
 * written here reads back with Version equal to CurrentVersion and its dependencies in ID order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.Linq;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace resourceserver
{
	class BuildInfo
	{
		public ResourceVersionID ResourceVersionID { get; private set; }
		public List<ResourceVersionID> Dependencies { get; private set; }
		public int Version { get; private set; }

		private const string VersionMarker = "version*";
		public static readonly int CurrentVersion = 2;
		public static readonly int MinSupportedVersion = 1;

		public static async Task<BuildInfo> FromFileAsync(string filePath)
		{
			try
			{
				string buildInfo;
				using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
				using (var reader = new StreamReader(stream))
				{
					buildInfo = await reader.ReadToEndAsync().ConfigureAwait(continueOnCapturedContext: false);
				}
				// RemoveEmptyEntries drops blank lines, including the one after the final
				// AppendLine, so a record with no dependencies has exactly two lines.
				var buildInfoLines = buildInfo.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
				if (buildInfoLines.Length < 2) { throw new FormatException($"Invalid format - too few lines in {filePath}"); }

				var version = buildInfoLines[0];
				if (!version.StartsWith(VersionMarker)) { throw new FormatException($"Invalid format - version line not valid in {filePath}"); }

				int versionNumber;
				// The number must follow the marker directly: "version*2" yields 2, while
				// "version*" or "version*x" fails to parse.
				if (!int.TryParse(version.Substring(VersionMarker.Length), out versionNumber)) { throw new FormatException($"Invalid format - version line not valid in {filePath}"); }

				// Only versions 1 through 2 load; a file claiming 0 or 3 throws instead of being
				// read.
				if (versionNumber < MinSupportedVersion || versionNumber > CurrentVersion)
				{
					throw new FormatException($"Unsupported version {versionNumber} in {filePath}");
				}

				var rvid = ResourceVersionID.FromString(buildInfoLines[1]);

				var rtn = new BuildInfo
				{
					Dependencies = new List<ResourceVersionID>(),
					Version = versionNumber,
					ResourceVersionID = rvid
				};

				// Every line after the second is a dependency, each parsed the same way as the
				// resource's own ID.
				rtn.Dependencies.AddRange(buildInfoLines.Skip(2).Select(depId => ResourceVersionID.FromString(depId)));

				G2Debug.Assert(rtn.Dependencies.All(dep => dep.ID.IsRooted));

				return rtn;
			}
			catch (FileNotFoundException)
			{
				// A missing file yields null rather than an exception; format errors and other I/O
				// failures still propagate.
				return null;
			}
		}

		public static async Task ToFileAsync(ResourceID rid, MD5 md5, IReadOnlyCollection<ResourceVersionID> dependencies, string filePath)
		{
			G2Debug.Assert(rid.IsDerived);
			G2Debug.Assert(dependencies.All(id => id.ID.IsRooted));

			var buildInfo = new StringBuilder();
			buildInfo.Append(VersionMarker).AppendLine(CurrentVersion.ToString());
			buildInfo.AppendLine(ResourceVersionID.Create(rid, md5).ToString().ToLowerInvariant());
			
			// Line order follows the dependency IDs, not the order of the collection passed in.
			foreach (var relativeId in dependencies.OrderBy(d => d.ID))
			{
				G2Debug.Assert(relativeId.MD5 != null);
				buildInfo.AppendLine(relativeId.ToString().ToLowerInvariant());
			}

			// FileMode.Create truncates an existing record before the new text is written.
			using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
			using (var writer = new StreamWriter(stream))
			{
				await writer.WriteAsync(buildInfo.ToString()).ConfigureAwait(continueOnCapturedContext: false);
			}
		}
	}
}
