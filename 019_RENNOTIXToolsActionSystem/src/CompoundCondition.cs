/*
 * Combines conditions into one in conjunctive form. The outer array is an AND of clauses, and each
 * inner array is an OR of its members. The constructor subscribes once to each distinct member,
 * then sets the state, and any member change re-evaluates the whole expression. AND and OR build
 * the clause shape, and the string overloads look conditions up through ActionManager. NOT returns
 * a NotCondition, not a compound.
 */
using System;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.ActionSystem
{
    public class CompoundCondition : Condition
    {
        public CompoundCondition(params Condition[][] conditions)
            : base()
        {
            G2Debug.Assert(conditions.Length > 0);

            int count = 0;
            // A condition that appears in several clauses is subscribed only once, so one change
            // triggers one re-evaluation.
            var registeredConditions = new Set<Identity<Condition>>();

            for (int i = 0; i < conditions.Length; ++i) {
                G2Debug.Assert(conditions[i].Length > 0);

                for (int j = 0; j < conditions[i].Length; ++j) {
                    if (!registeredConditions.Contains(IdentityUtil.Identity(conditions[i][j]))) {
                        conditions[i][j].Changed += CompoundCondition_Changed;
                        registeredConditions.Add(IdentityUtil.Identity(conditions[i][j]));
                    }
                }

                count += conditions[i].Length;
            }

            // Expects at least two leaf conditions across all clauses.
            G2Debug.Assert(count >= 2);

            this.conditions = (Condition[][])conditions.Clone();
            SetState(Evaluate());
        }

        public static CompoundCondition AND(params string[] conditionNames)
        {
            var conditions = new Condition[conditionNames.Length];
            for (int i = 0; i < conditions.Length; ++i)
                conditions[i] = Singleton<ActionManager>.Instance.GetCondition(conditionNames[i]);
            return AND(conditions);
        }
        /// <summary>
        /// AND(a, b) becomes [[a], [b]]: each condition is its own one-member clause.
        /// </summary>
        public static CompoundCondition AND(params Condition[] conditions)
        {
            var conjunction = new Condition[conditions.Length][];
            for (int i = 0; i < conditions.Length; ++i)
                conjunction[i] = new[] { conditions[i] };
            return new CompoundCondition(conjunction);
        }

        public static CompoundCondition OR(params string[] conditionNames)
        {
            var conditions = new Condition[conditionNames.Length];
            for (int i = 0; i < conditions.Length; ++i)
                conditions[i] = Singleton<ActionManager>.Instance.GetCondition(conditionNames[i]);
            return OR(conditions);
        }
        /// <summary>
        /// OR(a, b) becomes [[a, b]]: one clause holding every condition.
        /// </summary>
        public static CompoundCondition OR(params Condition[] conditions)
        {
            return new CompoundCondition(new[] { conditions });
        }

        public static Condition NOT(string conditionName)
        {
            return NOT(Singleton<ActionManager>.Instance.GetCondition(conditionName));
        }
        public static Condition NOT(Condition condition)
        {
            return new NotCondition(condition);
        }

        private void CompoundCondition_Changed(Condition sender)
        {
            SetState(Evaluate());
        }

        /// <summary>
        /// Stops at the first clause with no true member. For example, [[a, b], [c]] with only b
        /// true passes the first clause, fails on c and returns false.
        /// </summary>
        private bool Evaluate()
        {
            for (int i = 0; i < conditions.Length; ++i) {
                var disjunction = conditions[i];

                bool state = false;

                for (int j = 0; j < disjunction.Length; ++j) {
                    if (disjunction[j].State) {
                        state = true;
                        break;
                    }
                }

                if (!state)
                    return false;
            }

            return true;
        }

        private readonly Condition[][] conditions;
    }
}
