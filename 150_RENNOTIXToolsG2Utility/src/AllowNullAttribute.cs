using System;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Marks a parameter, field or property that may be null.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.ReturnValue)]
	public sealed class AllowNullAttribute : Attribute
	{
	}
}
