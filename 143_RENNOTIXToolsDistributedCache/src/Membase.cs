/*
 * Talks to a memcached-style text protocol server over a single TCP socket. Each cache operation
 * takes the lock and reopens the socket if an earlier failure left it null. It then writes a
 * CRLF-terminated command line and reads the CRLF-terminated reply, comparing it with the one
 * status word that means success. A SocketException during an operation closes and nulls the
 * socket, so the next call reconnects. Logging goes through a static delegate shared by all
 * instances and set by EnableLogging.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Globalization;

namespace RENNOTIX.Tools.DistributedCache
{
	public sealed class Membase
	{
		/// <summary>
		/// Guards the socket for all operations. Open and EnsureConnectionOpen lock it again while
		/// it is already held, which works because Monitor locks are reentrant on the same thread.
		/// </summary>
		private readonly object lockObj = new object();
		private Socket socket;
		private readonly string membaseNode;
		private readonly int membasePort;

		public Membase(string membaseNode, int membasePort)
		{
			this.membaseNode = membaseNode;
			this.membasePort = membasePort;
			// Connects at once; if that fails, socket stays null and the first operation tries
			// again.
			Open();
		}

		public void Open()
		{
			lock (lockObj)
			{
				DebugLog("Open connection");
				try
				{
					socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					socket.Connect(membaseNode, membasePort);
					socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, true);
					socket.Blocking = true;
				}
				catch (SocketException ex)
				{
					LogError(String.Format("Membase connection problem: {0}", ex.Message));
					// A null socket is how EnsureConnectionOpen recognises the not-connected
					// state.
					socket = null;
				}
			}
		}

		public void Close()
		{
			lock (lockObj)
			{
				DebugLog("Close connection");
				if (socket != null)
				{
					socket.Shutdown(SocketShutdown.Both);
					socket.Close();
					socket = null;
				}
			}
		}

		/// <summary>
		/// Returns true whenever a socket object exists, without probing it, so a dropped peer
		/// shows up only when a later send or receive throws.
		/// </summary>
		private bool EnsureConnectionOpen()
		{
			lock (lockObj)
			{
				if (socket != null) return true;
				Open();
				return (socket != null);
			}
		}

		public bool Wipe()
		{
			DebugLog("Wipe");
			lock (lockObj)
			{
				if (!EnsureConnectionOpen()) return false;

				try
				{
					// The server answers flush_all with "OK" on success.
					WriteCommand("flush_all");
					string status = ReadText();
					if (status != "OK")
					{
						LogError(String.Format("Membase not wiped: {0}", status));
						return false;
					}
					return true;
				}
				catch (SocketException ex)
				{
					LogError(String.Format("Membase connection problem: {0}", ex.Message));
					socket.Close();
					socket = null;
					return false;
				}
			}
		}

		public bool StoreIfDoesntExist(string key, byte[] value)
		{
			DebugLog(String.Format("StoreIfDoesntExist({0})", key));
			if (!IsValidKey(key)) return false;
			lock (lockObj)
			{
				if (!EnsureConnectionOpen()) return false;

				try
				{
					// The command line holds the key, flags 0, expiry 0 and the byte count, so a
					// 5-byte value sends "add k 0 0 5". The bytes follow with their own CRLF, and
					// "add" succeeds only when the key is absent.
					WriteCommand("add " + key + " 0 0 " + value.Length.ToString(CultureInfo.InvariantCulture));
					WriteData(value);
					string status = ReadText();
					if (status != "STORED")
					{
						LogError(String.Format("{0} not stored: {1}", key, status));
						return false;
					}
					return true;
				}
				catch (SocketException ex)
				{
					LogError(String.Format("Membase connection problem: {0}", ex.Message));
					socket.Close();
					socket = null;
					return false;
				}
			}
		}

		/// <summary>
		/// Parses the header line, so "VALUE k 0 5" yields length 5. A miss replies with just
		/// "END", which fails the match and makes Retrieve return null.
		/// </summary>
		private static readonly Regex getResultRegex = new Regex("^VALUE (?<key>\\S+) (?<flags>\\S+) (?<length>\\S+)", RegexOptions.Compiled);

		public byte[] Retrieve(string key)
		{
			DebugLog(String.Format("Retrieve({0})", key));
			if (!IsValidKey(key)) return null;
			lock (lockObj)
			{
				if (!EnsureConnectionOpen()) return null;

				try
				{
					WriteCommand("get " + key);
					string reply = ReadText();
					Match match = getResultRegex.Match(reply);
					if (!match.Success)
					{
						LogError(String.Format("Unexpected reply when retrieving: {0}", reply));
						return null;
					}
					int length = Int32.Parse(match.Groups["length"].Value);

					// The payload and its CRLF are read by exact byte count, then the closing
					// "END" line must follow.
					byte[] value = ReadBinary(length);
					string endOfData = ReadText();
					if (endOfData != "END")
					{
						LogError(String.Format("Unexpected end of data tag: {0}", endOfData));
						return null;
					}
					return value;
				}
				catch (SocketException ex)
				{
					LogError(String.Format("Membase connection problem: {0}", ex.Message));
					socket.Close();
					socket = null;
					return null;
				}
			}
		}

		public bool Remove(string key)
		{
			DebugLog(String.Format("Remove({0})", key));
			if (!IsValidKey(key)) return false;
			lock (lockObj)
			{
				if (!EnsureConnectionOpen()) return false;

				try
				{
					WriteCommand("delete " + key);
					string status = ReadText();
					// Any reply other than "DELETED", such as the one for a missing key, returns
					// false.
					if (status != "DELETED")
					{
						LogError(String.Format("{0} not removed: {1}", key, status));
						return false;
					}
					return true;
				}
				catch (SocketException ex)
				{
					LogError(String.Format("Membase connection problem: {0}", ex.Message));
					socket.Close();
					socket = null;
					return false;
				}
			}
		}

		/// <summary>
		/// Whitespace or control characters would split or end the command line. A null key passes
		/// this check.
		/// </summary>
		private static bool IsValidKey(string key)
		{
			if (key != null && key.Any(c => Char.IsWhiteSpace(c) || Char.IsControl(c)))
			{
				LogError("Invalid key: keys may not contain whitespace or control characters");
				return false;
			}
			return true;
		}

		private static bool includeDebugMessages;
		private static Action<string> onLogMessageDelegate;

		public static void EnableLogging(Action<string> onLogMessageDelegate, bool includeDebugMessages)
		{
			Membase.includeDebugMessages = includeDebugMessages;
			Membase.onLogMessageDelegate = onLogMessageDelegate;
		}

		/// <summary>
		/// Reads one byte at a time until the last two characters are CR and LF, then strips them,
		/// so "STORED\r\n" returns "STORED". Each byte is cast straight to a char.
		/// </summary>
		private string ReadText()
		{
			StringBuilder text = new StringBuilder();
			do
			{
				text.Append(ReadChar());
			}
			while ((text.Length < 2) || (text[text.Length - 2] != '\r') || (text[text.Length - 1] != '\n'));
			DebugLog(String.Format("ReadText() => \"{0}\"", text.ToString(0, text.Length - 2)));
			return text.ToString(0, text.Length - 2);
		}

		private byte[] ReadBinary(int size)
		{
			DebugLog(String.Format("ReadBinary({0})", size));
			byte[] data = ReadBytes(size);
			byte[] endOfData = ReadBytes(2);
			// The payload must be followed by exactly CR LF, or null is returned.
			if ((endOfData[0] != '\r') || (endOfData[1] != '\n'))
			{
				LogError("Invalid end of data");
				return null;
			}
			return data;
		}

		private void WriteCommand(string command)
		{
			DebugLog(String.Format("WriteCommand(\"{0}\")", command));
			socket.Send(Encoding.ASCII.GetBytes(command + "\r\n"));
		}

		private void WriteData(byte[] data)
		{
			DebugLog(String.Format("WriteData({0} bytes)", data.Length));
			socket.Send(data);
			socket.Send(Encoding.ASCII.GetBytes("\r\n"));
		}

		private char ReadChar()
		{
			return (char)ReadBytes(1)[0];
		}

		/// <summary>
		/// Loops because Receive may return fewer bytes than asked. A zero-byte receive means the
		/// peer closed, and it is raised as a SocketException so the caller's catch resets the
		/// connection.
		/// </summary>
		private byte[] ReadBytes(int size)
		{
			byte[] data = new byte[size];
			int offset = 0;
			while (offset < size)
			{
				int received = socket.Receive(data, offset, size - offset, SocketFlags.None);
				if (received == 0) throw new SocketException((int)SocketError.ConnectionReset);
				offset += received;
			}
			return data;
		}

		/// <summary>
		/// Emits only when debug output was enabled and a delegate is set.
		/// </summary>
		private static void DebugLog(string message)
		{
			if (!includeDebugMessages) return;
			if (onLogMessageDelegate != null)
			{
				onLogMessageDelegate(message);
			}
		}

		private static void Log(string message)
		{
			if (onLogMessageDelegate != null)
			{
				onLogMessageDelegate(message);
			}
		}

		/// <summary>
		/// Error messages bypass the debug flag and are sent whenever a delegate exists.
		/// </summary>
		private static void LogError(string message)
		{
			if (onLogMessageDelegate != null)
			{
				onLogMessageDelegate(String.Format("Membase error: {0}", message));
			}
		}
	}
}
