// Stands in for the running game (engine) built with memory tracking: it connects to the memory
// tracker (memorytrackerguipart, or any 201 Server) on 127.0.0.1:15400 and streams the allocation
// events of a scripted scene load in the tracker's packet protocol: the handshake (endianness word
// 0xDEADBEEF, process id, ticks per second, platform, module list), then packets of a 64-bit header
// (2-bit packet type, 6-bit command, payload) with their data, little-endian.
//   game.exe [-host 127.0.0.1] [-port 15400] [-allocations 1000] [-scene <resource id>]
//            [-state <streaming state>] [-snapshot <file>] [-nostack <n>]
// -nostack n: every n-th allocation, from the first, is sent without a stack (1: none has one).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MemoryTrackedGame
{
	internal static class Program
	{
		private const ulong ALLOCATION = 0, DEALLOCATION = 1, COMMAND = 2;
		private const ulong PUSH_SCOPE = 1, THREAD_NAME = 3, SAVE_SNAPSHOT = 4, POP_SCOPE = 6, APP_STATE = 7, NEW_MODULE = 9,
			LOAD_RESOURCE = 11, MEMORY_RANGE = 19, NAMED_MARKER = 20, COMMIT = 21;

		private const uint MAIN_THREAD = 1;
		private const ulong POOL_START = 0x10000000, POOL_LENGTH = 0x4000000, PAGE_SIZE = 0x10000;
		private const ulong ENGINE_BASE = 0x7FF600000000;

		private static int Main(string[] args)
		{
			string host = Option(args, "-host", "127.0.0.1");
			int port = int.Parse(Option(args, "-port", "15400"));
			int allocations = int.Parse(Option(args, "-allocations", "1000"));
			string scene = Option(args, "-scene", "assembly:/Scenes/Level1/level1.entity");
			string streamingState = Option(args, "-state", "Loaded");
			string snapshot = Option(args, "-snapshot", null);
			int noStack = int.Parse(Option(args, "-nostack", "0"));

			TcpClient client = null;
			for (int attempt = 0; client == null; ++attempt)
			{
				try
				{
					client = new TcpClient(host, port);
				}
				catch (SocketException)
				{
					if (attempt == 50)
					{
						Console.Error.WriteLine("game: no memory tracker at {0}:{1}", host, port);
						return 1;
					}
					Thread.Sleep(200);
				}
			}

			using (client)
			using (var writer = new BinaryWriter(client.GetStream()))
			{
				// Handshake.
				writer.Write(0xDEADBEEFu);
				writer.Write(4242u);
				writer.Write(1000000u);
				WriteSized(writer, "PC");
				WriteSized(writer, "0x400000 0x200000 game.exe\n");

				Command(writer, NEW_MODULE, Encoding.ASCII.GetByteCount(EngineModule()));
				writer.Write(Encoding.ASCII.GetBytes(EngineModule()));

				Command(writer, THREAD_NAME, "Main Thread".Length);
				writer.Write(MAIN_THREAD);
				writer.Write(Encoding.ASCII.GetBytes("Main Thread"));

				Command(writer, MEMORY_RANGE, 0);
				writer.Write(Encoding.ASCII.GetBytes("System\0"));
				writer.Write(POOL_START);
				writer.Write(POOL_LENGTH);
				writer.Write(PAGE_SIZE);

				Command(writer, COMMIT, 0);
				writer.Write(POOL_START);
				writer.Write(PAGE_SIZE * 64);

				AppState(writer, "SceneResourceID", scene);

				Command(writer, PUSH_SCOPE, scene.Length);
				writer.Write(MAIN_THREAD);
				writer.Write(Encoding.ASCII.GetBytes(scene));

				Command(writer, LOAD_RESOURCE, 0);
				writer.Write(MAIN_THREAD);
				writer.Write(0x1234567890ABCDEFul);

				// Allocations of 64..1024 bytes from two call sites; every third one is freed again.
				var live = new List<ulong>();
				ulong address = POOL_START;
				for (int i = 0; i < allocations; ++i)
				{
					// A named marker part way through, so the tracker's history has one before the end.
					if (i == allocations / 2)
						NamedMarker(writer, "Half loaded");
					ulong size = 64ul << (i % 5);
					writer.Write(address | ALLOCATION);
					writer.Write(MAIN_THREAD);
					writer.Write(size);
					ulong[] stack = noStack > 0 && i % noStack == 0 ? new ulong[0]
						: i % 2 == 0
						? new[] { ENGINE_BASE + 0x110, ENGINE_BASE + 0x210 }
						: new[] { ENGINE_BASE + 0x310, ENGINE_BASE + 0x210 };
					writer.Write((ulong)stack.Length << 57);
					foreach (ulong frame in stack)
						writer.Write(frame);
					live.Add(address);
					address += (size + 15) & ~15ul;

					if (i % 3 == 2)
					{
						writer.Write(live[live.Count - 2] | DEALLOCATION);
						writer.Write(MAIN_THREAD);
						live.RemoveAt(live.Count - 2);
					}
				}

				Command(writer, POP_SCOPE, 0);
				writer.Write(MAIN_THREAD);

				NamedMarker(writer, "Scene loaded");

				AppState(writer, "StreamingState", streamingState);

				if (snapshot != null)
				{
					Command(writer, SAVE_SNAPSHOT, Encoding.ASCII.GetByteCount(snapshot));
					writer.Write(Encoding.ASCII.GetBytes(snapshot));
				}

				writer.Flush();
				Console.WriteLine("game: streamed {0} allocations ({1} live) to {2}:{3}", allocations, live.Count, host, port);
				// Stays connected a moment, as a running game would, before it quits.
				Thread.Sleep(500);
			}
			return 0;
		}

		private static string EngineModule()
		{
			return string.Format("0x{0:X} 0x100000 engine.dll\n0x100 0x100 Renderer::CreateTexture\n0x200 0x100 Scene::Load\n0x300 0x100 Physics::CreateBody\n", ENGINE_BASE);
		}

		private static void Command(BinaryWriter writer, ulong command, long payload)
		{
			writer.Write(COMMAND | (command << 2) | ((ulong)payload << 8));
		}

		private static void NamedMarker(BinaryWriter writer, string name)
		{
			Command(writer, NAMED_MARKER, 0);
			writer.Write(Encoding.ASCII.GetBytes(name + "\0"));
		}

		private static void AppState(BinaryWriter writer, string key, string value)
		{
			writer.Write(COMMAND | (APP_STATE << 2) | ((ulong)value.Length << 8) | ((ulong)key.Length << 24));
			writer.Write(Encoding.ASCII.GetBytes(key));
			writer.Write(Encoding.ASCII.GetBytes(value));
		}

		private static void WriteSized(BinaryWriter writer, string text)
		{
			writer.Write((ulong)text.Length);
			writer.Write(Encoding.ASCII.GetBytes(text));
		}

		private static string Option(string[] args, string name, string defaultValue)
		{
			int index = Array.IndexOf(args, name);
			return index >= 0 && index + 1 < args.Length ? args[index + 1] : defaultValue;
		}
	}
}
