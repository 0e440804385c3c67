using System;

namespace RENNOTIX.Tools.G2Utility {

	/// <summary>
	/// Can be used inside a using block to exceute an action on entering and another on leaving the block.
	/// 
	/// <example>   
	/// using (var transaction = new Executor(this.UndoDisable, this.UndoEnable))
	/// {
	///     document.DoSomething();
	/// }
	/// </example>
	/// </summary>
	public class Executor : IDisposable {

        /// <summary>
        /// The values double as indexes into actions: ENTER_ACTION is 0 and LEAVE_ACTION is 1.
        /// </summary>
        public enum ActionType { ENTER_ACTION, LEAVE_ACTION }

		/// <summary>
		/// Slot 0 runs on construction and slot 1 on Dispose; either may be null. The one-argument
		/// constructor puts the same action in both, so it runs on enter and again on leave.
		/// </summary>
		private readonly Action[] actions = new Action[2];

		/// <summary>
		/// Creates a new Executor instance around the given action. The lifetime of the
		/// action will be that of the instance itself. Thus, if the instance is
		/// instantiated at the beginning of the block and disposed at the exit of it, the
		/// action will last through the block.
		/// </summary>
		/// <param name="enterAndLeaveAction">The action that shall last during the lifetime of the Executor instance</param>
		public Executor(Action enterAndLeaveAction) : this(enterAndLeaveAction, enterAndLeaveAction) {
		}

		/// <summary>
		/// Creates a new instance that executes the given action either on enter or leave
		/// depending on the actionType declaration if the object is used in a using
		/// statement.
		/// </summary>
		/// <param name="actionToExecute">The action to execute</param>
		/// <param name="actionType">Declare whether the action should be executed on enter or leave</param>
		public Executor(Action actionToExecute, ActionType actionType) {
			// With LEAVE_ACTION, slot 0 stays empty, so the Execute call below does nothing and
			// the action runs only on Dispose.
			this.actions[(int) actionType] = actionToExecute;
			this.Execute();
		}

		/// <summary>
		/// Creates an instance that executes a specific method upon entering and another
		/// one upon leaving if used in a using statement.
		/// </summary>
		/// <param name="enterAction">The action to execute upon entering a using statement</param>
		/// <param name="leaveAction">The action to execute upon leaving a using statement</param>
		public Executor(Action enterAction, Action leaveAction) {
			this.actions[(int)ActionType.ENTER_ACTION] = enterAction;
			this.actions[(int)ActionType.LEAVE_ACTION] = leaveAction;
			this.Execute();
		}

		/// <summary>
		/// Executes the leave action, if there is one
		/// </summary>
		public void Dispose() {
			// Each call runs the leave action again, so disposing twice runs it twice.
			this.Execute(ActionType.LEAVE_ACTION);
		}

		/// <summary>
		/// Executes the action of the given type, if there is one.
		/// </summary>
		/// <param name="actionToExecute">The type of the action to execute</param>
		public Executor Execute(ActionType actionToExecute = ActionType.ENTER_ACTION) {
			Action action = this.actions[(int)actionToExecute];
			if (action != null) {
				action();
			}
			// Returns the instance for chaining. Calling Execute again reruns the action.
			return this;
		}

	}
}
