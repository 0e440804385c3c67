using System;
using System.Collections.Generic;
using System.Diagnostics;
using NUnit.Framework;
using Tests.TraceViewerProgram;

/// <summary>
/// Under Mono every G2Application starts bin/TraceSink.exe (named mutexes are per process): the
/// tests that make one in this process and the programs they run. The sink outlives them, so the
/// sinks of this bin folder that came up during the run are ended by their process at its end;
/// a sink that ran before the run is left.
/// </summary>
[SetUpFixture]
public class TraceSinksOfTheRun
{
	HashSet<int> sinksBefore;

	[OneTimeSetUp]
	public void NoteRunningSinks()
	{
		sinksBefore = new HashSet<int>(TraceViewerTests.SinkProcesses().Keys);
	}

	[OneTimeTearDown]
	public void EndSinksOfTheRun()
	{
		foreach (int pid in TraceViewerTests.SinkProcesses().Keys)
		{
			if (sinksBefore.Contains(pid))
				continue;
			try
			{
				using (Process sink = Process.GetProcessById(pid))
				{
					sink.Kill();
					sink.WaitForExit(10000);
				}
			}
			catch (ArgumentException) { }
			catch (InvalidOperationException) { }
		}
	}
}
