// Stand-in game server: the gold and per-game leaderboards for all time, the month and the week, and the tournament's; it counts finished games.
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace GameServer
{
	/// <summary>
	/// A game's score is 5 per win, 2 per draw and 1 per loss, as the client computes it from the
	/// profile. Gold ranks every user: all time by gold, a month or a week by the gold gained since
	/// the period began. A game's board ranks those who played it in the period. Ties go by user name.
	/// </summary>
	public class Leaderboards
	{
		private const string PREFIX = "connector.connectorHandler.";
		public const int ROWS = 50;

		/// <summary>A running month or week: its start, each player's score per game, everyone's gold at its start.</summary>
		private class Period
		{
			public readonly LeaderboardMode Mode;
			public DateTime Start;
			public readonly Dictionary<GameId, Dictionary<string, long>> Scores = new Dictionary<GameId, Dictionary<string, long>>();
			public readonly Dictionary<string, long> GoldAtStart = new Dictionary<string, long>();

			public Period(LeaderboardMode mode)
			{
				Mode = mode;
			}
		}

		private readonly Server server;
		private readonly Period month = new Period(LeaderboardMode.MONTH);
		private readonly Period week = new Period(LeaderboardMode.WEEK);

		public Leaderboards(Server server)
		{
			this.server = server;
			server.Route(PREFIX + "getLeaderboard", getLeaderboard);
			server.Route(PREFIX + "getRank", (s, b) => Server.Reply(200, find(b, (rank, value) => rank)));
			server.Route(PREFIX + "getScore", (s, b) => Server.Reply(200, find(b, (rank, value) => value)));
			current(month);
			current(week);
		}

		/// <summary>Months start on the 1st, weeks on Monday, at 00:00 UTC.</summary>
		public static DateTime PeriodStart(LeaderboardMode mode, DateTime now)
		{
			DateTime day = now.Date;
			if (mode == LeaderboardMode.MONTH) return day.AddDays(1 - day.Day);
			return day.AddDays(-(((int)day.DayOfWeek + 6) % 7));
		}

		public static DateTime PeriodEnd(LeaderboardMode mode, DateTime now)
		{
			DateTime start = PeriodStart(mode, now);
			return mode == LeaderboardMode.MONTH ? start.AddMonths(1) : start.AddDays(7);
		}

		/// <summary>The profile's counter prefix of an online game, else null.</summary>
		public static string StatPrefix(GameId game)
		{
			switch (game)
			{
				case GameId.CHESS: return "chess";
				case GameId.CHINESE_CHESS: return "cChess";
				case GameId.MYSTERIOUS_CHESS: return "mChess";
				case GameId.CARO: return "caro";
				default: return null;
			}
		}

		public static int Points(GameResult result)
		{
			return result == GameResult.WIN ? 5 : result == GameResult.DRAW ? 2 : 1;
		}

		/// <summary>A new period starts empty, with everyone's gold as it is now; later users start from the initial gold.</summary>
		private Period current(Period period)
		{
			DateTime start = PeriodStart(period.Mode, DateTime.UtcNow);
			if (period.Start != start)
			{
				period.Start = start;
				period.Scores.Clear();
				period.GoldAtStart.Clear();
				foreach (User user in server.State.Users.Values) period.GoldAtStart[user.Username] = user.Gold;
			}
			return period;
		}

		/// <summary>One finished online game of one player: the profile's counters, the periods' scores, the missions, and the tournament for a tournament room's game.</summary>
		public void CountGame(GameId game, string username, GameResult result, bool tournament)
		{
			User user = server.State.FindUser(username);
			string prefix = StatPrefix(game);
			if (user == null || prefix == null) return;
			user.Stats[prefix + (result == GameResult.WIN ? "Win" : result == GameResult.DRAW ? "Draw" : "Lose")]++;
			foreach (Period period in new[] { current(month), current(week) })
			{
				if (!period.Scores.ContainsKey(game)) period.Scores[game] = new Dictionary<string, long>();
				period.Scores[game].TryGetValue(user.Username, out long score);
				period.Scores[game][user.Username] = score + Points(result);
			}
			if (tournament) server.Tournament.Count(game, user.Username, Points(result));
			server.Missions.Count(user.Username, DailyMission.PlayChess + (game - GameId.CHESS));
			if (result == GameResult.WIN) server.Missions.Count(user.Username, DailyMission.WinChess + (game - GameId.CHESS));
		}

		/// <summary>User name to value, for those the board ranks.</summary>
		private Dictionary<string, long> values(GameId game, LeaderboardMode mode)
		{
			if (mode == LeaderboardMode.TOURNAMENT) return server.Tournament.Scores(game);
			var values = new Dictionary<string, long>();
			Period period = mode == LeaderboardMode.MONTH ? current(month) : mode == LeaderboardMode.WEEK ? current(week) : null;
			if (game == GameId.ALL)
			{
				foreach (User user in server.State.Users.Values)
				{
					long start = 0;
					if (period != null && !period.GoldAtStart.TryGetValue(user.Username, out start)) start = server.State.Config.InitialGold;
					values[user.Username] = user.Gold - start;
				}
			}
			else if (period != null)
			{
				Dictionary<string, long> scores;
				if (period.Scores.TryGetValue(game, out scores)) values = new Dictionary<string, long>(scores);
			}
			else if (StatPrefix(game) != null)
			{
				string prefix = StatPrefix(game);
				foreach (User user in server.State.Users.Values)
				{
					int win = user.Stats[prefix + "Win"], draw = user.Stats[prefix + "Draw"], lose = user.Stats[prefix + "Lose"];
					if (win + draw + lose > 0) values[user.Username] = 5 * win + 2 * draw + lose;
				}
			}
			return values;
		}

		private List<KeyValuePair<string, long>> ranked(JSONNode body)
		{
			var rows = new List<KeyValuePair<string, long>>(values((GameId)body["gameId"].AsInt, (LeaderboardMode)body["mode"].AsInt));
			rows.Sort((a, b) => a.Value != b.Value ? b.Value.CompareTo(a.Value) : string.CompareOrdinal(a.Key, b.Key));
			return rows;
		}

		/// <summary>The top rows: the profile with isOnline and value.</summary>
		private JSONNode getLeaderboard(Session session, JSONNode body)
		{
			var rows = new JSONArray();
			foreach (var pair in ranked(body))
			{
				if (rows.Count == ROWS) break;
				JSONClass row = server.Social.Row(server.State.FindUser(pair.Key));
				row.Add("value", pair.Value);
				rows.Add(row);
			}
			return Server.Reply(200, rows);
		}

		/// <summary>The user's 0-based rank or value, or null when the board does not rank them.</summary>
		private JSONNode find(JSONNode body, Func<int, long, JSONNode> pick)
		{
			string username = body["username"].Value.ToLowerInvariant();
			List<KeyValuePair<string, long>> rows = ranked(body);
			int rank = rows.FindIndex(r => r.Key == username);
			return rank < 0 ? null : pick(rank, rows[rank].Value);
		}
	}
}
