using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.XboxOneConsoleAutomation
{
	/// <summary>
	/// One kit the XDK knows, by name and address. Equal when both are.
	/// </summary>
	public sealed class XBoxOneEnumeratedDevice : IEquatable<XBoxOneEnumeratedDevice>
	{
		/// <summary>
		/// The XDK's kit tool; the XDK installer sets DurangoXDK to its folder.
		/// </summary>
		internal const string XBCONNECT_PATH = "\"%DurangoXDK%\\bin\\xbconnect.exe\"";

		private const int TIMEOUT_MS = 10000;

		public XBoxOneEnumeratedDevice(string name, IPAddress address)
		{
			Name = name;
			Address = address;
		}

		public string Name { get; private set; }

		public IPAddress Address { get; private set; }

		/// <summary>
		/// Lists the registered kits with "xbconnect /L": a line a kit, its name followed by its
		/// address. Lines that do not end in an address are skipped.
		/// </summary>
		public static Result<IEnumerable<XBoxOneEnumeratedDevice>> Enumerate()
		{
			var lines = new List<string>();
			var result = ConsoleProcessRunner.RunBlocking(XBCONNECT_PATH, "/L", TIMEOUT_MS, lines);

			if(result.HasFailed)
			{
				return Result.Failure("Enumerating Xbox One kits FAILED: {0}", result.Information);
			}
			if(result.Payload != 0)
			{
				return Result.Failure("Enumerating Xbox One kits FAILED: xbconnect exited with {0}: {1}", result.Payload, string.Join(" ", lines));
			}

			var devices = new List<XBoxOneEnumeratedDevice>();

			foreach(var line in lines)
			{
				var parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				IPAddress address;

				if(parts.Length >= 2 && IPAddress.TryParse(parts[parts.Length - 1], out address) && NetworkUtil.IsValid(address))
				{
					devices.Add(new XBoxOneEnumeratedDevice(string.Join(" ", parts.Take(parts.Length - 1)), address));
				}
			}

			return Result.Success<IEnumerable<XBoxOneEnumeratedDevice>>(devices);
		}

		public bool Equals(XBoxOneEnumeratedDevice other)
		{
			return other != null && Name == other.Name && Equals(Address, other.Address);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as XBoxOneEnumeratedDevice);
		}

		public override int GetHashCode()
		{
			return (Name ?? string.Empty).GetHashCode() ^ (Address == null ? 0 : Address.GetHashCode());
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", Name, Address);
		}
	}
}
