/*
 * Value key for the process a trace message came from, made of its name, ID and host. Equality
 * compares all three, with strings compared ordinally, and the hash is consistent with it, so the
 * key works in dictionaries and sets. ProcessKeyUtil tests a message against a key by building a
 * key from the message and comparing.
 */
using System;
using System.Diagnostics;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.TraceViewer
{
	/// <summary>
	/// Identifies one process that sent trace messages: its name, ID and host.
	/// </summary>
	[DebuggerDisplay("{ProcessName} ({ProcessID})@{HostName}")]
	public struct ProcessKey : IEquatable<ProcessKey>
	{
		private readonly string processName;
		private readonly int processID;
		private readonly string hostName;

		public ProcessKey(TraceMessage message)
			: this(message.ProcessName, message.ProcessID, message.HostName)
		{
		}

		public ProcessKey(string processName, int processID, string hostName)
		{
			this.processName = processName;
			this.processID = processID;
			this.hostName = hostName;
		}

		public string ProcessName { get { return processName; } }

		public int ProcessID { get { return processID; } }

		public string HostName { get { return hostName; } }

		public bool Equals(ProcessKey other)
		{
			// The integer ID is compared first, before the two string comparisons.
			return processID == other.processID &&
				   processName == other.processName &&
				   hostName == other.hostName;
		}

		public override bool Equals(object other)
		{
			return other is ProcessKey && Equals((ProcessKey)other);
		}

		public override int GetHashCode()
		{
			var hasher = new Hasher();
			hasher.Append(processID);
			// Null name or host hashes like an empty string. Equals still treats null and "" as
			// different, but equal keys always get equal hashes, which is all the hash must
			// guarantee.
			hasher.Append((processName ?? string.Empty).GetHashCode());
			hasher.Append((hostName ?? string.Empty).GetHashCode());
			return hasher.Value;
		}

		public static bool operator ==(ProcessKey a, ProcessKey b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(ProcessKey a, ProcessKey b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})@{2}", processName, processID, hostName);
		}
	}

	public static class ProcessKeyUtil
	{
		public static bool IsFromProcess(TraceMessage message, ProcessKey process)
		{
			return new ProcessKey(message) == process;
		}
	}
}
