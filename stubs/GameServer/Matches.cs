// Stand-in game server: matches (seats, readiness, moves and clocks, claims, rematch, leave) and what each game's end settles.
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace GameServer
{
	/// <summary>Two seats playing one game after another under one room setting; the match id is the room id.</summary>
	public class Match
	{
		public readonly string Id;
		/// <summary>The roomSetting object the client reads; its owner sits in seat 0.</summary>
		public readonly JSONClass Setting;
		/// <summary>username1 and username2; a seat that was left is null.</summary>
		public readonly string[] Seats = new string[2];
		/// <summary>Who watches the match without a seat; they get its pushes too.</summary>
		public readonly HashSet<string> Viewers = new HashSet<string>();
		public readonly int[] Wins = new int[2];
		/// <summary>The total clocks in ms, per seat.</summary>
		public readonly int[] TotalLeft = new int[2];
		public readonly bool[] Ready = new bool[2];
		public readonly bool[] Rematch = new bool[2];
		/// <summary>The seat of the first player (white, red, X).</summary>
		public readonly int First;
		public MatchState State = MatchState.NOT_READY;
		public IGameEngine Game;
		/// <summary>The seat to move, and since when (ms).</summary>
		public int Turn;
		public long TurnStart;
		/// <summary>The claim waiting for an answer (NONE if there is none) and its claimant's seat.</summary>
		public Claim Claim;
		public int Claimant;

		public Match(JSONClass setting, string owner, string other)
		{
			Setting = setting;
			Id = setting["roomId"];
			Seats[0] = owner;
			Seats[1] = other;
			First = setting["moveFirst"].AsInt != 0 ? 0 : 1;
		}

		public GameId GameId
		{
			get { return (GameId)Setting["gameId"].AsInt; }
		}

		public long Bet
		{
			get { return long.Parse(Setting["bet"]); }
		}

		public int Seat(string username)
		{
			return username == null ? -1 : Array.IndexOf(Seats, username);
		}

		/// <summary>The seated players and the viewers.</summary>
		public List<string> Audience()
		{
			var all = new List<string>(Viewers);
			foreach (string username in Seats)
			{
				if (username != null) all.Add(username);
			}
			return all;
		}

		/// <summary>
		/// Empties the seat. The owner stays a seated player, as the client needs to tell who moves
		/// first: when the owner's seat empties, the other player owns the match, with moveFirst for
		/// their seat.
		/// </summary>
		public void Vacate(int seat)
		{
			Seats[seat] = null;
			Ready[seat] = Rematch[seat] = false;
			if (Seat(Setting["owner"]) < 0 && Seats[1 - seat] != null)
			{
				Setting.Add("owner", Seats[1 - seat]);
				Setting.Add("moveFirst", 1 - seat == First ? 1 : 0);
			}
		}
	}

	/// <summary>
	/// The match routes. Pushes go to the match's seated players and viewers. Error codes: 401 not
	/// logged in, 404 not in a match (or, for claims, no game in play), 400 a request the state does not
	/// allow or a move the engine refuses, 403 not the mover's turn, 405 a move when no game is in play
	/// (or after the mover's time ran out), 402 a second claim while one waits (rematch: the opponent has
	/// left), 406 a rematch in a terminated match, 410/411 a rematch the player / the opponent cannot pay.
	/// </summary>
	public partial class Matches
	{
		private const string PREFIX = "match.matchHandler.";
		private readonly Server server;
		private readonly Dictionary<string, Match> matches = new Dictionary<string, Match>();
		/// <summary>Deals mysterious chess's face-down pieces; a test may put its own.</summary>
		public Random Random = new Random();

		public Matches(Server server)
		{
			this.server = server;
			server.Route(PREFIX + "getListOfMatches", getListOfMatches);
			server.Route(PREFIX + "hasMatch", hasMatch);
			server.Route(PREFIX + "clientReady", clientReady);
			server.Route(PREFIX + "doMove", doMove);
			server.Route(PREFIX + "sendCommand", sendCommand);
			server.Route(PREFIX + "claimWin", (s, b) => claim(s, Claim.CLAIM_WIN));
			server.Route(PREFIX + "claimDraw", (s, b) => claim(s, Claim.CLAIM_DRAW));
			server.Route(PREFIX + "claimLose", (s, b) => claim(s, Claim.CLAIM_LOSE));
			server.Route(PREFIX + "refuseClaim", refuseClaim);
			server.Route(PREFIX + "reMatch", reMatch);
			server.Route(PREFIX + "leaveMatch", leaveMatch);
			routeSeatsAndClocks();
		}

		/// <summary>The match the user is seated in, or null.</summary>
		public Match Of(string username)
		{
			foreach (Match match in matches.Values)
			{
				if (match.Seat(username) >= 0) return match;
			}
			return null;
		}

		/// <summary>The match the user watches without a seat, or null.</summary>
		public Match Viewed(string username)
		{
			foreach (Match match in matches.Values)
			{
				if (match.Viewers.Contains(username)) return match;
			}
			return null;
		}

		/// <summary>Seats the two players (the owner first), joins them to the match's chat group and pushes onCreateMatch to both.</summary>
		public Match Create(JSONClass setting, string owner, string other)
		{
			var match = new Match(setting, owner, other);
			match.TotalLeft[0] = match.TotalLeft[1] = setting["totalTime"].AsInt;
			matches.Add(match.Id, match);
			server.Rooms.Forget(owner);
			server.Rooms.Forget(other);
			server.Chat.Join(setting["chatGroup"], owner);
			server.Chat.Join(setting["chatGroup"], other);
			push(match, "onCreateMatch", players(match));
			return match;
		}

		/// <summary>
		/// Frees the user for a new room, search or match: leaves what they watch or sit in, unless they
		/// are seated in a game in play (false), which only leaveMatch or standUp give up.
		/// </summary>
		public bool Free(string username)
		{
			Match match = Of(username);
			if (match != null && match.State == MatchState.PLAYING) return false;
			Leave(username);
			return true;
		}

		/// <summary>Leaves the user's match as leaveMatch does (a game in play is lost by the quit).</summary>
		public void Leave(string username)
		{
			foreach (Match viewed in matches.Values) viewed.Viewers.Remove(username);
			Match match = Of(username);
			if (match == null) return;
			int seat = match.Seat(username);
			if (match.State == MatchState.PLAYING) gameOver(match, 1 - seat, GameOverReason.ByQuitGame);
			var body = new JSONClass();
			body.Add("username", username);
			vacate(match, seat);
			push(match, "onPlayerLeaveMatch", body);
		}

		/// <summary>Empties the seat; a match without players ends.</summary>
		private void vacate(Match match, int seat)
		{
			match.Vacate(seat);
			if (match.Seats[1 - seat] == null) matches.Remove(match.Id);
		}

		/// <summary>A player leaves the match (onPlayerLeaveMatch to the rest); a viewer just stops watching.</summary>
		private JSONNode leaveMatch(Session session, JSONNode body)
		{
			if (session.Username == null) return Server.Reply(401);
			if (Of(session.Username) == null && Viewed(session.Username) == null) return Server.Reply(404);
			Leave(session.Username);
			return Server.Reply(200);
		}

		/// <summary>The matches of the game (every match for GameId.ALL), as {username1, username2, roomSetting, state}.</summary>
		private JSONNode getListOfMatches(Session session, JSONNode body)
		{
			var game = (GameId)body["gameId"].AsInt;
			var list = new JSONArray();
			foreach (Match match in matches.Values)
			{
				if (game != GameId.ALL && match.GameId != game) continue;
				JSONClass item = players(match);
				item.Add("state", match.State.ToString());
				list.Add(item);
			}
			return Server.Reply(200, list);
		}

		/// <summary>200 while the match exists and is not terminated.</summary>
		private JSONNode hasMatch(Session session, JSONNode body)
		{
			Match match;
			bool open = matches.TryGetValue(body["matchId"].Value, out match) && match.State != MatchState.TERMINATED;
			return Server.Reply(open ? 200 : 404);
		}

		/// <summary>
		/// Before the first game, or after a rematch request: pushes onPlayerReady, and onMatchStart
		/// once both seated players are ready.
		/// </summary>
		private JSONNode clientReady(Session session, JSONNode body)
		{
			Match match = Of(session.Username);
			if (match == null || match.State == MatchState.TERMINATED) return Server.Reply(404);
			int seat = match.Seat(session.Username);
			if (match.State == MatchState.PLAYING || match.State == MatchState.GAME_OVER && !match.Rematch[seat]) return Server.Reply(400);
			match.Ready[seat] = true;
			var ready = new JSONClass();
			ready.Add("username", session.Username);
			push(match, "onPlayerReady", ready);
			if (match.Ready[0] && match.Ready[1] && match.Seats[0] != null && match.Seats[1] != null) start(match);
			return Server.Reply(200);
		}

		private void start(Match match)
		{
			match.Game = GameEngines.Create(match.Setting, Random);
			match.State = MatchState.PLAYING;
			match.Ready[0] = match.Ready[1] = match.Rematch[0] = match.Rematch[1] = false;
			match.TotalLeft[0] = match.TotalLeft[1] = match.Setting["totalTime"].AsInt;
			match.Turn = match.First;
			match.TurnStart = State.Now();
			match.Claim = Claim.CLAIM_NONE;
			JSONClass body = players(match);
			body.Add("startState", match.Game.State);
			push(match, "onMatchStart", body);
		}

		/// <summary>
		/// Plays the mover's command, charges the time it took to their total clock, pushes onPlayerMove
		/// to all, then what the move revealed (onEnginePush), and onGameOver when the engine ends the
		/// game. A move after the mover's time ran out ends the game by the time-out instead.
		/// </summary>
		private JSONNode doMove(Session session, JSONNode body)
		{
			Match match = Of(session.Username);
			if (match == null) return Server.Reply(404);
			if (match.State != MatchState.PLAYING) return Server.Reply(405);
			int seat = match.Seat(session.Username);
			if (seat != match.Turn) return Server.Reply(403);
			long now = State.Now();
			if (overTime(match, now))
			{
				timeOut(match, now);
				return Server.Reply(405);
			}
			string command = body["command"].Value;
			if (!match.Game.Move(command)) return Server.Reply(400);
			match.TotalLeft[seat] = (int)Math.Max(0, match.TotalLeft[seat] - (now - match.TurnStart));
			match.Turn = 1 - seat;
			match.TurnStart = now;
			match.Claim = Claim.CLAIM_NONE;
			var move = new JSONClass();
			move.Add("username", session.Username);
			move.Add("command", command);
			move.Add("totalTime1", match.TotalLeft[0]);
			move.Add("totalTime2", match.TotalLeft[1]);
			push(match, "onPlayerMove", move);
			pushRevealed(match, session.Username);
			GameEnd end = match.Game.End;
			if (end != null)
			{
				gameOver(match, end.Result == 0 ? -1 : end.Result < 0 ? match.First : 1 - match.First, end.Reason);
			}
			return Server.Reply(200);
		}

		/// <summary>Answers a player or viewer {data: {data: text}} from the game's engine.</summary>
		private JSONNode sendCommand(Session session, JSONNode body)
		{
			Match match = Of(session.Username) ?? Viewed(session.Username);
			if (match == null || match.Game == null) return Server.Reply(404);
			string answer = match.Game.Command(body["command"].Value);
			if (answer == null) return Server.Reply(400);
			var data = new JSONClass();
			data.Add("data", answer);
			return Server.Reply(200, data);
		}

		/// <summary>
		/// The mirror of the opponent's waiting claim (their win by a lose, a draw by a draw, their
		/// lose by a win) ends the game with onGameOverByClaim; any other claim waits and goes to the
		/// opponent as onPlayerClaim. A move drops a waiting claim.
		/// </summary>
		private JSONNode claim(Session session, Claim claim)
		{
			Match match = Of(session.Username);
			if (match == null || match.State != MatchState.PLAYING) return Server.Reply(404);
			int seat = match.Seat(session.Username);
			if (match.Claim != Claim.CLAIM_NONE)
			{
				if (match.Claimant == seat || claim != mirror(match.Claim)) return Server.Reply(402);
				Claim accepted = match.Claim;
				int claimant = match.Claimant;
				int winner = accepted == Claim.CLAIM_DRAW ? -1 : accepted == Claim.CLAIM_WIN ? claimant : 1 - claimant;
				end(match, winner);
				var over = new JSONClass();
				over.Add("username", match.Seats[claimant]);
				over.Add("claim", (int)accepted);
				over.Add("win1", match.Wins[0]);
				over.Add("win2", match.Wins[1]);
				push(match, "onGameOverByClaim", over);
				settle(match, winner);
				return Server.Reply(200);
			}
			match.Claim = claim;
			match.Claimant = seat;
			var body = new JSONClass();
			body.Add("username", session.Username);
			body.Add("claim", (int)claim);
			server.Pomelo.Push(match.Seats[1 - seat], "onPlayerClaim", body);
			return Server.Reply(200);
		}

		private static Claim mirror(Claim claim)
		{
			return claim == Claim.CLAIM_WIN ? Claim.CLAIM_LOSE : claim == Claim.CLAIM_LOSE ? Claim.CLAIM_WIN : claim;
		}

		/// <summary>Drops the opponent's waiting claim and pushes onRefuseClaim {username: refuser} to the claimant.</summary>
		private JSONNode refuseClaim(Session session, JSONNode body)
		{
			Match match = Of(session.Username);
			if (match == null || match.Claim == Claim.CLAIM_NONE || match.Claimant == match.Seat(session.Username)) return Server.Reply(404);
			match.Claim = Claim.CLAIM_NONE;
			var refused = new JSONClass();
			refused.Add("username", session.Username);
			server.Pomelo.Push(match.Seats[match.Claimant], "onRefuseClaim", refused);
			return Server.Reply(200);
		}

		/// <summary>After a game: pushes onPlayerReMatch; the client then sends clientReady.</summary>
		private JSONNode reMatch(Session session, JSONNode body)
		{
			Match match = Of(session.Username);
			if (match == null) return Server.Reply(404);
			if (match.State == MatchState.TERMINATED) return Server.Reply(406);
			if (match.State != MatchState.GAME_OVER) return Server.Reply(400);
			int seat = match.Seat(session.Username);
			User opponent = server.State.FindUser(match.Seats[1 - seat]);
			if (opponent == null) return Server.Reply(402);
			if (server.State.FindUser(session.Username).Gold < match.Bet) return Server.Reply(410);
			if (opponent.Gold < match.Bet) return Server.Reply(411);
			match.Rematch[seat] = true;
			var rematch = new JSONClass();
			rematch.Add("username", session.Username);
			push(match, "onPlayerReMatch", rematch);
			return Server.Reply(200);
		}

		/// <summary>A game the engine or a quit ended: onGameOver {result, reason, firstPlayer, secondPlayer, win1, win2}, then the settlement. winner is a seat, -1 for a draw.</summary>
		private void gameOver(Match match, int winner, GameOverReason reason)
		{
			end(match, winner);
			var body = new JSONClass();
			body.Add("result", winner < 0 ? 0 : winner == match.First ? -1 : 1);
			body.Add("reason", (int)reason);
			body.Add("firstPlayer", match.Seats[match.First]);
			body.Add("secondPlayer", match.Seats[1 - match.First]);
			body.Add("win1", match.Wins[0]);
			body.Add("win2", match.Wins[1]);
			push(match, "onGameOver", body);
			settle(match, winner);
		}

		private static void end(Match match, int winner)
		{
			match.State = MatchState.GAME_OVER;
			match.Claim = Claim.CLAIM_NONE;
			if (winner >= 0) match.Wins[winner]++;
		}

		/// <summary>
		/// Counts the game for both players and moves the bet from the loser to the winner, pushing
		/// onUpdateMoney to both. A loser who cannot pay the whole bet pays what they have and the match
		/// ends: onMatchTerminate {username, gold (what they had), bet}.
		/// </summary>
		private void settle(Match match, int winner)
		{
			for (int seat = 0; seat < 2; seat++)
			{
				GameResult result = winner < 0 ? GameResult.DRAW : winner == seat ? GameResult.WIN : GameResult.LOSE;
				server.CountGame(match.GameId, match.Seats[seat], result, match.Setting.HasKey("tournamentId"));
			}
			if (winner >= 0)
			{
				User loser = server.State.FindUser(match.Seats[1 - winner]);
				long had = loser.Gold, paid = Math.Min(had, match.Bet);
				loser.Gold -= paid;
				server.State.FindUser(match.Seats[winner]).Gold += paid;
				server.PushMoney(match.Seats[0]);
				server.PushMoney(match.Seats[1]);
				if (paid < match.Bet)
				{
					match.State = MatchState.TERMINATED;
					var body = new JSONClass();
					body.Add("username", loser.Username);
					body.Add("gold", had);
					body.Add("bet", match.Bet);
					push(match, "onMatchTerminate", body);
				}
			}
		}

		/// <summary>{username1, username2 (a free seat left out), roomSetting, win1, win2, totalTime1, totalTime2}.</summary>
		private static JSONClass players(Match match)
		{
			var body = new JSONClass();
			body.Add("roomSetting", match.Setting);
			if (match.Seats[0] != null) body.Add("username1", match.Seats[0]);
			if (match.Seats[1] != null) body.Add("username2", match.Seats[1]);
			body.Add("win1", match.Wins[0]);
			body.Add("win2", match.Wins[1]);
			body.Add("totalTime1", match.TotalLeft[0]);
			body.Add("totalTime2", match.TotalLeft[1]);
			return body;
		}

		/// <summary>To the match's seated players and viewers.</summary>
		private void push(Match match, string route, JSONNode body)
		{
			foreach (string username in match.Audience()) server.Pomelo.Push(username, route, body);
		}
	}
}
