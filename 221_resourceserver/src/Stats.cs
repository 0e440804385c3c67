using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Threading;
using RENNOTIX.Tools.Build;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.ResourceServerServices;

namespace resourceserver
{
	class Stats
	{
		public Stats(Settings settings)
		{ }

		public IEnumerable<KeyValuePair<string, BuildableRequestStats>> BuildRuleStats
		{
			get{ return buildRuleStats; }
		}

		public int RequestsReceived { get { return requestsReceived; } }

		public TimeSpan TotalTimeToFullfillRequests { get; set; }

		public int MaxWorkersInUse { get; private set; }

		public int MaxComplPortsInUse { get; private set; }
		
		public long LoadResourceTime { get{ return loadResourceTime; } }
		
		public int LoadResourceCount { get{ return loadResourceCount; } }

		public void InitializeStats()
		{
			foreach (BuildRuleBase rule in BuildManager.Instance.BuildRules)
			{
				if (!buildRuleStats.ContainsKey(rule.Name))
					buildRuleStats.Add(rule.Name, new BuildableRequestStats() { requestCount = 0 });
			}
			buildRuleStatStartTime = System.DateTime.Now;			
		}

		public void ClearStats()
		{
			foreach (var brStats in buildRuleStats)
				brStats.Value.Clear();
			buildRuleStatStartTime = System.DateTime.Now;
			MaxWorkersInUse = 0;
			MaxComplPortsInUse = 0;
			loadResourceTime = 0;
			loadResourceCount = 0;
		}

		public void WriteStats( string fileName )
		{
			using( DataSet statDataSet = new DataSet() )
			{
				DataTable tableInfo = statDataSet.Tables.Add( "Info" );
				DataColumn colRow = tableInfo.Columns.Add("RowIndex", typeof(Int32));
				tableInfo.Columns.Add("Client", typeof(string));
				tableInfo.Columns.Add("OS", typeof(string));
				tableInfo.Columns.Add("User", typeof(string));
				tableInfo.Columns.Add("StartTime", typeof(DateTime));
				tableInfo.Columns.Add("WriteTime", typeof(DateTime));
				tableInfo.Columns.Add("BuildType", typeof(string));
				tableInfo.Columns.Add("MinThreadPoolWorkers", typeof(int));
				tableInfo.Columns.Add("PeakThreadPoolWorkers", typeof(int));
				tableInfo.Columns.Add("MinThreadPoolComplPorts", typeof(int));
				tableInfo.Columns.Add("PeakThreadPoolComplPorts", typeof(int));
				tableInfo.Columns.Add("LoadResourceCount", typeof(int));
				tableInfo.Columns.Add("LoadResourceTime", typeof(double));
				
				tableInfo.PrimaryKey = new DataColumn[] { colRow };
				
				DataRow row = tableInfo.NewRow();
				row["RowIndex"] = 0;
				row["Client"] = System.Environment.MachineName;
				row["OS"] = System.Environment.OSVersion.ToString();
				row["User"] = System.Environment.UserName;
				row["StartTime"] = buildRuleStatStartTime;
				row["WriteTime"] = System.DateTime.Now;
#if DEBUG
				row["BuildType"] = "Debug";
#else
				row["BuildType"] = "Release";
#endif
				int minWorkers = 0, minComplPorts = 0;
				ThreadPool.GetMinThreads(out minWorkers, out minComplPorts);
				row["MinThreadPoolWorkers"] = minWorkers;
				row["PeakThreadPoolWorkers"] = MaxWorkersInUse;
				row["MinThreadPoolComplPorts"] = minComplPorts;
				row["PeakThreadPoolComplPorts"] = MaxComplPortsInUse;
				row["LoadResourceCount"] = loadResourceCount;
				row["LoadResourceTime"] = (double)loadResourceTime / Stopwatch.Frequency;
				
				tableInfo.Rows.Add( row );
				
				DataTable tableBuildRuleStats = statDataSet.Tables.Add("BuildRuleStats");
				tableBuildRuleStats.Columns.Add("Name", typeof(string));

				for (int i = 0; i < BuildableRequestStats.StatCount; ++i)
				{
					tableBuildRuleStats.Columns.Add(BuildableRequestStats.GetStatName(i), typeof(string));
				}

				foreach( var br in buildRuleStats )
				{
					DataRow brRow = tableBuildRuleStats.NewRow();
					brRow["Name"] = br.Key;
					for (int i = 0; i < BuildableRequestStats.StatCount; ++i)
					{
						brRow[BuildableRequestStats.GetStatName(i)] = br.Value.GetStat(i);
					}
					tableBuildRuleStats.Rows.Add(brRow);
				}

				statDataSet.WriteXml( fileName, XmlWriteMode.WriteSchema );
			}
		}
		
		public int NewRequestReceived()
		{
			return Interlocked.Increment(ref requestsReceived);
		}

		public int NewRequestFulfilled()
		{
			return Interlocked.Increment(ref requestsFullfilled);
		}
		
		public void NewLoadedResource( long duration )
		{
			Interlocked.Add( ref loadResourceTime, duration );
			Interlocked.Increment( ref loadResourceCount );
		}
		
		public BuildableRequestStats GetBuildRuleTotals()
		{
			return BuildableRequestStats.Sum( buildRuleStats.Values );
		}

		public void AppendToBuildruleStats( String buildRuleName, BuildableRequestStats stats )
		{
			buildRuleStats[buildRuleName].Append( stats );
			lock( statServerLockObject )
			{
				BuildableRequestStats servStats;
				if ( !statServerStats.TryGetValue( buildRuleName, out servStats ) )
				{
					servStats = new BuildableRequestStats();
					statServerStats.Add( buildRuleName, servStats );
				}
				servStats.Append( stats );
			}
		}

		readonly Dictionary<string, BuildableRequestStats> buildRuleStats = new Dictionary<string, BuildableRequestStats>();
		DateTime buildRuleStatStartTime = DateTime.Now;

		int requestsReceived = 0;
		int requestsFullfilled = 0;
		
		long	loadResourceTime = 0;
		int	loadResourceCount = 0;

		readonly Object statServerLockObject = new Object();
		long serverStatCollectionBeginTime = System.DateTime.Now.Ticks;
		Dictionary<string, BuildableRequestStats> statServerStats = new Dictionary<string, BuildableRequestStats>();
	}
}
