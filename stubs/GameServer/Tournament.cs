// Stand-in game server: the weekly tournament (its info, tickets and standings); matchmaking for it is findOpponent's.
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace GameServer
{
	/// <summary>
	/// One tournament a week (as the WEEK leaderboard), for one game. A ticket costs the config's
	/// price and adds it to the jackpot; findOpponent's tournament search needs one. A ticket holder's
	/// games in tournament rooms (those findOpponent pairs) score as on the leaderboards. Each new tournament is announced in the game's system room. Error codes:
	/// 401 not logged in, 405 not enough gold, 409 already has a ticket.
	/// </summary>
	public class Tournament
	{
		private const string PREFIX = "connector.connectorHandler.";
		public GameId Game = GameId.CHESS;
		public long InitialPrize = 1000;

		private readonly Server server;
		private DateTime start;
		/// <summary>Ticket holders to their score.</summary>
		private readonly Dictionary<string, long> players = new Dictionary<string, long>();

		public Tournament(Server server)
		{
			this.server = server;
			server.Route(PREFIX + "getTournamentInfo", getTournamentInfo);
			server.Route(PREFIX + "isPlayerInTour", isPlayerInTour);
			server.Route(PREFIX + "buyTournamentTicket", buyTournamentTicket);
			current();
		}

		private Dictionary<string, long> current()
		{
			DateTime week = Leaderboards.PeriodStart(LeaderboardMode.WEEK, DateTime.UtcNow);
			if (start != week)
			{
				start = week;
				players.Clear();
				var news = new JSONClass();
				news.Add("type", "tournament-announcement");
				news.Add("gameId", (int)Game);
				news.Add("initialPrize", InitialPrize);
				server.Chat.Post(Chat.SystemRoom(Game), Chat.SYSTEM_SENDER, ChatItem.JSON_PREFIX + news.ToString());
			}
			return players;
		}

		public bool IsIn(string username)
		{
			return current().ContainsKey(username);
		}

		public void Count(GameId game, string username, int points)
		{
			if (game == Game && IsIn(username)) players[username] += points;
		}

		/// <summary>The standings, for the tournament's game or for ALL.</summary>
		public Dictionary<string, long> Scores(GameId game)
		{
			return game == Game || game == GameId.ALL ? new Dictionary<string, long>(current()) : new Dictionary<string, long>();
		}

		private JSONNode getTournamentInfo(Session session, JSONNode body)
		{
			var data = new JSONClass();
			data.Add("gameId", (int)Game);
			data.Add("jackpot", InitialPrize + current().Count * server.State.Config.TournamentTicketPrice);
			data.Add("numberOfPlayers", players.Count);
			data.Add("remainTime", (int)(Leaderboards.PeriodEnd(LeaderboardMode.WEEK, DateTime.UtcNow) - DateTime.UtcNow).TotalMilliseconds);
			return Server.Reply(200, data);
		}

		private JSONNode isPlayerInTour(Session session, JSONNode body)
		{
			User user = server.State.FindUser(body["username"]) ?? server.Accounts.Me(session);
			if (user == null) return Server.Reply(404);
			JSONClass reply = Server.Reply(200);
			reply.Add("inTour", IsIn(user.Username) ? 1 : 0);
			return reply;
		}

		private JSONNode buyTournamentTicket(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			if (IsIn(me.Username)) return Server.Reply(409);
			long price = server.State.Config.TournamentTicketPrice;
			if (me.Gold < price) return Server.Reply(405);
			me.Gold -= price;
			players[me.Username] = 0;
			server.PushMoney(me.Username);
			return Server.Reply(200);
		}
	}
}
