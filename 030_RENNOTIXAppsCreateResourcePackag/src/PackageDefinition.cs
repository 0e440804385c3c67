/*
 * Parses a line-based package definition file into ordered chunk and DLC partitions plus a patch
 * level, checking order and content as it reads. Each line is trimmed and lowercased, then read as
 * an end marker, a comment, a partition header, a patch level setting or a root resource ID. Each
 * resource ID is attached to the most recently declared partition. After reading, empty partitions
 * and a missing patch level are rejected with a FormatException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.CreateResourcePackages
{
	/// <summary>
	///  Stores the desired partitioning for a package.
	/// </summary>
	public class PackageDefinition
	{
		/// <summary>
		/// Chunks come first, and any chunk after a DLC is rejected, so during parsing the last
		/// element is the most recently declared partition.
		/// </summary>
		public IEnumerable<Partition> Partitions
		{
			get { return Chunks.Concat(DLCs); }
		}

		public int PatchLevel { get; private set; }

		public List<Partition> Chunks { get; private set; }

		public List<Partition> DLCs { get; private set; }

		public static PackageDefinition CreateFromFile(FileInfo fileInfo, string platform)
		{
			// -2 marks the patch level as not yet set; valid levels run from -1 to 1000.
			PackageDefinition packageDefinition = new PackageDefinition
			{
				Chunks = new List<Partition>(),
				DLCs = new List<Partition>(),
				PatchLevel = -2
			};

			Regex patchLevelRegex = new Regex(@"\[patchlevel=(-?[0-9]+)\]", RegexOptions.IgnoreCase);
			Regex dlcRegex = new Regex(@"\[dlc patch=(0|1)\]", RegexOptions.IgnoreCase);

			using (var stream = fileInfo.OpenText())
			{
				string line;
				// Starts at -1 and is incremented before use, so line numbers in error messages
				// count from zero.
				int lineNumber = -1;
				while ((line = stream.ReadLine()) != null)
				{
					// Lowercasing happens before any matching, so resource IDs are built from
					// lowercased text.
					line = line.Trim().ToLowerInvariant();

					++lineNumber;

					if (line.StartsWith("#end"))
					{
						break;
					}
					else if (!line.IsEmpty() && !line.StartsWith("#"))
					{
						if (line.StartsWith("[chunk]"))
						{
							if (!packageDefinition.DLCs.IsEmpty())
							{
								throw new FormatException(string.Format("All [chunk] definitions must precede the first [dlc] definition. Encountered at line {0}", lineNumber));
							}

							// Chunk indexes run 0, 1, 2 in order of appearance, and chunks always
							// have Patch set to true.
							packageDefinition.Chunks.Add(new Partition(PartitionType.Chunk, packageDefinition.Chunks.Count, true));
						}
						else
						{
							Match match = dlcRegex.Match(line);
							if (match.Success)
							{
								// For example, "[dlc patch=1]" gives a patched DLC and "[dlc
								// patch=0]" an unpatched one.
								bool patch = match.Groups[1].Value == "1";
								packageDefinition.DLCs.Add(new Partition(PartitionType.DLC, packageDefinition.DLCs.Count, patch));
							}
							else
							{
								match = patchLevelRegex.Match(line);

								if (match.Success)
								{
									int patchLevel = int.Parse(match.Groups[1].Value);
									packageDefinition.PatchLevel = patchLevel;

									// For example, "[patchlevel=-3]" throws here and
									// "[patchlevel=-1]" is accepted; a later patchlevel line
									// overrides an earlier one.
									if (packageDefinition.PatchLevel < -1 || packageDefinition.PatchLevel > 1000)
									{
										throw new FormatException(string.Format("Invalid patchlevel '{0}' on line {1}", patchLevel, lineNumber));
									}
								}
								else if (ResourceID.IsValidResourceID(line))
								{
									if (packageDefinition.Chunks.IsEmpty())
									{
										throw new FormatException(string.Format("A [chunk] definition must precede the first root resource at line {0}", lineNumber));
									}

									ResourceID resourceID = new ResourceID(line);
									resourceID = resourceID.ReplacePlatform(platform);
									packageDefinition.Partitions.Last().Roots.Add(resourceID);
								}
								else
								{
									throw new FormatException(string.Format("Invalid resource id '{0}' encountered at line {1}", line, lineNumber));
								}
							}
						}
					}
				}
			}

			if (packageDefinition.Partitions.Any(p => p.Roots.IsEmpty()))
			{
				throw new FormatException("Empty [chunk] or [dlc] definitions are not allowed");
			}

			if (packageDefinition.PatchLevel == -2)
			{
				throw new FormatException("Patch level was not defined");
			}

			return packageDefinition;
		}

		public class Partition
		{
			public Partition(PartitionType type, int index, bool patch)
			{
				Type = type;
				Index = index;
				Patch = patch;
				Roots = new List<ResourceID>();
			}

			public PartitionType Type { get; private set; }

			public bool Patch { get; private set; }

			public int Index { get; private set; }

			public List<ResourceID> Roots { get; private set; }
		}
	}
}
