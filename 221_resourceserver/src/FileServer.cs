using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RENNOTIX.Tools.Trace;

namespace resourceserver
{
	/// <summary>
	/// Serves files on the file-serving port: a client sends a file path as one UTF-8 line and gets
	/// back its length (8 bytes, little-endian; -1 when it cannot be read) followed by its bytes.
	/// </summary>
	internal sealed class FileServer
	{
		private TcpListener listener;

		public bool Initialize(int port)
		{
			try
			{
				listener = new TcpListener(IPAddress.Any, port);
				listener.Start();
			}
			catch (SocketException e)
			{
				TraceSink.TraceError("FileServer", "Unable to listen on port {0}: {1}", port, e.Message);
				return false;
			}
			new Thread(AcceptLoop) { IsBackground = true, Name = "FileServer" }.Start();
			return true;
		}

		private void AcceptLoop()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (SocketException)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
			}
		}

		private static void Serve(TcpClient client)
		{
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				try
				{
					string path = new StreamReader(stream, Encoding.UTF8).ReadLine();
					byte[] data = null;
					try
					{
						if (path != null)
							data = File.ReadAllBytes(path);
					}
					catch (IOException)
					{
					}
					catch (UnauthorizedAccessException)
					{
					}
					var writer = new BinaryWriter(stream);
					writer.Write(data == null ? -1L : data.LongLength);
					if (data != null)
						writer.Write(data);
					writer.Flush();
				}
				catch (IOException)
				{
				}
			}
		}
	}
}
