using System;
using System.Diagnostics;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// The origins that count as the user's own actions.
	/// </summary>
	public static class UserOrigins
	{
		public static readonly Origin[] USER_ORIGINS = new Origin[] { Origin.EDITOR, Origin.EDITOR_ONLINESERVICE };
	}

	/// <summary>
	/// A named piece of work that runs from Start until Dispose. While it runs it sits on the
	/// calling thread's stack in CurrentOperations (engine operations on the shared engine stack),
	/// when CurrentOperations is initialized.
	/// </summary>
	public sealed class Operation : IDisposable
	{
		private readonly Stopwatch stopwatch = Stopwatch.StartNew();
		private readonly bool pushed;
		private bool disposed;

		private Operation(Origin origin, string name, int numSteps)
		{
			Origin = origin;
			Name = name;
			NumSteps = numSteps;
#pragma warning disable 618
			if (CurrentOperations.IsInitialized)
			{
				CurrentOperations.Push(this);
				pushed = true;
			}
#pragma warning restore 618
		}

		public static Operation Start(string name)
		{
			return Start(Origin.NOT_SPECIFIED, name, 0);
		}

		public static Operation Start(Origin origin, string name, int numSteps)
		{
			return new Operation(origin, name, numSteps);
		}

		public static Operation StartUserOperation(string name)
		{
			return Start(Origin.EDITOR, name, 0);
		}

		public string Name { get; private set; }

		public Origin Origin { get; private set; }

		public int NumSteps { get; private set; }

		public int CurrentStep { get; set; }

		/// <summary>
		/// Whether the operation counts steps (NumSteps above zero).
		/// </summary>
		public bool HasSteps
		{
			get { return NumSteps > 0; }
		}

		public bool IsLoggingForceEnabled { get; set; }

		public bool IsUserOperation
		{
			get { return UserOrigins.USER_ORIGINS.Contains(Origin); }
		}

		public TimeSpan Elapsed
		{
			get { return stopwatch.Elapsed; }
		}

		/// <summary>
		/// Ends the operation and takes it off its stack; a second call does nothing.
		/// </summary>
		public void Dispose()
		{
			if (disposed)
				return;
			disposed = true;
			stopwatch.Stop();
#pragma warning disable 618
			if (pushed && CurrentOperations.IsInitialized)
			{
				if (Origin == Origin.ENGINE)
					CurrentOperations.PopEngineOperation();
				else
					CurrentOperations.Pop();
			}
#pragma warning restore 618
		}

		public override string ToString()
		{
			string steps = NumSteps > 0 ? string.Format(" (step {0} of {1})", CurrentStep, NumSteps) : string.Empty;
			return string.Format("{0} [{1}]{2}, {3:0} ms", Name, Origin, steps, Elapsed.TotalMilliseconds);
		}
	}
}
