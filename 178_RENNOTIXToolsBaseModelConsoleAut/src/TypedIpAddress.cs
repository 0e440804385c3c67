/*
 * Pairs an IP address with what it is (local, target, subnet or gateway) in an immutable value
 * type; the extension judges validity from the address alone.
 */
using System.Net;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
  /// <summary>
  /// An address of a kit's network adapter together with what it is.
  /// </summary>
  public struct TypedIpAddress
  {
    public enum Type
    {
      LOCAL,
      TARGET,
      SUBNET,
      GATEWAY,
    }

    private readonly Type ipType;
    private readonly IPAddress address;

    public TypedIpAddress(Type ipType, IPAddress address)
    {
      this.ipType = ipType;
      this.address = address;
    }

    public Type IpType
    {
      get { return ipType; }
    }

    public IPAddress Address
    {
      get { return address; }
    }
  }

  public static class TypedIpAddressExtensions
  {
    /// <summary>
    /// The type takes no part in the check; a default struct, whose address is null, is passed on
    /// to NetworkUtil as is.
    /// </summary>
    public static bool IsValid(this TypedIpAddress typedIpAddress)
    {
      return NetworkUtil.IsValid(typedIpAddress.Address);
    }
  }
}
