using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Connection;

namespace resourceserver
{
	/// <summary>
	/// Whoever waits for the result of a resource request; answered once when the request is fulfilled.
	/// </summary>
	internal abstract class ResourceRequester
	{
		public readonly DateTime CreationTime = DateTime.Now;
		public DateTime? AnswerTime;
		public readonly bool HasAncestor;

		protected ResourceRequester(bool hasAncestor)
		{
			HasAncestor = hasAncestor;
		}

		public abstract string RequesterInfo { get; }

		public virtual void DispatchResult(LoadResourceResult result)
		{
		}
	}

	/// <summary>
	/// A requester that is a remote call: the result goes back as the call's return value.
	/// </summary>
	internal sealed class RemoteCallResourceRequester : ResourceRequester
	{
		private readonly RemoteCallManager.RemoteCall call;
		private readonly bool usesRuntimeResourceIDs;

		public RemoteCallResourceRequester(RemoteCallManager.RemoteCall call, bool hasAncestor, bool usesRuntimeResourceIDs)
			: base(hasAncestor)
		{
			this.call = call;
			this.usesRuntimeResourceIDs = usesRuntimeResourceIDs;
		}

		public override string RequesterInfo
		{
			get { return string.Format("{0} ({1})", call.ProcessName, call.ProcessId); }
		}

		public override void DispatchResult(LoadResourceResult result)
		{
			if (usesRuntimeResourceIDs)
				call.DispatchResult(new LoadRuntimeResourceResult(result));
			else
				call.DispatchResult(result);
		}
	}

	/// <summary>
	/// A request for a resource that is not built: the source file itself, finished at creation.
	/// </summary>
	internal sealed class LeafResourceRequest : ResourceRequest
	{
		private readonly string fileName;

		public LeafResourceRequest(ResourceID resourceId, string fileName, MD5 md5)
			: base(resourceId)
		{
			this.fileName = fileName;
			MD5 = md5;
			// A leaf is finalized when made, so it monitors its file from then on; a change to
			// the file bumps it and the requests built from it.
			isMonitoring = true;
		}

		public override bool? Succeeded { get { return !MD5.Equals(MD5.EmptyMD5); } }
		public override bool HasBeenFinalized { get { return true; } }
		public override string FileName { get { return fileName; } }
		public override string OutputMessage { get { return ""; } }
		public override string ErrorMessage { get { return Succeeded == true ? "" : "Resource does not exist: " + resourceId; } }
	}

	/// <summary>
	/// Writes the server's log lines to its log file (at or above settings.logFileLevel) and hands
	/// those at or above settings.traceSinkLevel on to the trace sink.
	/// </summary>
	internal sealed class Logger : IDisposable
	{
		private readonly Settings settings;
		private StreamWriter writer;

		public Logger(ResourceServer server, Settings settings)
		{
			this.settings = settings;
			writer = new StreamWriter(new FileStream(Path.Combine(server.DataFolder, settings.logFileName), FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
		}

		public void Log(string message)
		{
			Log(TraceMessage.TraceLevel.Print, message);
		}

		public void Log(TraceMessage.TraceLevel level, string format, params object[] args)
		{
			string message = args.Length == 0 ? format : string.Format(format, args);
			if (level != TraceMessage.TraceLevel.None && level >= settings.traceSinkLevel)
				TraceSink.Trace(level, "ResourceServer", message);
			if (level < settings.logFileLevel)
				return;
			lock (this)
			{
				if (writer != null)
					writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
			}
		}

		public void Flush()
		{
			lock (this)
			{
				if (writer != null)
					writer.Flush();
			}
		}

		public void Dispose()
		{
			lock (this)
			{
				if (writer != null)
					writer.Dispose();
				writer = null;
			}
		}
	}

	/// <summary>
	/// Counts the packers at work: queue 0 (dependency trees) is always available, queue 1 (reentrant
	/// packers) while fewer than the maximum are packing, queue 2+i while non-reentrant packer i is idle.
	/// </summary>
	internal sealed class ThrottleCounters
	{
		private int maxSimultaneousRequestsBeingPacked = Environment.ProcessorCount;
		private int packing;
		private bool[] nonReentrantInUse = new bool[0];

		public void SetMaxSimultaneousRequestsBeingPacked(int max)
		{
			maxSimultaneousRequestsBeingPacked = max;
		}

		public void SetNRPPCount(int count)
		{
			nonReentrantInUse = new bool[count];
		}

		public ulong QueueAvailability
		{
			get
			{
				ulong mask = 1;
				if (packing < maxSimultaneousRequestsBeingPacked)
				{
					mask |= 2;
					for (int i = 0; i < nonReentrantInUse.Length; i++)
						if (!nonReentrantInUse[i])
							mask |= 1UL << (i + 2);
				}
				return mask;
			}
		}

		public void ClaimPacker(int packerID)
		{
			packing++;
			if (packerID >= 0)
				nonReentrantInUse[packerID] = true;
		}

		public void ReleasePacker(int packerID)
		{
			packing--;
			if (packerID >= 0)
				nonReentrantInUse[packerID] = false;
		}

		public override string ToString()
		{
			return string.Format("packing {0}/{1}, non-reentrant busy {2}/{3}", packing, maxSimultaneousRequestsBeingPacked, nonReentrantInUse.Count(b => b), nonReentrantInUse.Length);
		}
	}

	/// <summary>
	/// Sorts the rows of the error list by the text of one column.
	/// </summary>
	internal sealed class ErrorListSorter : IComparer
	{
		public int SortOnColumn;
		public SortOrder Order = SortOrder.Ascending;

		public int Compare(object x, object y)
		{
			var a = (ListViewItem)x;
			var b = (ListViewItem)y;
			string textA = SortOnColumn < a.SubItems.Count ? a.SubItems[SortOnColumn].Text : "";
			string textB = SortOnColumn < b.SubItems.Count ? b.SubItems[SortOnColumn].Text : "";
			int result = string.Compare(textA, textB, StringComparison.OrdinalIgnoreCase);
			return Order == SortOrder.Descending ? -result : result;
		}
	}

	/// <summary>
	/// Traces a line on the channel named by the string.
	/// </summary>
	internal static class TraceChannelExtensions
	{
		public static void TraceInfo(this string channel, string format, params object[] args)
		{
			TraceSink.TraceInfo(channel, format, args);
		}

		public static void TraceWarning(this string channel, string format, params object[] args)
		{
			TraceSink.TraceWarning(channel, format, args);
		}

		public static void TraceError(this string channel, string format, params object[] args)
		{
			TraceSink.TraceError(channel, format, args);
		}
	}
}

namespace resourceserver
{
	/// <summary>
	/// Base of the server's windows.
	/// </summary>
	internal class G2Form : Form
	{
	}
}
