// Stand-in game server: wires the state, the route handlers, the Pomelo listener and the server list together.
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace GameServer
{
	public partial class Server : IDisposable
	{
		public readonly State State;
		public readonly PomeloServer Pomelo;
		public readonly Accounts Accounts;
		public readonly Social Social;
		public readonly Chat Chat;
		public readonly Missions Missions;
		public readonly Tournament Tournament;
		public readonly Leaderboards Leaderboards;
		public readonly Purchases Purchases;
		public readonly Rooms Rooms;
		public readonly Matches Matches;
		private readonly HttpList http;
		private readonly Dictionary<string, Func<Session, JSONNode, JSONNode>> routes = new Dictionary<string, Func<Session, JSONNode, JSONNode>>();

		/// <summary>The Pomelo port on 127.0.0.1 and ::1.</summary>
		public int Port
		{
			get { return Pomelo.Port; }
		}

		public int HttpPort
		{
			get { return http.Port; }
		}

		/// <summary>
		/// Starts listening; port 0 picks a free port (read it back from Port / HttpPort).
		/// maintenanceMs > 0 puts the server list and the login config in maintenance for that estimate.
		/// </summary>
		public static Server Start(int port = 6010, int httpPort = 6011, int maintenanceMs = 0, int heartbeatSec = 10)
		{
			return new Server(port, httpPort, maintenanceMs, heartbeatSec);
		}

		private Server(int port, int httpPort, int maintenanceMs, int heartbeatSec)
		{
			State = new State(new Config(maintenanceMs));
			Accounts = new Accounts(this);
			Social = new Social(this);
			Chat = new Chat(this);
			Missions = new Missions(this);
			Tournament = new Tournament(this);
			Leaderboards = new Leaderboards(this);
			Purchases = new Purchases(this);
			Rooms = new Rooms(this);
			Matches = new Matches(this);
			Pomelo = new PomeloServer(port, heartbeatSec, handle);
			Pomelo.SessionClosed += s =>
			{
				lock (State)
				{
					Chat.Closed(s);
					Matches.Closed(s);
				}
			};
			http = new HttpList(httpPort, serverList);
		}

		/// <summary>Registers a handler: it gets the session and the request body and returns the whole reply.</summary>
		public void Route(string route, Func<Session, JSONNode, JSONNode> handler)
		{
			routes.Add(route, handler);
		}

		public void Dispose()
		{
			http.Stop();
			Matches.Stop();
			Pomelo.Stop();
		}

		/// <summary>Counts one player's finished online game: profile counters, leaderboards, missions, and the tournament for a tournament room's game. Takes the state's lock.</summary>
		public void CountGame(GameId game, string username, GameResult result, bool tournament = false)
		{
			lock (State) Leaderboards.CountGame(game, username, result, tournament);
		}

		/// <summary>Pushes onUpdateMoney with the user's current gold to the user.</summary>
		public void PushMoney(string username)
		{
			lock (State)
			{
				User user = State.FindUser(username);
				if (user == null) return;
				var body = new JSONClass();
				body.Add("username", user.Username);
				body.Add("gold", user.Gold);
				Pomelo.Push(user.Username, "onUpdateMoney", body);
			}
		}

		public static JSONClass Reply(int code)
		{
			var reply = new JSONClass();
			reply.Add("code", code);
			return reply;
		}

		public static JSONClass Reply(int code, JSONNode data)
		{
			JSONClass reply = Reply(code);
			reply.Add("data", data);
			return reply;
		}

		/// <summary>Unknown routes answer 501 and a failing handler 500, so every request gets a reply.</summary>
		private JSONNode handle(Session session, string route, JSONNode body)
		{
			Func<Session, JSONNode, JSONNode> handler;
			if (!routes.TryGetValue(route, out handler)) return Reply(501);
			lock (State)
			{
				try
				{
					return handler(session, body);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(route + ": " + e);
					return Reply(500);
				}
			}
		}

		private string serverList()
		{
			var server = new JSONClass();
			server.Add("ip", "127.0.0.1");
			server.Add("ip-v6", "::1");
			server.Add("port", Port);
			lock (State)
			{
				server.Add("isMaintenance", State.Config.MaintenanceMs > 0 ? 1 : 0);
				server.Add("maintenanceEstimateMs", State.Config.MaintenanceMs);
			}
			var list = new JSONArray();
			list.Add(server);
			var reply = new JSONClass();
			reply.Add("code", 200);
			reply.Add("Data", list);
			return reply.ToString();
		}
	}
}
