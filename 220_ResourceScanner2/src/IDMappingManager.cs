using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace ResourceScanner2
{
	/// <summary>
	/// This class manages mapping between global id's and the per site id's.
	/// </summary>
	class IDMappingManager
	{
		/// <summary>
		/// Global IDs start at zero and only grow; a removed ID is never handed out again, so a new
		/// mapping cannot collide with a stale one.
		/// </summary>
		private int nextGlobalID;

		#region Mapping operations.

		/// <summary>
		/// Creates a new global id and maps it to the specified siteName and localID.
		/// </summary>
		/// <param name="siteName">The name of the site where the local resource exists.</param>
		/// <param name="localID">The siteTable ID of the resource.</param>
		/// <returns>A new global ID.</returns>
		public int CreateGlobalID( string siteName, int localID )
		{
			int globalID = this.nextGlobalID;
			this.nextGlobalID++;

			// Create a map to the global ID for the site if it doesn't exists.
			Dictionary<int, int> siteLocalToGlobal = localToGlobalMap.GetValueOrAddNew( siteName );

			// A local ID already mapped for this site means the two maps have drifted apart; Add
			// on the next line would throw in that case.
			G2Debug.Assert( siteLocalToGlobal.ContainsKey( localID ) == false );

			// If the local id for this site has been assigned, the ids are out of sync.

			siteLocalToGlobal.Add( localID, globalID );
			// Both maps are updated together so that each global ID has exactly one site and local
			// ID, and the reverse.
			this.globalToLocalMap.Add( globalID, new Pair<int, string>( localID, siteName ) );

			return globalID;
		}

		/// <summary>
		/// Gets the global ID which corresponds to the specified siteName and localID.
		/// </summary>
		/// <returns> The global ID if a mapping exists, -1 otherwise.</returns>
		public int GetGlobalID( string siteName, int localID )
		{
			Dictionary<int, int> siteTable;

			if( localToGlobalMap.TryGetValue( siteName, out siteTable ) == false )
			{
				// -1 is the "not found" value, so valid global IDs are never negative.
				return -1;
			}

			int outGlobalId;

			if( siteTable.TryGetValue( localID, out outGlobalId ) == false )
			{
				return -1;
			}

			return outGlobalId;
		}

		public void RemoveLocalID( string siteName, int localID )
		{
			Dictionary<int, int> siteTable;

			if( localToGlobalMap.TryGetValue( siteName, out siteTable ) == false )
			{
				return;
			}

			int globalId;

			if( siteTable.TryGetValue( localID, out globalId ) == false )
			{
				return;
			}

			siteTable.Remove( localID );

			// An emptied site table is dropped, so GetGlobalIDs and lookups treat the site as
			// unknown again.
			if( siteTable.IsNullOrEmpty() )
			{
				localToGlobalMap.Remove( siteName );
			}

			globalToLocalMap.Remove( globalId );
		}

		public void RemoveGlobalID( int globalID )
		{
			Pair<int, string> localInfo;

			if( globalToLocalMap.TryGetValue( globalID, out localInfo ) == false )
			{
				return;
			}

			// Goes through RemoveLocalID so that both maps and the empty-site cleanup stay
			// consistent.
			RemoveLocalID( localInfo.Second, localInfo.First );
		}

		/// <summary>
		/// The names of all sites that hold mapped IDs.
		/// </summary>
		public List<string> GetAllSites()
		{
			return new List<string>( this.localToGlobalMap.Keys );
		}

		/// <summary>
		/// Gets a set that contains all the global IDs that correspond to the given site.
		/// </summary>
		public Set<int> GetGlobalIDs( string siteName )
		{
			Dictionary<int, int> siteTable;

			if( this.localToGlobalMap.TryGetValue( siteName, out siteTable ) == false )
			{
				return new Set<int>();
			}

			return new Set<int>( siteTable.Values );
		}

		/// <summary>
		/// Given the global id of a resource, this function returns the site name of the resource and the id
		/// of the resource in the siteTable..
		/// </summary>
		/// <param name="globalID">The global ID of the resource.</param>
		/// <param name="siteName">The output variable for the site name.</param>
		/// <returns>The SiteTable ID id of the resource if the global id exists. -1 otherwise.</returns>
		public int GetSiteMonitorID( int globalID, out string siteName )
		{
			Pair<int, string> localInfo;

			if( this.globalToLocalMap.TryGetValue( globalID, out localInfo ) )
			{
				siteName = localInfo.Second;
				return localInfo.First;
			}
			else
			{
				// Callers must check for -1 before using siteName, which is null on a miss.
				siteName = null;
				return -1;
			}
		}

		#endregion

		/// <summary>
		/// A map from site names to local IDs which are mapped to global ids.
		/// </summary>
		private readonly Dictionary<string, Dictionary<int, int>> localToGlobalMap = new Dictionary<string, Dictionary<int, int>>();

		/// <summary>
		/// Maps from a global id to a given site and local ids.
		/// </summary>
		private readonly Dictionary<int, Pair<int, string>> globalToLocalMap = new Dictionary<int, Pair<int, string>>();

	}
}
