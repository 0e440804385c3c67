using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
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

		/// <summary>
		/// The IPv4 addresses of a host name or of an address written as text.
		/// </summary>
		public static IEnumerable<IPAddress> GetIPv4Addresses(string hostNameOrAddress)
		{
			IPAddress address;
			if (IPAddress.TryParse(hostNameOrAddress, out address))
			{
				return new[] { address }.Where(a => a.AddressFamily == AddressFamily.InterNetwork);
			}
			return Dns.GetHostAddresses(hostNameOrAddress).Where(a => a.AddressFamily == AddressFamily.InterNetwork);
		}

		/// <summary>
		/// The IPv4 addresses of this machine.
		/// </summary>
		public static IEnumerable<IPAddress> GetLocalHostIPv4Addresses()
		{
			return GetIPv4Addresses(Dns.GetHostName());
		}

		/// <summary>
		/// This machine's IPv4 address in the subnet with the given network address; the first local
		/// address when none of them is in it.
		/// </summary>
		public static IPAddress FindHostAddressInSubnet(IPAddress netAddress)
		{
			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				foreach (UnicastIPAddressInformation unicast in networkInterface.GetIPProperties().UnicastAddresses)
				{
					if (unicast.Address.AddressFamily == AddressFamily.InterNetwork && unicast.IPv4Mask != null &&
						netAddress.Equals(GetNetAddress(unicast.Address, unicast.IPv4Mask)))
					{
						return unicast.Address;
					}
				}
			}
			return GetLocalHostIPv4Addresses().FirstOrDefault();
		}

		/// <summary>
		/// This machine's address on the route to a host; null when no route is found. A UDP connect
		/// only selects the route; no packet is sent.
		/// </summary>
		public static IPAddress FindHostAddressTowards(string remoteHost)
		{
			try
			{
				using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
				{
					probe.Connect(remoteHost, 9);
					return ((IPEndPoint)probe.LocalEndPoint).Address;
				}
			}
			catch (SocketException)
			{
				return null;
			}
		}
	}
}
