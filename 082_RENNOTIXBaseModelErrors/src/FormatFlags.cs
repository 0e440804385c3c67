using System;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Errors
{
	/// <summary>
	/// Defines flags that control the formatting of messages.
	/// </summary>
	[Flags]
	public enum FormatFlags
	{
		None = 0,
		
		/// <summary>
		/// Include a timestamp.
		/// </summary>
		Time = 1,
		
		/// <summary>
		/// Include the trace level.
		/// </summary>
		TraceLevel = 2,
		
		/// <summary>
		/// All format flags.
		/// </summary>
		All = Time | TraceLevel,
		/// <summary>
		/// Same value as Time.
		/// </summary>
		Default = Time
	}
}
