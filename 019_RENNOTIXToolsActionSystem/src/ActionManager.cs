/*
 * Keeps one shared registry of actions by qualified name and conditions by id, and a nesting
 * counter for batched updates. The Get and Is methods and the execute helpers use the dictionary
 * indexer, so an unknown name throws KeyNotFoundException. The Find methods return null instead.
 * Registering a duplicate name or id throws from Dictionary.Add.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using GenericDelegates = RENNOTIX.Tools.G2Utility.GenericDelegates;

namespace RENNOTIX.Tools.ActionSystem
{
    public sealed class ActionManager : Singleton<ActionManager>
    {
        private ActionManager() { }

        /// <summary>
        /// Calls nest: Begin, Begin, End leaves the count at 1 with no event, and the next End
        /// reaches 0 and raises UpdateEnding.
        /// </summary>
        public void BeginUpdate()
        {
            ++updateCount;
        }
        public void EndUpdate()
        {
            G2Debug.Assert(updateCount > 0);

            if (--updateCount == 0 && (UpdateEnding != null)) {
                UpdateEnding();
            }
        }

        public Action GetAction(string qualifiedName) { return actions[qualifiedName]; }
        public Action FindAction(string qualifiedName)
        {
            Action action;
            if (actions.TryGetValue(qualifiedName, out action))
                return action;
            else
                return null;
        }

        public bool IsChecked(string qualifiedName) { return actions[qualifiedName].Checked; }
        /// <summary>
        /// An action that exists but is not an ActionGroup throws InvalidCastException here.
        /// </summary>
        public ActionGroup GetGroup(string qualifiedName) { return (ActionGroup)actions[qualifiedName]; }
        /// <summary>
        /// Returns null only for a missing name; a name bound to a non-group action still fails the
        /// cast.
        /// </summary>
        public ActionGroup FindGroup(string qualifiedName)
        {
            Action action;
            if (actions.TryGetValue(qualifiedName, out action))
                return (ActionGroup)action;
            else
                return null;
        }

        public void RegisterCondition(string id, Condition condition) { conditions.Add(id, condition); }
        public void UnregisterCondition(string id) { conditions.Remove(id); }
        public Condition GetCondition(string id) { return conditions[id]; }
        /// <summary>
        /// Only SimpleCondition instances can be set this way; any other registered condition type
        /// fails the cast.
        /// </summary>
        public void SetCondition(string id, bool value)
        {
            var condition = (SimpleCondition)conditions[id];
            condition.Value = value;
        }

        /// <summary>
        /// ExecuteAction returns the action's ExecuteOnly result, while ClickAction goes through
        /// Click and returns nothing.
        /// </summary>
        public bool ExecuteAction(string qualifiedName)
        {
            var action = actions[qualifiedName];
            return action.ExecuteOnly();
        }
        public void ClickAction(string qualifiedName)
        {
            var action = actions[qualifiedName];
            action.Click();
        }

        public void UnregisterAction(Action action)
        {
            actions.Remove(action.QualifiedName);
        }

        /// <summary>
        /// True between the first BeginUpdate and its matching final EndUpdate.
        /// </summary>
        internal bool IsUpdating { get { return updateCount > 0; } }

        internal event GenericDelegates.VoidFunc UpdateEnding;

        internal void RegisterAction(Action action) { actions.Add(action.QualifiedName, action); }

        private int updateCount = 0;
        private readonly Dictionary<string, Action> actions = new Dictionary<string, Action>();
        private readonly Dictionary<string, Condition> conditions = new Dictionary<string, Condition>();
    }
}
