/*
 * Immutable value holding the total number of streaming states that entity nodes compare their own
 * state count against. Equality and hashing use only that count, so two instances built with the
 * same number are interchangeable. The parameterless constructor gives a count of 0.
 */
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	public sealed class GlobalResourceGraphState
	{
		/// <summary>
		/// The public field and the StreamingStateCount property expose the same value.
		/// </summary>
		public readonly int streamingStateCount;

		public int StreamingStateCount
		{
			get
			{
				return this.streamingStateCount;
			}
		}

		public GlobalResourceGraphState() : this(0)
		{
		}

		public GlobalResourceGraphState(int streamingStateCount)
		{
			this.streamingStateCount = streamingStateCount;
		}

		public override bool Equals(object obj)
		{
			RENNOTIX.Base.Model.EngineResourceGraph.GlobalResourceGraphState globalResourceGraphState = obj as RENNOTIX.Base.Model.EngineResourceGraph.GlobalResourceGraphState;
			return (object)globalResourceGraphState != null && this.streamingStateCount == globalResourceGraphState.StreamingStateCount;
		}

		public override int GetHashCode()
		{
			// The count itself serves as the hash, which matches Equals because equal instances
			// have equal counts.
			return this.streamingStateCount;
		}

		public override string ToString()
		{
			return string.Format("{0} streaming states", this.streamingStateCount);
		}

		public static bool operator ==(RENNOTIX.Base.Model.EngineResourceGraph.GlobalResourceGraphState a, RENNOTIX.Base.Model.EngineResourceGraph.GlobalResourceGraphState b)
		{
			return RENNOTIX.Tools.G2Utility.ObjectUtil.SafeEquals(a, b);
		}

		public static bool operator !=(RENNOTIX.Base.Model.EngineResourceGraph.GlobalResourceGraphState a, RENNOTIX.Base.Model.EngineResourceGraph.GlobalResourceGraphState b)
		{
			return !RENNOTIX.Tools.G2Utility.ObjectUtil.SafeEquals(a, b);
		}
	}
}
