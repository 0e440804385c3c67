namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// The old and new value of a flag in one update. It is empty when the value did not change;
	/// Empty (false to false) is the "unchanged" value.
	/// </summary>
	public struct BoolChange
	{
		public static readonly BoolChange Empty = new BoolChange(false, false);

		private readonly bool oldValue;

		private readonly bool newValue;

		public BoolChange(bool oldValue, bool newValue)
		{
			this.oldValue = oldValue;
			this.newValue = newValue;
		}

		public bool IsEmpty
		{
			get
			{
				return this.oldValue == this.newValue;
			}
		}

		/// <summary>
		/// +1 when the value became true, -1 when it became false, else 0; counters of true values
		/// add it up.
		/// </summary>
		public int Delta
		{
			get
			{
				return this.IsEmpty ? 0 : (this.newValue ? 1 : -1);
			}
		}

		/// <summary>
		/// The value before the change, given the current one: the current value itself when
		/// nothing changed.
		/// </summary>
		public bool GetOldValue(bool currentValue)
		{
			return this.IsEmpty ? currentValue : this.oldValue;
		}
	}
}
