namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	/// <summary>
	/// ICurveKey interface which provide getter and setter for key time
	/// </summary>
	public interface ICurveKey
	{
		/// <summary>
		/// The key's time on the curve.
		/// </summary>
		double Time
		{
			get;
			set;
		}
	}
}
