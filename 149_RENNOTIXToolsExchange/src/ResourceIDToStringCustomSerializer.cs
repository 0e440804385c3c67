using System;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// Represents a <see cref="SimpleCustomSerializer" /> that serializes and deserializes a <see cref="ResourceID" /> to
	/// and from a <see cref="string" />.
	/// </summary>
	public class ResourceIDToStringCustomSerializer : SimpleCustomSerializer<ResourceID, String>
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ResourceIDToStringCustomSerializer()
		{
			SourceToDest	=	( reference ) =>
			                    {
									// The conversion throws if the reference isn't a ResourceID.
									return ( reference as ResourceID ).AsString();
			                    };

			DestToSource	=	( reference ) =>
			                    {
									return new ResourceID( reference as String );
			                    };
		}
	}
}
