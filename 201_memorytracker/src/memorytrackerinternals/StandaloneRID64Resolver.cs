/*
 * Resolves 64-bit resource IDs to names through a RuntimeResourceIDMap loaded once in the
 * constructor. If loading throws an IOException, an error dialog is shown and the resolver carries
 * on with the map as it is; the ulong overload converts through RuntimeResourceID.FromULong and
 * calls the ID overload.
 */
using System;
using System.IO;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.UserDialog;

using memorytrackerinternals;

namespace memorytrackerinternals
{
	/// <summary>
	/// Version of <see cref="IRID64Resolver"/> that uses the RuntimeResourceIDManager (stored in RID64Map.bin).
	/// </summary>
	sealed class StandaloneRID64Resolver : IRID64Resolver
	{
		RuntimeResourceIDMap rid64Map;
		readonly CounterSet<RuntimeResourceID> misses = new CounterSet<RuntimeResourceID>();

		public StandaloneRID64Resolver()
		{
			rid64Map = new RuntimeResourceIDMap();
			try {
				rid64Map.Load();
			} catch (IOException e) {
				Dialog.ShowError(string.Format("Cannot load RID64 map:\n{0}", e));
			}
		}

		public bool TryResolveRID64(ulong rid64, out string result)
		{
			return TryResolveRID64(RuntimeResourceID.FromULong(rid64), out result);
		}

		public bool TryResolveRID64(RuntimeResourceID rid, out string result)
		{
			string str = rid64Map[rid].AsString();
			if (!string.IsNullOrEmpty(str)) {
				result = str;
				return true;
			}

			// A lookup giving null or an empty string is counted per ID in misses, and result gets
			// a fixed not-found text naming the map file.
			misses.Add(rid);

			result = string.Format("RID64 not found in " + RuntimeResourceIDMap.RID64_MAP_FILENAME);
			return false;
		}
	}
}
