using System;

namespace RENNOTIX.Tools.Exchange.CppTypes
{
	/// <summary>
	/// Base of the serialized C++ array descriptors (TArray, TArrayRef): where the array's data
	/// starts and how long it is.
	/// </summary>
	[Serializable()]
	public abstract class TArrayBase
	{
		public abstract void Set(int offset, int totalLength);

		public abstract Int32 GetOffset();
	}
}
