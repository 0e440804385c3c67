/*
 * Base for observable boolean conditions whose value lives in ReadOnlyObservableProperty<bool>.
 * Subclasses change it only through SetState, and when the base class reports a change, Changed is
 * raised before the base handler runs.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.ActionSystem
{
    public delegate void ConditionChangedHandler(Condition sender);

    public abstract class Condition : ReadOnlyObservableProperty<bool>
    {
        protected Condition() : base() { }
        public Condition(bool initialState) : base(initialState) { }

        /// <summary>
        /// These two never call SetState, so their state stays at the value given in their
        /// constructors.
        /// </summary>
        public static readonly Condition True = new TrueCondition();
        public static readonly Condition False = new FalseCondition();

        public bool State { get { return Value; } }

        public event ConditionChangedHandler Changed;

        protected override void WhenPropertyChanged(bool newValue, bool oldValue)
        {
            if (Changed != null)
                Changed(this);

            base.WhenPropertyChanged(newValue, oldValue);
        }

        protected void SetState(bool newValue)
        {
            SetValue(newValue);
        }

        /// <summary>
        /// Holds while both conditions hold.
        /// </summary>
        public static Condition operator &(Condition a, Condition b)
        {
            // Chained operators nest rather than flatten: (a & b) & c is a compound with another
            // compound as its first member.
            return CompoundCondition.AND(a, b);
        }

        /// <summary>
        /// Holds while either condition holds.
        /// </summary>
        public static Condition operator |(Condition a, Condition b)
        {
            return CompoundCondition.OR(a, b);
        }

        private sealed class TrueCondition : Condition
        {
            public TrueCondition() : base(true) { }
        }
        private sealed class FalseCondition : Condition
        {
            public FalseCondition() : base(false) { }
        }
    }
}
