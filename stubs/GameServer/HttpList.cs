// Stand-in game server: the HTTP server list (POST /list-ip) that the client fetches before connecting.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
	/// <summary>A minimal HTTP/1.1 responder on 127.0.0.1: POST /list-ip gives list(), anything else 404.</summary>
	public class HttpList
	{
		private readonly TcpListener listener;
		private readonly Func<string> list;

		public int Port { get; private set; }

		public HttpList(int port, Func<string> list)
		{
			this.list = list;
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(acceptLoop) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Stop();
		}

		private void acceptLoop()
		{
			try
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					new Thread(() => serve(client)) { IsBackground = true }.Start();
				}
			}
			catch (Exception)
			{
				// The listener was stopped.
			}
		}

		private void serve(TcpClient client)
		{
			try
			{
				using (client)
				{
					NetworkStream stream = client.GetStream();
					var reader = new StreamReader(stream, Encoding.ASCII);
					string[] request = (reader.ReadLine() ?? "").Split(' ');
					int contentLength = 0;
					string line;
					while (!string.IsNullOrEmpty(line = reader.ReadLine()))
					{
						if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) contentLength = int.Parse(line.Substring(15).Trim());
					}
					// The form (secret=...) is read so the connection closes cleanly; it is not checked.
					reader.ReadBlock(new char[contentLength], 0, contentLength);

					bool found = request.Length > 1 && request[0] == "POST" && request[1] == "/list-ip";
					byte[] body = Encoding.UTF8.GetBytes(found ? list() : "");
					string head = "HTTP/1.1 " + (found ? "200 OK" : "404 Not Found") + "\r\nContent-Type: application/json\r\nContent-Length: "
						+ body.Length + "\r\nConnection: close\r\n\r\n";
					byte[] headBytes = Encoding.ASCII.GetBytes(head);
					stream.Write(headBytes, 0, headBytes.Length);
					stream.Write(body, 0, body.Length);
				}
			}
			catch (Exception)
			{
				// A broken request or a client that went away.
			}
		}
	}
}
