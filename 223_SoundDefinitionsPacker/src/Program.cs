/*
 * Packs a sound-definitions resource into a binary SDEF resource. PackResource reads the -t and -m
 * options, loads the masters from the main module, loads the source definitions and fills empty
 * bank IDs from the parent chain through ResolveRalbetroBanks. It then logs ignored and missing
 * keys, writes a header that references each entry's bank, followed by a table of index/reference
 * pairs, and registers the main module and every visited parent as dynamic dependencies. Main just
 * returns 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.SoundModel;
using RENNOTIX.Tools.G2Utility;



namespace SoundDefinitionsPacker
{
	class Program
	{
		static int Main(string[] args)
		{
			return 0;
		}
	}

	public class SoundDefinitionsPacker : IResourcePacker
	{
		public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
		{
			string platformSpecifier = options["t"];
			bool littleEndian = Singleton<TargetPlatformFactory>.Instance[platformSpecifier].LittleEndian;

			string mainModuleName;
			if (!options.TryGetValue("m", out mainModuleName))
			{
				context.ReportError("Missing required -m parameter, can't pack without a main module name.");
				return false;
			}

			try
			{
				// LoadDefinitions fills this set for the source and the first parent only; deeper
				// parents are loaded with null, so their keys are not counted.
				HashSet<string> loadedKeys = new HashSet<string>();
				ResourceID mainModuleID = new ResourceID(mainModuleName);
				List<SoundDefinitionsMaster> masters = SoundDefinitionsMaster.LoadMasters(mainModuleID).ToList();
				SoundDefinitions sdefs = SoundDefinitions.LoadDefinitions(source, masters, loadedKeys);

				List<ResourceID> dynDeps = new List<ResourceID>();

				dynDeps.Add(mainModuleID);

				if (!sdefs.ParentID.IsNullOrEmpty())
				{
					SoundDefinitions parentSdefs = SoundDefinitions.LoadDefinitions(sdefs.ParentID, masters, loadedKeys);
					dynDeps.Add(sdefs.ParentID);
					// Runs after both loads, so parent bank IDs fill only the entries the source
					// left empty.
					ResolveRalbetroBanks(sdefs, parentSdefs, masters, dynDeps);
				}

				LogMissingAndIgnoredKeys(context, sdefs, loadedKeys);

				ResourceHeader header = new ResourceHeader("SDEF", platformSpecifier);
				context.ReportMessage("Packed sdefs:");

				SortedDictionary<int, SoundDefsEntryData> entryData = new SortedDictionary<int, SoundDefsEntryData>();

				// Keys are the entries' positions, so the sorted dictionary keeps source order.
				int entryCounter = 0;
				foreach (SoundDefinitionEntry entry in sdefs.Entries)
				{
					// Stays -1 when the entry has no bank, and that -1 is written to the output.
					int refIndex = -1;

					if (!entry.RalbetroBankID.IsNullOrEmpty())
					{
						ResourceID ralbetroBankId = entry.RalbetroBankID.CreateDerivedResourceID("wwisebank", string.Empty, platformSpecifier);
						refIndex = header.AddReferencedResource(ralbetroBankId);
					}

					entryData[entryCounter++] = new SoundDefsEntryData
					{
						RalbetroBankRefIndex = refIndex
					};

					context.ReportMessage(string.Format("{0}: {1}\n", entry.Key.PadRight(20, ' '), entry.RalbetroBankID));
				}

				using (Stream targetStream = Singleton<ResourceDatabase>.Instance.CreateResource(target))
				{
					// Covers a 4-byte count plus two 4-byte ints per entry; for example, 3 entries
					// give (3*2+1)*4 = 28 bytes.
					header.DataSize = (entryData.Count() * 2 + 1) * 4;
					header.WriteToStream(targetStream, littleEndian);

					EndianBitConverter converter = new EndianBitConverter(!littleEndian);
					targetStream.Write(converter.GetBytes(entryData.Count), 0, 4);
					foreach (KeyValuePair<int, SoundDefsEntryData> pair in entryData)
					{
						targetStream.Write(converter.GetBytes(pair.Key), 0, 4);
						targetStream.Write(converter.GetBytes(pair.Value.RalbetroBankRefIndex), 0, 4);
					}

					targetStream.Flush();
				}

				Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(dynDeps); // force a dependency on the main module

				return true;
			}
			catch (SoundDefinitions.InvalidMasterNameException ex)
			{
				context.ReportError(string.Format("A sound definition referenced an invalid SoundDefinitionsMaster: {0}", ex.Message));
				return false;
			}
			catch (Exception ex)
			{
				context.ReportError(string.Format("Exception caught {0}", ex.Message));
				return false;
			}
		}

		/// <summary>
		/// Walks up the parent chain one level per call. At each index where the child entry has no
		/// bank ID and the parent's has one, the whole parent entry, key included, replaces the
		/// child's. Nearer parents therefore win, because later levels only fill slots that are
		/// still empty. Entries are matched by index, so the child needs at least as many entries
		/// as each parent.
		/// </summary>
		private void ResolveRalbetroBanks(SoundDefinitions sdefs, SoundDefinitions parentDefs, List<SoundDefinitionsMaster> masters, List<ResourceID> dynDeps)
		{
			for (int i = 0; i < parentDefs.Entries.Count; ++i)
			{
				SoundDefinitionEntry parentEntry = parentDefs.Entries[i];

				if (sdefs.Entries[i].RalbetroBankID.IsNullOrEmpty() && !parentEntry.RalbetroBankID.IsNullOrEmpty())
				{
					sdefs.Entries[i] = parentEntry;
				}
			}

			if (!parentDefs.ParentID.IsNullOrEmpty())
			{
				SoundDefinitions newParent = SoundDefinitions.LoadDefinitions(parentDefs.ParentID, masters, null);
				dynDeps.Add(parentDefs.ParentID);
				ResolveRalbetroBanks(sdefs, newParent, masters, dynDeps);
			}
		}

		/// <summary>
		/// Ignored keys are loaded keys that no entry defines; missing keys are entries still
		/// without a bank after resolution. Both lists are sorted and reported as errors.
		/// </summary>
		private void LogMissingAndIgnoredKeys(IResourcePackerContext context, SoundDefinitions sdefs, HashSet<string> loadedKeys)
		{
			HashSet<string> definedKeys = new HashSet<string>();
			definedKeys.AddRange(from entry in sdefs.Entries
								 select entry.Key);

			HashSet<string> ignoredKeys = loadedKeys.ToHashSet();
			ignoredKeys.ExceptWith(definedKeys);

			List<string> ignoredKeysList = 
				(from o in ignoredKeys
				 orderby o
				 select o).ToList();

			if (ignoredKeysList.Any())
			{
				context.ReportError("** Ignored keys:");
				context.ReportError("");
				foreach (string key in ignoredKeysList)
				{
					context.ReportError(key);
				}
				context.ReportError("");
			}

			List<string> missingKeysList =
				(from o in (from entry in sdefs.Entries
							where entry.RalbetroBankID == null || entry.RalbetroBankID.IsEmpty
							select entry.Key)
				 orderby o
				 select o)
				 .ToList();

			if (missingKeysList.Any())
			{
				context.ReportError("** Missing keys:");
				context.ReportError("");
				foreach (string key in missingKeysList)
				{
					context.ReportError(key);
				}
				context.ReportError("");
			}
		}

		/// <summary>
		/// Holds one packed entry's index into the header's referenced resources.
		/// </summary>
		public class SoundDefsEntryData
		{
			public int RalbetroBankRefIndex { get; set; }
		}
	}
}
