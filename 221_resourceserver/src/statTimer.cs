/*
 * Collects per-request timing and count statistics and turns them into an indexed name/value
 * table. A ScopeTimer adds the Stopwatch ticks elapsed between its construction and Dispose into a
 * TimedScope held by a BuildableRequestStats. Stats objects merge through Append or Sum, and
 * reporting walks indexes 0 to StatCount - 1, pairing GetStatName with GetStat. Durations stay in
 * raw Stopwatch ticks until ToString or AsTicks converts them.
 */
using System;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace resourceserver
{
	public class BuildableRequestStats
	{
		public object lockObj = new object(); // so increments can be atomic
		/// <summary>
		/// Starting at 1 lets one request's stats count itself when appended into a total; Sum over
		/// three fresh objects gives requestCount 3.
		/// </summary>
		public int requestCount = 1; // initialize to 1 so we can addition
		public TimedScope extractStaticDependenciesStepTime = new TimedScope();
		public TimedScope waitingForStaticDependenciesTime = new TimedScope();
		public TimedScope analyzeStaticDependenciesStepTime = new TimedScope();
		public TimedScope extractDynamicDependenciesStepTime = new TimedScope();
		public TimedScope waitingForDynamicDependenciesTime = new TimedScope();
		public TimedScope analyzeDynamicDependenciesStepTime = new TimedScope();
		public TimedScope waitingForCacheDependenciesTime = new TimedScope();
		public int cacheDependencyCount = 0;

		/// <summary>
		/// GetStat reports this with queryStepMD5genTime subtracted, because the MD5 time is
		/// counted inside it.
		/// </summary>
		public TimedScope queryStepCheckCacheTime = new TimedScope(); // includes md5 gen and query cache time
		public TimedScope queryStepMD5genTime = new TimedScope();
		public TimedScope queryCacheTime = new TimedScope();

		public TimedScope downloadFromCacheStepTime = new TimedScope();
		public TimedScope downloadFromCacheTime = new TimedScope();
		public int downloadFromCacheCount = 0;
		public long downloadFromCacheSize = 0;

		public TimedScope packStepTime = new TimedScope();
		public TimedScope finalizeStepTime = new TimedScope();
		public TimedScope onHoldTime = new TimedScope();
		public int onHoldCount = 0;
		public TimedScope packTime = new TimedScope();
		public int packCount = 0;
		public int staticDependencyCount = 0;
		public int dynamicDependencyCount = 0;
		public int packingDependencyCount = 0;

		public BuildableRequestStats() {}

		/// <summary>
		/// Adds each field of stats into this object, holding this object's lock and then the
		/// other's; stats is only read. Durations are added into the existing TimedScope instances,
		/// so timers bound to them stay attached.
		/// </summary>
		public void Append(BuildableRequestStats stats)
		{
			lock (this.lockObj)
			lock (stats.lockObj) {
				requestCount += stats.requestCount;
				extractStaticDependenciesStepTime.duration += stats.extractStaticDependenciesStepTime.duration;
				waitingForStaticDependenciesTime.duration += stats.waitingForStaticDependenciesTime.duration;
				analyzeStaticDependenciesStepTime.duration += stats.analyzeStaticDependenciesStepTime.duration;
				extractDynamicDependenciesStepTime.duration += stats.extractDynamicDependenciesStepTime.duration;
				waitingForDynamicDependenciesTime.duration += stats.waitingForDynamicDependenciesTime.duration;
				analyzeDynamicDependenciesStepTime.duration += stats.analyzeDynamicDependenciesStepTime.duration;
				waitingForCacheDependenciesTime.duration += stats.waitingForCacheDependenciesTime.duration;
				cacheDependencyCount += stats.cacheDependencyCount;
				queryStepCheckCacheTime.duration += stats.queryStepCheckCacheTime.duration;
				queryStepMD5genTime.duration += stats.queryStepMD5genTime.duration;
				queryCacheTime.duration += stats.queryCacheTime.duration;
				downloadFromCacheStepTime.duration += stats.downloadFromCacheStepTime.duration;
				downloadFromCacheTime.duration += stats.downloadFromCacheTime.duration;
				downloadFromCacheCount += stats.downloadFromCacheCount;
				downloadFromCacheSize += stats.downloadFromCacheSize;
				packStepTime.duration += stats.packStepTime.duration;
				finalizeStepTime.duration += stats.finalizeStepTime.duration;
				onHoldTime.duration += stats.onHoldTime.duration;
				onHoldCount += stats.onHoldCount;
				packTime.duration += stats.packTime.duration;
				packCount += stats.packCount;
				staticDependencyCount += stats.staticDependencyCount;
				dynamicDependencyCount += stats.dynamicDependencyCount;
				packingDependencyCount += stats.packingDependencyCount;
			}
		}

		/// <summary>
		/// Zeroes each field in place, requestCount included, so IsEmpty then returns true; the
		/// TimedScope instances are kept, not replaced.
		/// </summary>
		public void Clear() {
			lock (this.lockObj) {
				requestCount = 0;
				extractStaticDependenciesStepTime.duration = 0;
				waitingForStaticDependenciesTime.duration = 0;
				analyzeStaticDependenciesStepTime.duration = 0;
				extractDynamicDependenciesStepTime.duration = 0;
				waitingForDynamicDependenciesTime.duration = 0;
				cacheDependencyCount = 0;
				analyzeDynamicDependenciesStepTime.duration = 0;
				waitingForCacheDependenciesTime.duration = 0;
				queryStepCheckCacheTime.duration = 0;
				queryStepMD5genTime.duration = 0;
				queryCacheTime.duration = 0;
				downloadFromCacheStepTime.duration = 0;
				downloadFromCacheTime.duration = 0;
				downloadFromCacheCount = 0;
				downloadFromCacheSize = 0;
				packStepTime.duration = 0;
				finalizeStepTime.duration = 0;
				onHoldTime.duration = 0;
				onHoldCount = 0;
				packTime.duration = 0;
				packCount = 0;
				staticDependencyCount = 0;
				dynamicDependencyCount = 0;
				packingDependencyCount = 0;
			}

		}

		/// <summary>
		/// A freshly constructed object is not empty, because requestCount starts at 1.
		/// </summary>
		public bool IsEmpty()
		{
			bool rtn;
			lock (this.lockObj)
				rtn =
					requestCount == 0 &&
					extractStaticDependenciesStepTime.duration == 0 &&
					waitingForStaticDependenciesTime.duration == 0 &&
					analyzeStaticDependenciesStepTime.duration == 0 &&
					extractDynamicDependenciesStepTime.duration == 0 &&
					waitingForDynamicDependenciesTime.duration == 0 &&
					analyzeDynamicDependenciesStepTime.duration == 0 &&
					waitingForCacheDependenciesTime.duration == 0 &&
					 cacheDependencyCount == 0 &&
					queryStepCheckCacheTime.duration == 0 &&
					queryStepMD5genTime.duration == 0 &&
					queryCacheTime.duration == 0 &&
					downloadFromCacheStepTime.duration == 0 &&
					downloadFromCacheTime.duration == 0 &&
					 downloadFromCacheCount == 0 &&
					downloadFromCacheSize == 0 &&
					packStepTime.duration == 0 &&
					finalizeStepTime.duration == 0 &&
					onHoldTime.duration == 0 &&
					 onHoldCount == 0 &&
					packTime.duration == 0 &&
					 packCount == 0 &&
					 staticDependencyCount == 0 &&
					 dynamicDependencyCount == 0 &&
					 packingDependencyCount == 0;
			return rtn;
		}
		public static BuildableRequestStats Sum(System.Collections.Generic.IEnumerable<BuildableRequestStats> statCollection)
		{
			var rtn = new BuildableRequestStats();
			// Zeroing the count first makes the result a plain sum; an empty collection yields an
			// object for which IsEmpty is true.
			rtn.requestCount = 0;
			foreach (var stats in statCollection) {
				rtn.Append(stats);
			}
			return rtn;
		}

		// generates map of stat name to index, most of below is pretty boilerplate

		public static int StatCount {
			// Matches cases 0 through 20 of GetStatName and GetStat; other indexes give "invalid"
			// or "ERROR".
			get {
				return 21;
			}
		}
		/// <summary>
		/// Index order must stay aligned with GetStat's switch, since a name and its value are
		/// paired by index. The waiting-for-dependency durations and onHoldTime have no index of
		/// their own.
		/// </summary>
		public static string GetStatName(int index)
		{
			switch (index) {
			case 0: return "requestCount";
			case 1: return "extractStaticDependenciesStepTime";
			case 2: return "analyzeStaticDependenciesStepTime";
			case 3: return "extractDynamicDependenciesStepTime";
			case 4: return "analyzeDynamicDependenciesStepTime";
			case 5: return "cacheDependencyCount";
			case 6: return "queryStepCheckCacheTime";
			case 7: return "queryStepMD5genTime";
			case 8: return "queryCacheTime";
			case 9: return "downloadFromCacheStepTime";
			case 10: return "downloadFromCacheTime";
			case 11: return "downloadFromCacheCount";
			case 12: return "downloadFromCacheSize";
			case 13: return "packStepTime";
			case 14: return "finalizeStepTime";
			case 15: return "onHoldCount";
			case 16: return "effectivePackTime";
			case 17: return "packCount";
			case 18: return "staticDependencyCount";
			case 19: return "dynamicDependencyCount";
			case 20: return "packingDependencyCount";
			default: return "invalid";
			}
		}
		/// <summary>
		/// Durations print as seconds through TimedScope.ToString, counts as plain integers.
		/// </summary>
		public string GetStat(int index)
		{
			// this accesses RO data, we know its not being changed so ignore lock
			switch (index) {
			case 0: return requestCount.ToString();
			case 1: return extractStaticDependenciesStepTime.ToString();
			case 2: return analyzeStaticDependenciesStepTime.ToString();
			case 3: return extractDynamicDependenciesStepTime.ToString();
			case 4: return analyzeDynamicDependenciesStepTime.ToString();
			case 5: return cacheDependencyCount.ToString();
			// With 5,000 ticks in the check step and 2,000 of them on MD5, this shows the time of
			// the remaining 3,000 ticks.
			case 6: return (queryStepCheckCacheTime - queryStepMD5genTime).ToString();
			case 7: return queryStepMD5genTime.ToString();
			case 8: return queryCacheTime.ToString();
			case 9: return downloadFromCacheStepTime.ToString();
			case 10: return downloadFromCacheTime.ToString();
			case 11: return downloadFromCacheCount.ToString();
			case 12: return downloadFromCacheSize.ToString();
			case 13: return packStepTime.ToString();
			case 14: return finalizeStepTime.ToString();
			case 15: return onHoldCount.ToString();
			// With 9,000 ticks packing and 4,000 on hold, this shows the time of 5,000 ticks.
			case 16: return (packTime - onHoldTime).ToString();
			case 17: return packCount.ToString();
			case 18: return staticDependencyCount.ToString();
			case 19: return dynamicDependencyCount.ToString();
			case 20: return packingDependencyCount.ToString();
			default: return "ERROR";
			}
		}
	}

	/// <summary>
	/// Shared by reference, so a stats object and any number of ScopeTimers accumulate into the
	/// same duration.
	/// </summary>
	public class TimedScope
	{
		/// <summary>
		/// Stopwatch ticks, whose length depends on Stopwatch.Frequency, not TimeSpan ticks.
		/// </summary>
		public long duration;

		public TimedScope()
		{
			this.duration = 0;
		}
		public TimedScope(long duration)
		{
			this.duration = duration;
		}
		/// <summary>
		/// Both operators return a new TimedScope and leave their operands unchanged.
		/// </summary>
		public static TimedScope operator +(TimedScope a, TimedScope b)
		{
			return new TimedScope(a.duration + b.duration);
		}
		public static TimedScope operator -(TimedScope a, TimedScope b)
		{
			return new TimedScope(a.duration - b.duration);
		}
		/// <summary>
		/// With Frequency 1,000,000 and duration 1,500,000 this prints 1.500, using the current
		/// culture's decimal separator.
		/// </summary>
		public override string ToString()
		{
			 // return seconds and fraction
			return string.Format("{0:0.000}", (double)duration / (double)(System.Diagnostics.Stopwatch.Frequency));
		}

		 // duration in 100 nanosecond ticks
		public long AsTicks {
			get {
				// Multiplying before dividing keeps precision: at Frequency 3,000,000 a duration
				// of 3,000,000 gives 10,000,000. The product exceeds long beyond about 9.2e11
				// ticks.
				return duration * 10000000L / (System.Diagnostics.Stopwatch.Frequency);
			}
		}
	}

	public class ScopeTimer : IDisposable
	{
		TimedScope scope;
		long startTime;
		/// <summary>
		/// The timed interval runs from this constructor to Dispose.
		/// </summary>
		public ScopeTimer(TimedScope scope)
		{
			this.scope = scope;
			startTime = System.Diagnostics.Stopwatch.GetTimestamp();
		}
		public void Dispose()
		{
			long end = System.Diagnostics.Stopwatch.GetTimestamp();
			// Adds instead of assigning, so repeated timings of one scope accumulate; this add
			// takes no lock.
			scope.duration += end - startTime;
		}
	}
}
