// Stand-in game server: the match routes beside play (viewers, coming back after a restart, seats) and the clocks that run out.
using System;
using System.Collections.Generic;
using System.Threading;
using SimpleJSON;

namespace GameServer
{
	/// <summary>
	/// A player whose connection drops keeps the seat, and the clock runs on; the player comes back
	/// with reJoin. Codes as in the rest of Matches; sitDown: 404 not watching a match, 400 the seat is
	/// taken, 405 not enough gold for the bet.
	/// </summary>
	public partial class Matches
	{
		/// <summary>How often the clocks are checked, ms.</summary>
		private const int TICK = 100;
		private Timer clock;

		private void routeSeatsAndClocks()
		{
			server.Route(PREFIX + "getState", (s, b) => Find(b["matchId"]) is Match m ? Server.Reply(200, snapshot(m)) : Server.Reply(404));
			server.Route(PREFIX + "joinToViewMatch", joinToViewMatch);
			server.Route(PREFIX + "reJoin", reJoin);
			server.Route(PREFIX + "standUp", standUp);
			server.Route(PREFIX + "sitDown", sitDown);
			clock = new Timer(_ => tick(), null, TICK, TICK);
		}

		public void Stop()
		{
			clock.Dispose();
		}

		public Match Find(string matchId)
		{
			Match match;
			return matchId != null && matches.TryGetValue(matchId, out match) ? match : null;
		}

		/// <summary>
		/// {state, roomSetting, username1, username2, win1, win2, totalTime1, totalTime2} and, while a
		/// game is played, engineState, activePlayer, remainTime (of the turn) and serverTime; the mover's
		/// total already lacks the time of the running turn.
		/// </summary>
		private static JSONClass snapshot(Match match)
		{
			JSONClass body = players(match);
			body.Add("state", match.State.ToString());
			if (match.State == MatchState.PLAYING)
			{
				long now = State.Now(), spent = now - match.TurnStart;
				body.Add("totalTime" + (match.Turn + 1), (int)Math.Max(0, match.TotalLeft[match.Turn] - spent));
				body.Add("engineState", match.Game.State);
				body.Add("activePlayer", match.Seats[match.Turn]);
				body.Add("remainTime", Math.Max(0, match.Setting["timePerRound"].AsInt - spent));
				body.Add("serverTime", now);
			}
			return body;
		}

		/// <summary>{matchId}: the snapshot; the caller, unless seated there, watches the match from now on (and no other).</summary>
		private JSONNode joinToViewMatch(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			Match match = Find(body["matchId"]);
			if (match == null) return Server.Reply(404);
			if (match.Seat(me.Username) < 0)
			{
				if (!Free(me.Username)) return Server.Reply(400);
				match.Viewers.Add(me.Username);
			}
			server.Chat.Join(match.Setting["chatGroup"], me.Username);
			return Server.Reply(200, snapshot(match));
		}

		/// <summary>{data: {roomSetting}} of the match the caller is seated in, for a client that starts again; 404 when there is none.</summary>
		private JSONNode reJoin(Session session, JSONNode body)
		{
			Match match = Of(session.Username);
			if (match == null || match.State == MatchState.TERMINATED) return Server.Reply(404);
			server.Chat.Join(match.Setting["chatGroup"], session.Username);
			var data = new JSONClass();
			data.Add("roomSetting", match.Setting);
			return Server.Reply(200, data);
		}

		/// <summary>The player leaves the seat to watch (a game in play is lost by the quit); onPlayerStandUp to all.</summary>
		private JSONNode standUp(Session session, JSONNode body)
		{
			Match match = Of(session.Username);
			if (match == null) return Server.Reply(404);
			int seat = match.Seat(session.Username);
			if (match.State == MatchState.PLAYING) gameOver(match, 1 - seat, GameOverReason.ByQuitGame);
			vacate(match, seat);
			match.Viewers.Add(session.Username);
			var stood = new JSONClass();
			stood.Add("username", session.Username);
			push(match, "onPlayerStandUp", stood);
			return Server.Reply(200);
		}

		/// <summary>
		/// {moveFirst}: a viewer takes the free seat that moves first (1) or second (0). The pair starts
		/// afresh, not ready and with no wins; onPlayerSitDown {username, roomSetting} to all, whose
		/// clients then read getState and report ready.
		/// </summary>
		private JSONNode sitDown(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			Match match = Viewed(me.Username);
			if (match == null || match.State == MatchState.TERMINATED) return Server.Reply(404);
			int seat = body["moveFirst"].AsInt != 0 ? match.First : 1 - match.First;
			if (match.Seats[seat] != null) return Server.Reply(400);
			if (me.Gold < match.Bet) return Server.Reply(405);
			match.Viewers.Remove(me.Username);
			match.Seats[seat] = me.Username;
			match.State = MatchState.NOT_READY;
			for (int i = 0; i < 2; i++)
			{
				match.Ready[i] = match.Rematch[i] = false;
				match.Wins[i] = 0;
				match.TotalLeft[i] = match.Setting["totalTime"].AsInt;
			}
			var sat = new JSONClass();
			sat.Add("username", me.Username);
			sat.Add("roomSetting", match.Setting);
			push(match, "onPlayerSitDown", sat);
			return Server.Reply(200);
		}

		/// <summary>
		/// A closed session's user stops watching. A seated player keeps the seat, and the others hear
		/// onPlayerDisconnectFromMatch; nothing happens while another session of the user is open.
		/// </summary>
		public void Closed(Session session)
		{
			string username = session.Username;
			if (username == null || server.Pomelo.Sessions.Exists(s => s.Username == username)) return;
			foreach (Match viewed in matches.Values) viewed.Viewers.Remove(username);
			Match match = Of(username);
			if (match == null) return;
			var body = new JSONClass();
			body.Add("username", username);
			push(match, "onPlayerDisconnectFromMatch", body);
		}

		/// <summary>What a move revealed: to the mover without a username (the client drops engine pushes that name itself), to the others under the mover's name.</summary>
		private void pushRevealed(Match match, string mover)
		{
			foreach (string username in match.Audience())
			{
				string data = match.Game.Revealed(username == mover);
				if (data == null) continue;
				var body = new JSONClass();
				if (username != mover) body.Add("username", mover);
				body.Add("data", data);
				server.Pomelo.Push(username, "onEnginePush", body);
			}
		}

		/// <summary>The player to move has used up the turn's time or what was left of their total.</summary>
		private static bool overTime(Match match, long now)
		{
			return now - match.TurnStart >= Math.Min(match.Setting["timePerRound"].AsInt, match.TotalLeft[match.Turn]);
		}

		private void tick()
		{
			lock (server.State)
			{
				try
				{
					long now = State.Now();
					foreach (Match match in new List<Match>(matches.Values))
					{
						if (match.State == MatchState.PLAYING && overTime(match, now)) timeOut(match, now);
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("clock: " + e);
				}
			}
		}

		/// <summary>The player to move loses: onMatchTimeOut {username (theirs), win1, win2}, then the settlement.</summary>
		private void timeOut(Match match, long now)
		{
			int loser = match.Turn;
			match.TotalLeft[loser] = (int)Math.Max(0, match.TotalLeft[loser] - (now - match.TurnStart));
			end(match, 1 - loser);
			var body = new JSONClass();
			body.Add("username", match.Seats[loser]);
			body.Add("win1", match.Wins[0]);
			body.Add("win2", match.Wins[1]);
			push(match, "onMatchTimeOut", body);
			settle(match, 1 - loser);
		}
	}
}
