using System;

namespace RENNOTIX.ToolsBase.Model.Engine
{
	/// <summary>
	/// Describes the different sub-element types that can be snapped to, which are
	/// defined in an exchange app.
	/// </summary>
	[Flags]
	public enum ESnapType
	{
		None = 0,
		Pivot = 1 << 0,
		Vertex = 1 << 1,
		EdgeMidpoint = 1 << 2,
		Edge = 1 << 3,
		Triangle = 1 << 4,
		/// <summary>
		/// Bits 5 to 7 are unused; TargetGridPlane has the value 256.
		/// </summary>
		TargetGridPlane = 1 << 8,
	}
}
