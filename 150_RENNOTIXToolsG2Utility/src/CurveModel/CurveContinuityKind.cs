using System;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	/// <summary>
	/// The continuity enforced at a curve key.
	/// </summary>
	[Serializable]
	public enum CurveContinuityKind
	{
		/// <summary>
		/// Continuity levels in increasing order: C0 joins values, C1 also first derivatives, C2
		/// also second derivatives.
		/// </summary>
		C0,
		C1,
		C2,
	}
}
