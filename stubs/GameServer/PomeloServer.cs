// Stand-in game server: the Pomelo side of the wire (sessions, handshake, heartbeat, requests, pushes) on loopback.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Pomelo.DotNetClient;
using SimpleJSON;

namespace GameServer
{
	/// <summary>One client connection.</summary>
	public class Session
	{
		public readonly int Id;
		/// <summary>The lower-case user name once logged in, else null.</summary>
		public string Username;
		internal Transporter Transporter;
		internal long LastReceived;
		internal Action<Session> Closed;

		internal Session(int id)
		{
			Id = id;
		}

		public void Push(string route, JSONNode body)
		{
			Transporter.Send(PackageType.PKG_DATA, new Message(MessageType.PUSH, 0, route, body).Encode());
		}

		/// <summary>Sends a kick and drops the connection.</summary>
		public void Kick()
		{
			Transporter.Send(PackageType.PKG_KICK, null);
			Close();
		}

		internal void Close()
		{
			Transporter.Close();
			Closed(this);
		}
	}

	public class PomeloServer
	{
		private readonly List<TcpListener> listeners = new List<TcpListener>();
		private readonly List<Session> sessions = new List<Session>();
		private readonly Func<Session, string, JSONNode, JSONNode> handle;
		private readonly int heartbeatSec;
		private readonly Timer heartbeatTimer;
		private int lastId;

		public int Port { get; private set; }

		/// <summary>Raised once when a session closes, on the thread that closed it.</summary>
		public event Action<Session> SessionClosed;

		/// <summary>
		/// Listens on 127.0.0.1 and ::1 (port 0 picks a free port). handle(session, route, body) gives
		/// the response body of a request (a notify's result is dropped); it runs on the session's thread.
		/// </summary>
		public PomeloServer(int port, int heartbeatSec, Func<Session, string, JSONNode, JSONNode> handle)
		{
			this.handle = handle;
			this.heartbeatSec = heartbeatSec;
			Port = listen(IPAddress.Loopback, port);
			try
			{
				listen(IPAddress.IPv6Loopback, Port);
			}
			catch (SocketException)
			{
				// No IPv6 on this machine: the client falls back to the IPv4 address.
			}
			heartbeatTimer = new Timer(_ => dropSilent(), null, 1000, 1000);
		}

		public List<Session> Sessions
		{
			get { lock (sessions) return new List<Session>(sessions); }
		}

		public void Push(string username, string route, JSONNode body)
		{
			foreach (Session session in Sessions)
			{
				if (session.Username == username) session.Push(route, body);
			}
		}

		public void Stop()
		{
			heartbeatTimer.Dispose();
			foreach (TcpListener listener in listeners) listener.Stop();
			foreach (Session session in Sessions) session.Close();
		}

		private int listen(IPAddress ip, int port)
		{
			var listener = new TcpListener(ip, port);
			listener.Start();
			listeners.Add(listener);
			new Thread(() => acceptLoop(listener)) { IsBackground = true }.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		private void acceptLoop(TcpListener listener)
		{
			try
			{
				while (true) open(listener.AcceptSocket());
			}
			catch (Exception)
			{
				// The listener was stopped.
			}
		}

		private void open(Socket socket)
		{
			var session = new Session(Interlocked.Increment(ref lastId));
			session.LastReceived = Environment.TickCount64;
			session.Closed = s =>
			{
				bool removed;
				lock (sessions) removed = sessions.Remove(s);
				if (removed) SessionClosed?.Invoke(s);
			};
			session.Transporter = new Transporter(socket, p => onPackage(session, p), _ => session.Closed(session));
			lock (sessions) sessions.Add(session);
			session.Transporter.Start();
		}

		private void onPackage(Session session, Package package)
		{
			session.LastReceived = Environment.TickCount64;
			switch (package.type)
			{
				case PackageType.PKG_HANDSHAKE:
					var sys = new JSONClass();
					sys.Add("heartbeat", heartbeatSec);
					var reply = new JSONClass();
					reply.Add("code", 200);
					reply.Add("sys", sys);
					session.Transporter.Send(PackageType.PKG_HANDSHAKE, Encoding.UTF8.GetBytes(reply.ToString()));
					break;
				case PackageType.PKG_HEARTBEAT:
					session.Transporter.Send(PackageType.PKG_HEARTBEAT, null);
					break;
				case PackageType.PKG_DATA:
					Message message = Message.Decode(package.body);
					JSONNode response = handle(session, message.route, message.data);
					if (message.type == MessageType.REQUEST)
					{
						session.Transporter.Send(PackageType.PKG_DATA, new Message(MessageType.RESPONSE, message.id, null, response).Encode());
					}
					break;
			}
		}

		/// <summary>Drops sessions that sent nothing (not even a heartbeat) for two heartbeat intervals.</summary>
		private void dropSilent()
		{
			if (heartbeatSec <= 0) return;
			foreach (Session session in Sessions)
			{
				if (Environment.TickCount64 - session.LastReceived > 2000L * heartbeatSec) session.Close();
			}
		}
	}
}
