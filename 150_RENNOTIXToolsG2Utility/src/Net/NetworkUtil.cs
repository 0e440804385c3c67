using System.Net;
using System.Net.Sockets;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Checks on IPv4 addresses of dev kits and their subnets.
	/// </summary>
	public static class NetworkUtil
	{
		/// <summary>
		/// An address that names a host: not null, IPv4, not None/Any.
		/// </summary>
		public static bool IsValid(IPAddress address)
		{
			return address != null && address.AddressFamily == AddressFamily.InterNetwork && !address.Equals(IPAddress.None) && !address.Equals(IPAddress.Any);
		}

		/// <summary>
		/// The network part of an address under its subnet mask; null when either is missing.
		/// </summary>
		public static IPAddress GetNetAddress(IPAddress address, IPAddress subnetMask)
		{
			if (address == null || subnetMask == null)
			{
				return null;
			}
			byte[] bytes = address.GetAddressBytes();
			byte[] mask = subnetMask.GetAddressBytes();
			for (int i = 0; i < bytes.Length && i < mask.Length; i++)
			{
				bytes[i] &= mask[i];
			}
			return new IPAddress(bytes);
		}
	}
}
