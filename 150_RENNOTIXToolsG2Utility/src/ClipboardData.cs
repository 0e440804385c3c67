using System;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A typed clipboard entry: the value as text together with the ID of its data type, so that a
	/// paste can refuse a value of another type.
	/// </summary>
	[Serializable]
	public sealed class ClipboardData
	{
		public ResourceID typeID;
		public string data;

		public ClipboardData(ResourceID typeID, string data)
		{
			this.typeID = typeID;
			this.data = data;
		}
	}
}
