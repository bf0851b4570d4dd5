// Stand-in for Pomelo's transporter: frames packages with PackageProtocol over a TCP socket, for the client and the stand-in server.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Pomelo.DotNetClient
{
	public class Transporter
	{
		private readonly Socket socket;
		private readonly Action<Package> onPackage;
		private readonly Action<bool> onClosed;
		private readonly StateObject state = new StateObject();
		private readonly MemoryStream pending = new MemoryStream();
		private readonly object sendLock = new object();
		private int closed;

		/// <summary>
		/// onPackage and onClosed run on the receive thread. onClosed(error) is called once when the
		/// peer closes (false) or the socket fails (true), never after Close().
		/// </summary>
		public Transporter(Socket socket, Action<Package> onPackage, Action<bool> onClosed)
		{
			this.socket = socket;
			this.onPackage = onPackage;
			this.onClosed = onClosed;
		}

		public void Start()
		{
			new Thread(receiveLoop) { IsBackground = true }.Start();
		}

		public void Send(PackageType type, byte[] body)
		{
			try
			{
				lock (sendLock) socket.Send(PackageProtocol.encode(type, body));
			}
			catch (Exception)
			{
				finish(true);
			}
		}

		public void Close()
		{
			if (Interlocked.Exchange(ref closed, 1) == 0) socket.Close();
		}

		private void receiveLoop()
		{
			bool error = false;
			try
			{
				int n;
				while ((n = socket.Receive(state.buffer)) > 0)
				{
					pending.Write(state.buffer, 0, n);
					splitPackages();
				}
			}
			catch (Exception)
			{
				error = true;
			}
			finish(error);
		}

		/// <summary>Hands on every complete package (4-byte header plus body) and keeps the rest.</summary>
		private void splitPackages()
		{
			byte[] buf = pending.GetBuffer();
			int length = (int)pending.Length, offset = 0;
			while (length - offset >= PackageProtocol.HEADER_LENGTH)
			{
				int size = PackageProtocol.HEADER_LENGTH + (buf[offset + 1] << 16 | buf[offset + 2] << 8 | buf[offset + 3]);
				if (length - offset < size) break;
				byte[] package = new byte[size];
				Array.Copy(buf, offset, package, 0, size);
				offset += size;
				onPackage(PackageProtocol.decode(package));
			}
			byte[] rest = new byte[length - offset];
			Array.Copy(buf, offset, rest, 0, rest.Length);
			pending.SetLength(0);
			pending.Write(rest, 0, rest.Length);
		}

		private void finish(bool error)
		{
			if (Interlocked.Exchange(ref closed, 1) != 0) return;
			socket.Close();
			onClosed(error);
		}
	}
}
