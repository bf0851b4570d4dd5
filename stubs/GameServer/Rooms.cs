// Stand-in game server: created rooms (challenges posted in a chat group) and matchmaking, which both lead to a match.
using System;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;

namespace GameServer
{
	/// <summary>
	/// The room routes. A user has at most one open room and one search; both end when the user is
	/// seated in a match. Starting something new first leaves the match the user watches or sits in,
	/// unless a game is in play there. Invitations go to the chat group's members (Chat.Members).
	/// Error codes: 401 not logged in, 400 bad request, 404 no such room or match (or the room's owner
	/// is gone or cannot pay) or no search, 405 not enough gold, 402 a tournament search without a
	/// ticket, 301 an open room already (createRoom), a search already (findOpponent) or a game in play.
	/// </summary>
	public class Rooms
	{
		private const string PREFIX = "chat.chatHandler.";

		/// <summary>Matchmade games: one minute a move, fifteen minutes in all.</summary>
		public const int FIND_TIME_PER_ROUND = 60000, FIND_TOTAL_TIME = 900000;

		private readonly Server server;
		/// <summary>Open rooms by id; each is its roomSetting object.</summary>
		private readonly Dictionary<string, JSONClass> rooms = new Dictionary<string, JSONClass>();
		/// <summary>The searches waiting for an opponent, oldest first.</summary>
		private readonly List<Search> waiting = new List<Search>();
		private int lastId = 1000;

		private class Search
		{
			public string Username, GroupName;
			public bool Tournament;
		}

		public Rooms(Server server)
		{
			this.server = server;
			server.Route(PREFIX + "createRoom", createRoom);
			server.Route(PREFIX + "getCreatedRooms", getCreatedRooms);
			server.Route(PREFIX + "deleteRoom", deleteRoom);
			server.Route(PREFIX + "joinRoom", joinRoom);
			server.Route(PREFIX + "findOpponent", findOpponent);
			server.Route(PREFIX + "cancelFindOpponent", cancelFindOpponent);
			server.Route(PREFIX + "getMatchMakingState", getMatchMakingState);
			server.Route(PREFIX + "inviteToJoinRoom", inviteToJoinRoom);
		}

		/// <summary>Closes the user's open room and drops their search.</summary>
		public void Forget(string username)
		{
			string roomId = roomOf(username);
			if (roomId != null) rooms.Remove(roomId);
			waiting.RemoveAll(s => s.Username == username);
		}

		private string roomOf(string username)
		{
			foreach (var room in rooms)
			{
				if (room.Value["owner"].Value == username) return room.Key;
			}
			return null;
		}

		private bool online(string username)
		{
			return server.Pomelo.Sessions.Exists(s => s.Username == username);
		}

		/// <summary>A new room setting with the id, the chat group of the match and the time.</summary>
		private JSONClass setting(GameId game, string owner, long bet, int timePerRound, int totalTime, bool ownerFirst, string groupName)
		{
			string id = (++lastId).ToString(CultureInfo.InvariantCulture);
			var setting = new JSONClass();
			setting.Add("gameId", (int)game);
			setting.Add("owner", owner);
			setting.Add("bet", bet);
			setting.Add("timePerRound", timePerRound);
			setting.Add("totalTime", totalTime);
			setting.Add("moveFirst", ownerFirst ? 1 : 0);
			setting.Add("groupName", groupName);
			setting.Add("roomId", id);
			setting.Add("chatGroup", "_chatGame_" + id);
			setting.Add("timeCreated", State.Now());
			return setting;
		}

		/// <summary>
		/// {groupName, gameId, bet, timePerRound ms, totalTime ms, moveFirst, [hideCapturedPiece],
		/// [caroStrict5], [caroNoBlock]} → {roomId}; pushes onInviteMatch {roomId, roomSetting} to the
		/// group's members, the owner included.
		/// </summary>
		private JSONNode createRoom(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			string groupName = body["groupName"].Value;
			var game = (GameId)body["gameId"].AsInt;
			double bet;
			if (groupName.Length == 0 || !GameEngines.Has(game) || body["timePerRound"].AsInt <= 0 || body["totalTime"].AsInt <= 0
				|| !double.TryParse(body["bet"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out bet) || bet < server.State.Config.MinBet)
				return Server.Reply(400);
			if (bet > me.Gold) return Server.Reply(405);
			if (roomOf(me.Username) != null || !server.Matches.Free(me.Username)) return Server.Reply(301);
			JSONClass room = setting(game, me.Username, (long)bet, body["timePerRound"].AsInt, body["totalTime"].AsInt, body["moveFirst"].AsInt != 0, groupName);
			foreach (string flag in new[] { "hideCapturedPiece", "caroStrict5", "caroNoBlock" })
			{
				room.Add(flag, body[flag].AsInt != 0 ? 1 : 0);
			}
			rooms.Add(room["roomId"], room);

			var invite = new JSONClass();
			invite.Add("roomId", room["roomId"]);
			invite.Add("roomSetting", room);
			HashSet<string> members = server.Chat.Members(groupName);
			members.Add(me.Username);
			foreach (string member in members)
			{
				server.Pomelo.Push(member, "onInviteMatch", invite);
			}
			JSONClass reply = Server.Reply(200);
			reply.Add("roomId", room["roomId"]);
			return reply;
		}

		/// <summary>The group's open rooms of owners still online, oldest first, as {roomId, roomSetting}.</summary>
		private JSONNode getCreatedRooms(Session session, JSONNode body)
		{
			if (session.Username == null) return Server.Reply(401);
			string groupName = body["groupName"].Value;
			var list = new JSONArray();
			foreach (var room in new List<KeyValuePair<string, JSONClass>>(rooms))
			{
				if (!online(room.Value["owner"]))
				{
					rooms.Remove(room.Key);
				}
				else if (room.Value["groupName"].Value == groupName)
				{
					var item = new JSONClass();
					item.Add("roomId", room.Key);
					item.Add("roomSetting", room.Value);
					list.Add(item);
				}
			}
			return Server.Reply(200, list);
		}

		/// <summary>Closes the caller's open room.</summary>
		private JSONNode deleteRoom(Session session, JSONNode body)
		{
			string roomId = roomOf(session.Username);
			if (roomId == null) return Server.Reply(404);
			rooms.Remove(roomId);
			return Server.Reply(200);
		}

		/// <summary>{groupName, roomId}: seats the caller against the owner in a match with the room's id (onCreateMatch to both).</summary>
		private JSONNode joinRoom(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			JSONClass room;
			if (!rooms.TryGetValue(body["roomId"].Value, out room)) return Server.Reply(404);
			string owner = room["owner"];
			if (owner == me.Username) return Server.Reply(400);
			long bet = long.Parse(room["bet"]);
			if (!online(owner) || server.State.FindUser(owner).Gold < bet)
			{
				rooms.Remove(room["roomId"]);
				return Server.Reply(404);
			}
			if (me.Gold < bet) return Server.Reply(405);
			if (!server.Matches.Free(me.Username)) return Server.Reply(301);
			server.Matches.Create(room, owner, me.Username);
			return Server.Reply(200);
		}

		/// <summary>
		/// {groupName (a system room), joinTournament}: pairs the caller with the oldest search in the
		/// same room and mode (the one who waited owns the match and moves first), or waits. A
		/// tournament search needs a ticket; its game is a tournament room (a tournamentId, which the
		/// tournament counts) with no bet. Any other game bets the minimum.
		/// </summary>
		private JSONNode findOpponent(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			string groupName = body["groupName"].Value;
			int lobby = Array.FindIndex(Chat.SystemRooms, r => r.Name == groupName);
			if (lobby < 0 || !GameEngines.Has(Chat.SystemRooms[lobby].Game)) return Server.Reply(400);
			GameId game = Chat.SystemRooms[lobby].Game;
			bool tournament = body["joinTournament"].AsInt != 0;
			if (tournament && !server.Tournament.IsIn(me.Username)) return Server.Reply(402);
			long bet = tournament ? 0 : server.State.Config.MinBet;
			if (me.Gold < bet) return Server.Reply(405);
			if (waiting.Exists(s => s.Username == me.Username) || !server.Matches.Free(me.Username)) return Server.Reply(301);
			waiting.RemoveAll(s => !online(s.Username));
			Search other = waiting.Find(s => s.GroupName == groupName && s.Tournament == tournament);
			if (other == null)
			{
				waiting.Add(new Search { Username = me.Username, GroupName = groupName, Tournament = tournament });
				return Server.Reply(200);
			}
			waiting.Remove(other);
			JSONClass match = setting(game, other.Username, bet, FIND_TIME_PER_ROUND, FIND_TOTAL_TIME, true, groupName);
			if (tournament) match.Add("tournamentId", "tournament_" + groupName);
			server.Matches.Create(match, other.Username, me.Username);
			return Server.Reply(200);
		}

		/// <summary>
		/// {groupName, roomId (the match id), roomSetting}: pushes onInviteToJoinRoom {username (the
		/// inviter), groupName, roomId, roomSetting (the match's)} to the group's other members.
		/// </summary>
		private JSONNode inviteToJoinRoom(Session session, JSONNode body)
		{
			if (session.Username == null) return Server.Reply(401);
			string groupName = body["groupName"].Value;
			Match match = server.Matches.Find(body["roomId"]);
			if (string.IsNullOrEmpty(groupName)) return Server.Reply(400);
			if (match == null) return Server.Reply(404);
			var invite = new JSONClass();
			invite.Add("username", session.Username);
			invite.Add("groupName", groupName);
			invite.Add("roomId", match.Id);
			invite.Add("roomSetting", match.Setting);
			foreach (string member in server.Chat.Members(groupName))
			{
				if (member != session.Username) server.Pomelo.Push(member, "onInviteToJoinRoom", invite);
			}
			return Server.Reply(200);
		}

		private JSONNode cancelFindOpponent(Session session, JSONNode body)
		{
			return Server.Reply(waiting.RemoveAll(s => s.Username == session.Username) > 0 ? 200 : 404);
		}

		/// <summary>{data: {finding: 0|1, groupName of the search, tournament: 0|1}}.</summary>
		private JSONNode getMatchMakingState(Session session, JSONNode body)
		{
			Search search = waiting.Find(s => s.Username == session.Username);
			var data = new JSONClass();
			data.Add("finding", search != null ? 1 : 0);
			if (search != null)
			{
				data.Add("groupName", search.GroupName);
				data.Add("tournament", search.Tournament ? 1 : 0);
			}
			return Server.Reply(200, data);
		}
	}
}
