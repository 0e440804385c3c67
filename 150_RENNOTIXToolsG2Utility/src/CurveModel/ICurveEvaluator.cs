using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	/// <summary>
	/// Evaluates and edits one curve segment that starts at a key; it is set up by Initialize and
	/// refreshed by Update.
	/// </summary>
	public interface ICurveEvaluator
	{
		/// <summary>
		/// Must be called before the control points are read or the curve is evaluated.
		/// </summary>
		void Initialize( CurveKey key );

		/// <returns>Get Reference of Control Point</returns>
		CurvePosition[] ControlPoints { get; }

		/// <summary>
		/// Update evaluator parameters based on new target
		/// </summary>
		void Update( CurveKey nextKey );

		/// <summary>
		/// Move Control Point if user selected and move
		/// </summary>
		/// <param name="index">Index of Control Point</param>
		/// <param name="newPos">New Position of Control Point</param>
		void MoveControlPoint( int index, CurvePosition newPos );

		/// <summary>
		/// Redefines the key's continuity behavior at this control point.
		/// Allows, for example, to enforce C0/C1/C2 continuity after these points, but only at the currently edited key,
		/// and when modifying the previous key later on this is not enforced, since that key also uses this evaluator.
		/// This way, the discontinuous edition workflow is simplified hugely.
		/// </summary>
		/// <param name="oldValue">The old <see cref="ICurveKey.Continuity" />.</param>
		/// <param name="newValue">The new <see cref="ICurveKey.Continuity" />.</param>
		void NotifyKeyContinuityChanged( CurveContinuityKind oldValue, CurveContinuityKind newValue );

		/// <summary>
		/// Evaluates the curve at the given time.
		/// </summary>
		/// <param name="time">The absolute time by which this curve will be evaluated.</param>
		/// <returns>The curve's value at the given time.</returns>
		double Evaluate( double time );

		/// <returns>
		/// List of array. Each array contains position of control points
		/// </returns>
		List<double[]> GenerateSerializationData();

		/// <summary>
		/// Compares evaluator parameters rather than object identity.
		/// </summary>
		bool ParamEquals( ICurveEvaluator other );
	}
}
