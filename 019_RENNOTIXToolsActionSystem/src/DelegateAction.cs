/*
 * An Action whose Enabled follows a Condition and whose Execute calls an ActionExecuter. Every
 * constructor chains to one of two full constructors, which take the group either as an
 * ActionGroup or as a string. Overloads that take a System.Action pass defaultExecutor and store
 * the delegate in wrappedAction; defaultExecutor casts the action back and invokes that delegate.
 * Overloads with neither an executer nor a delegate also use defaultExecutor but keep the empty
 * defaultAction, so their clicks do nothing. Assigning Condition subscribes to its Changed event
 * and computes Enabled at once.
 */
using System;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.ActionSystem
{
    public delegate void ActionExecuter(Action action);

    public class DelegateAction : Action
    {
        public DelegateAction(string qualifiedName, string displayName, Condition condition)
            : this(qualifiedName, displayName, (ActionGroup)null, false, condition, defaultExecutor) { }
        public DelegateAction(string qualifiedName, string displayName, Condition condition, System.Action wrappedAction)
            : this(qualifiedName, displayName, (ActionGroup)null, false, condition, defaultExecutor)
        {
            G2Debug.AssertNotNull(wrappedAction);
            // This runs after the chained constructor, replacing the defaultAction from the field
            // initializer; a readonly field may still be assigned inside a constructor.
            this.wrappedAction = wrappedAction;
        }
        public DelegateAction(
            string qualifiedName,
            string displayName,
            Condition condition,
            ActionExecuter executer
            ) : this(qualifiedName, displayName, (ActionGroup)null, false, condition, executer) { }
        /// <summary>
        /// A string of group names goes to the base constructor that takes a string.
        /// </summary>
        public DelegateAction(
            string qualifiedName,
            string displayName,
            string groupNames,
            Condition condition,
            ActionExecuter executer
            ) : this(qualifiedName, displayName, groupNames, false, condition, executer) { }

        public DelegateAction(string qualifiedName, string displayName, ActionGroup group, Condition condition)
            : this(qualifiedName, displayName, group, false, condition, defaultExecutor) { }
        public DelegateAction(string qualifiedName, string displayName, string groupName, Condition condition, System.Action wrappedAction)
            : this(qualifiedName, displayName, groupName, false, condition, defaultExecutor)
        {
            G2Debug.AssertNotNull(wrappedAction);
            this.wrappedAction = wrappedAction;
        }
        public DelegateAction(string qualifiedName, string displayName, ActionGroup group, Condition condition, System.Action wrappedAction)
            : this(qualifiedName, displayName, group, false, condition, defaultExecutor)
        {
            G2Debug.AssertNotNull(wrappedAction);
            this.wrappedAction = wrappedAction;
        }
        public DelegateAction(
            string qualifiedName,
            string displayName,
            ActionGroup group,
            Condition condition,
            ActionExecuter executer
            )
            : this(qualifiedName, displayName, group, false, condition, executer)
        {
        }
        /// <summary>
        /// A checkable action with no group.
        /// </summary>
        public DelegateAction(
            string qualifiedName,
            string displayName,
            bool checkable,
            Condition condition,
            ActionExecuter executer
            )
            : this(qualifiedName, displayName, (ActionGroup)null, checkable, condition, executer) { }

        public DelegateAction(
            string qualifiedName,
            string displayName,
            ActionGroup group,
            bool checkable,
            Condition condition,
            ActionExecuter executer
            )
            : base(qualifiedName, displayName, group)
        {
            // A null executer is allowed; Execute then does nothing.
            this.executer = executer;
            IsCheckable = checkable;

            // Assigning through the setter subscribes to the condition and sets the initial
            // Enabled from it.
            Condition = condition;
        }
        public DelegateAction(
            string qualifiedName,
            string displayName,
            string groupNames,
            bool checkable,
            Condition condition,
            ActionExecuter executer
            )
            : base(qualifiedName, displayName, groupNames)
        {
            this.executer = executer;
            IsCheckable = checkable;

            Condition = condition;
        }

        public bool NegateCondition
        {
            get { return negateCondition; }
            set
            {
                // Enabled is recomputed only when the flag actually changes.
                if (negateCondition != value) {
                    negateCondition = value;
                    condition_Changed(condition);
                }
            }
        }

        public Condition Condition
        {
            get { return condition; }
            private set
            {
                // Reassigning the same instance does nothing. The old condition is detached so it
                // stops driving Enabled, and a null condition leaves Enabled as it was.
                if (condition != value) {
                    if (condition != null)
                        condition.Changed -= condition_Changed;

                    condition = value;

                    if (condition != null) {
                        condition.Changed += condition_Changed;
                        condition_Changed(condition);
                    }
                }
            }
        }

        protected override void Execute()
        {
            if (executer != null)
                executer(this);
        }

        /// <summary>
        /// Reads the stored condition, not the sender. A true condition with NegateCondition set
        /// gives Enabled false.
        /// </summary>
        private void condition_Changed(Condition sender)
        {
            var value = (bool)condition;
            Enabled = negateCondition ? !value : value;
        }

        /// <summary>
        /// This works only for DelegateAction instances, because it reads their private
        /// wrappedAction.
        /// </summary>
        private static void defaultExecutor(Action action)
        {
            G2Debug.AssertNotNull(action);
            var delegateAction = (DelegateAction)action;
            G2Debug.AssertNotNull(delegateAction.wrappedAction);
            delegateAction.wrappedAction();
        }
        private static void defaultAction() { /* this page intentionally left blank */ }

        private Condition condition;
        private bool negateCondition;
        private readonly System.Action wrappedAction = defaultAction;
        /// <summary>
        /// Both full constructors overwrite executer, so this default only matters if a constructor
        /// does not assign it.
        /// </summary>
        private readonly ActionExecuter executer = defaultExecutor;
    }
}
