using System;


namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Encapsulate information about the type of specific, possibly undefined
	/// value.
	/// </summary>
	public interface ITypedNull
	{
		/// <summary>
		/// The type of the value, which may itself be undefined.
		/// </summary>
		Type Type { get; }
	}
}
