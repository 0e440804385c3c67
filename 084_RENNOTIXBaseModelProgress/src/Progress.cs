/*
 * Wraps each Operation started with Origin.ProgressContext in a disposable Phase and turns its
 * lifecycle into static events for listeners such as a progress window. Start begins the operation
 * and raises LoadStarted when it is the only progress-context operation on the calling thread,
 * then raises OperationStarted. Disposing the Phase disposes the operation and raises
 * OperationFinished; once no progress-context operation is counted on that thread, it also raises
 * LoadFinished. Moving CurrentStep raises CounterChanged for the steps passed over, thinned by
 * logEveryNthStep. Phases are counted per managed thread id.
 */
using System.Linq;
using System.Threading;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

using ManagedStrictDisposable = RENNOTIX.Tools.G2Utility.DisposableUtil.ManagedStrictDisposable;
using VoidFunc = RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc;
using PhaseEventHandler = RENNOTIX.Base.Model.Progress.LogPhaseEventHandler;

namespace RENNOTIX.Base.Model.Progress
{
	/// <summary>
	/// This is just a facade which used to make the progress window
	/// responsible for its own visibility.
	/// </summary>
	public static class Progress
	{
		public sealed class Phase : ManagedStrictDisposable
		{
			private readonly int logEveryNthStep;

			public Phase(Operation operation, int logEveryNthStep)
			{
				Operation = operation;
				// Clamped to at least 1 so the modulo in the CurrentStep setter never divides by
				// zero; 0 or a negative value logs every step.
				this.logEveryNthStep = System.Math.Max(logEveryNthStep, 1);
			}

			/// <summary>
			/// Order matters: FinishPhase counts the thread's progress-context operations after
			/// Operation.Dispose has run.
			/// </summary>
			protected override void DisposeManagedResources()
			{
				Operation.Dispose();
				Progress.FinishPhase(this);
			}

			public void Advance(int numSteps = 1)
			{
				CurrentStep += numSteps;
			}

			public int CurrentStep
			{
				get
				{
					return Operation.CurrentStep;
				}

				set
				{
					// Walks from the old step toward the new one in either direction and raises
					// for each step from the old value up to but not including the new one.
					// Example with logEveryNthStep 2, going from 0 to 5: i takes 0 to 4, events
					// fire for 0, 2 and 4, and then the operation is set to 5. Setting the current
					// value again raises nothing.
					int diff = value - Operation.CurrentStep;
					int step = System.Math.Sign(diff);

					for (int i = Operation.CurrentStep; i != value; i += step)
					{
						// Steps at or beyond NumSteps are reported whatever the interval.
						if (i % logEveryNthStep == 0 || i >= Operation.NumSteps)
							RaiseCounterChanged(Operation.Name, i, Operation.NumSteps);
					}
					Operation.CurrentStep = value;
				}
			}

			public Operation Operation { get; private set; }
		}


		public static event VoidFunc LoadStarted;

		public static event VoidFunc LoadFinished;

		public static event LogCounterEventHandler CounterChanged;

		public static event PhaseEventHandler OperationStarted;

		public static event PhaseEventHandler OperationFinished;

		public static Phase Start(string name, int numSteps = 0, int logEveryNthStep = 1)
		{
			G2Debug.AssertHasValue(name);
			var phase = new Phase(Operation.Start(Origin.ProgressContext, name, numSteps), logEveryNthStep);
			// Counted after the new operation exists, so a count of 1 means this is the outermost
			// progress phase on the thread.
			if (GetNumPhases() == 1)
				RaiseLoadStarted();
			RaiseOperationStarted(phase.Operation);
			return phase;
		}


		private static int GetNumPhases()
		{
			return CurrentOperations.OnThread(Thread.CurrentThread.ManagedThreadId).Count(WasStartedByProgressContext);
		}

		private static bool WasStartedByProgressContext(Operation operation)
		{
			return operation.Origin == Origin.ProgressContext;
		}

		private static void FinishPhase(Phase phase)
		{
			RaiseOperationFinished(phase.Operation);
			if (GetNumPhases() == 0)
				FinishLoading();
		}

		private static void FinishLoading()
		{
			G2Debug.Assert(GetNumPhases() == 0);
			RaiseLoadFinished();
		}


		private static void RaiseLoadStarted()
		{
			// Copying the delegate before the null check means an unsubscribe between the check
			// and the call cannot leave a null to invoke. The other Raise methods use the same
			// pattern.
			VoidFunc handler = LoadStarted;
			if (handler != null)
				handler();
		}

		private static void RaiseLoadFinished()
		{
			VoidFunc handler = LoadFinished;
			if (handler != null)
				handler();
		}

		private static void RaiseCounterChanged(string name, int currentStep, int numSteps)
		{
			LogCounterEventHandler handler = CounterChanged;
			if (handler != null)
				handler(name, currentStep, numSteps);
		}

		private static void RaiseOperationStarted(Operation operation)
		{
			PhaseEventHandler handler = OperationStarted;
			if (handler != null)
				handler(operation);
		}

		private static void RaiseOperationFinished(Operation operation)
		{
			PhaseEventHandler handler = OperationFinished;
			if (handler != null)
				handler(operation);
		}
	}

	public delegate void LogCounterEventHandler(string counter, int done, int total);

	public delegate void LogPhaseEventHandler(Operation operation);
}
