 using System;

namespace JetBrains.Annotations
{
	public enum AssertionConditionType
	{
		IS_TRUE = 0,
		IS_FALSE = 1,
		IS_NULL = 2,
		IS_NOT_NULL = 3,
	} 

	[Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>
		/// Default combines all three flags, giving 7.
		/// </summary>
		Default = Access | Assign | Instantiated,
		Access = 1,
		Assign = 2,
		Instantiated = 4
	}

	[Flags]
	public enum ImplicitUseTargetFlags
	{
		Default = Itself,
		Itself = 1,
		Members = 2,
		/// <summary>
		/// WithMembers combines both flags, giving 3.
		/// </summary>
		WithMembers = Itself | Members
	}
}
