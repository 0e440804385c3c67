// Stands in for the game engine (engine.exe) as G2Tester runs it: it connects to TraceSink on
// 127.0.0.1:15200 as process "engine", traces the load of the scene given by "-ao SCENE <id>" (if any)
// and "Scene initialization complete", then keeps running like the game until it is killed or the
// process that started it ends. Started with "-ao CON_PORT <port>" (as bin/engine_lite.exe, the
// engine the Animation Tool 2 embeds) it serves that tool instead, and with "-ao CON_PORT <port>
// ... -ao PASSIVE 0|1" (as the editor's engine model, part 179, starts engine.exe) the editor: see
// EngineLite.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RENNOTIX.Tools.Trace;

namespace EngineStandIn
{
    static class Program
    {
        static int id;

        static int Main(string[] args)
        {
            var scene = "";
            int conPort = -1;
            bool forEditor = false;
            for (int i = 0; i + 2 < args.Length; i++)
                if (args[i] == "-ao" && args[i + 1].Equals("SCENE", StringComparison.OrdinalIgnoreCase))
                    scene = args[i + 2];
                else if (args[i] == "-ao" && args[i + 1].Equals("CON_PORT", StringComparison.OrdinalIgnoreCase))
                    conPort = int.Parse(args[i + 2]);
                else if (args[i] == "-ao" && args[i + 1].Equals("PASSIVE", StringComparison.OrdinalIgnoreCase))
                    forEditor = true;
            if (conPort >= 0)
            {
                var parent = ParentProcess();
                return EngineLite.Run(conPort, () => parent == null || !parent.HasExited, forEditor);
            }

            var context = new TraceMessageConverterContext(new TraceContextMessage(DateTime.Now,
                Process.GetCurrentProcess().Id, "engine", "pc", Dns.GetHostName()));
            using (var socket = Connect())
            {
                if (socket == null)
                {
                    Console.Error.WriteLine("engine: no TraceSink on 127.0.0.1:" + TraceSinkProtocol.WRITER_PORT);
                    return 1;
                }
                var buffer = new byte[64 * 1024];
                socket.Send(BitConverter.GetBytes(TraceSinkProtocol.BYTE_ORDER_MARK));
                Send(socket, buffer, context.ContextMessage.SerializeToBytes(buffer, 4));
                Trace(socket, buffer, context, "Loading scene " + scene);
                Trace(socket, buffer, context, "Scene initialization complete");
                Console.WriteLine("engine: scene loaded");

                var parent = ParentProcess();
                while (parent == null || !parent.HasExited)
                    Thread.Sleep(500);
            }
            return 0;
        }

        static Socket Connect()
        {
            for (int attempt = 0; attempt < 20; attempt++)
            {
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    socket.Connect(IPAddress.Loopback, TraceSinkProtocol.WRITER_PORT);
                    return socket;
                }
                catch (SocketException)
                {
                    socket.Close();
                    Thread.Sleep(500);
                }
            }
            return null;
        }

        static void Trace(Socket socket, byte[] buffer, TraceMessageConverterContext context, string body)
        {
            var message = new TraceMessage(DateTime.UtcNow, ++id, uint.MaxValue, string.Empty,
                context.ContextMessage.ProcessID, "engine", "pc", context.ContextMessage.HostName,
                "", 0, TraceMessage.TraceLevel.Information, "Engine", body);
            Send(socket, buffer, message.SerializeToBytes(buffer, 4, context));
        }

        static void Send(Socket socket, byte[] buffer, int length)
        {
            Array.Copy(BitConverter.GetBytes(length), buffer, 4);
            socket.Send(buffer, 0, length + 4, SocketFlags.None);
        }

        /// <summary>
        /// The process that started this one, read from /proc; null where there is none.
        /// </summary>
        static Process ParentProcess()
        {
            try
            {
                var stat = File.ReadAllText("/proc/self/stat");
                var fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                return Process.GetProcessById(int.Parse(fields[1]));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
