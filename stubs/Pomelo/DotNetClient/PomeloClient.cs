// Stand-in for the Pomelo client: TCP connection, handshake, heartbeat, requests and pushes; callbacks run in Update().
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SimpleJSON;

namespace Pomelo.DotNetClient
{
	public class PomeloClient : IDisposable
	{
		/// <summary>Raised from Update(). After a connection ends (DISCONNECTED, TIMEOUT or ERROR) it is not raised again.</summary>
		public event Action<NetWorkState> NetWorkStateChangedEvent;

		public EventManager EventManager { get; private set; }

		private NetWorkState netWorkState = NetWorkState.CLOSED;
		private Socket socket;
		private Transporter transporter;
		private Action<JSONNode> handshakeCallback;
		private readonly Dictionary<uint, Action<JSONNode>> callbacks = new Dictionary<uint, Action<JSONNode>>();
		private readonly Dictionary<string, Action<JSONNode>> pushHandlers = new Dictionary<string, Action<JSONNode>>();
		private uint requestId;
		private Timer heartbeatTimer;
		private int heartbeatMs;
		private long lastReceived;
		private int ended;

		public PomeloClient()
		{
			EventManager = new EventManager();
		}

		/// <summary>A literal address gives itself; a host name is resolved. Null, empty or unresolvable gives an empty list.</summary>
		public static List<IPAddress> GetIpAddresses(string host)
		{
			var list = new List<IPAddress>();
			IPAddress ip;
			if (string.IsNullOrEmpty(host)) return list;
			if (IPAddress.TryParse(host, out ip))
			{
				list.Add(ip);
				return list;
			}
			try
			{
				list.AddRange(Dns.GetHostAddresses(host));
			}
			catch (SocketException)
			{
			}
			return list;
		}

		/// <summary>Connects in the background; callback is queued once the socket is connected, ERROR is raised if it fails.</summary>
		public void initClient(IPAddress ip, int port, Action callback = null)
		{
			setState(NetWorkState.CONNECTING);
			socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			socket.BeginConnect(ip, port, ar =>
			{
				try
				{
					socket.EndConnect(ar);
				}
				catch (Exception)
				{
					end(NetWorkState.ERROR);
					return;
				}
				transporter = new Transporter(socket, onPackage, error => end(error ? NetWorkState.ERROR : NetWorkState.DISCONNECTED));
				netWorkState = NetWorkState.CONNECTED;
				lastReceived = Environment.TickCount64;
				transporter.Start();
				setState(NetWorkState.CONNECTED);
				if (callback != null) EventManager.InvokeCallback(callback);
			}, null);
		}

		/// <summary>Sends the handshake {sys, user}; handshakeCallback gets the server's whole reply. False if not connected.</summary>
		public bool connect(JSONNode user, Action<JSONNode> handshakeCallback)
		{
			if (transporter == null || !IsConnected()) return false;
			this.handshakeCallback = handshakeCallback;
			var sys = new JSONClass();
			sys.Add("type", "dotnet-tcp");
			var msg = new JSONClass();
			msg.Add("sys", sys);
			msg.Add("user", user);
			transporter.Send(PackageType.PKG_HANDSHAKE, Encoding.UTF8.GetBytes(msg.ToString()));
			return true;
		}

		public void request(string route, JSONNode msg, Action<JSONNode> action)
		{
			if (transporter == null) return;
			uint id;
			lock (callbacks)
			{
				id = ++requestId;
				callbacks[id] = action;
			}
			transporter.Send(PackageType.PKG_DATA, new Message(MessageType.REQUEST, id, route, msg).Encode());
		}

		public void on(string eventName, Action<JSONNode> action)
		{
			lock (pushHandlers)
			{
				Action<JSONNode> handlers;
				pushHandlers.TryGetValue(eventName, out handlers);
				pushHandlers[eventName] = handlers + action;
			}
		}

		public bool IsConnected()
		{
			return netWorkState == NetWorkState.CONNECTED;
		}

		/// <summary>Runs the queued callbacks and state changes; the game calls it every frame.</summary>
		public void Update()
		{
			EventManager.Run();
		}

		/// <summary>Closes the connection; nothing queued or arriving later is run.</summary>
		public void Dispose()
		{
			EventManager.Close();
			Interlocked.Exchange(ref ended, 1);
			stop();
			netWorkState = NetWorkState.CLOSED;
		}

		private void onPackage(Package package)
		{
			lastReceived = Environment.TickCount64;
			switch (package.type)
			{
				case PackageType.PKG_HANDSHAKE:
					JSONNode reply = JSON.Parse(Encoding.UTF8.GetString(package.body));
					if (reply["code"].AsInt == 200)
					{
						transporter.Send(PackageType.PKG_HANDSHAKE_ACK, null);
						heartbeatMs = reply["sys"]["heartbeat"].AsInt * 1000;
						if (heartbeatMs > 0 && ended == 0) heartbeatTimer = new Timer(_ => heartbeat(), null, heartbeatMs, heartbeatMs);
					}
					Action<JSONNode> cb = handshakeCallback;
					if (cb != null) EventManager.InvokeCallback(() => cb(reply));
					break;
				case PackageType.PKG_DATA:
					Message message = Message.Decode(package.body);
					if (message.type == MessageType.RESPONSE) EventManager.InvokeCallback(() => onResponse(message));
					else if (message.type == MessageType.PUSH) EventManager.InvokeCallback(() => onPush(message));
					break;
				case PackageType.PKG_KICK:
					end(NetWorkState.DISCONNECTED);
					break;
			}
		}

		private void onResponse(Message message)
		{
			Action<JSONNode> cb;
			lock (callbacks)
			{
				if (!callbacks.Remove(message.id, out cb)) return;
			}
			if (cb != null) cb(message.data);
		}

		private void onPush(Message message)
		{
			Action<JSONNode> handlers;
			lock (pushHandlers)
			{
				pushHandlers.TryGetValue(message.route, out handlers);
			}
			if (handlers != null) handlers(message.data);
		}

		/// <summary>Sends a heartbeat each interval; nothing received for two intervals is a timeout.</summary>
		private void heartbeat()
		{
			if (Environment.TickCount64 - lastReceived > 2L * heartbeatMs) end(NetWorkState.TIMEOUT);
			else if (transporter != null) transporter.Send(PackageType.PKG_HEARTBEAT, null);
		}

		private void end(NetWorkState state)
		{
			if (Interlocked.Exchange(ref ended, 1) != 0) return;
			stop();
			setState(state);
		}

		private void stop()
		{
			if (heartbeatTimer != null) heartbeatTimer.Dispose();
			if (transporter != null) transporter.Close();
			else if (socket != null) socket.Close();
		}

		private void setState(NetWorkState state)
		{
			netWorkState = state;
			EventManager.InvokeCallback(() =>
			{
				if (NetWorkStateChangedEvent != null) NetWorkStateChangedEvent(state);
			});
		}
	}
}
