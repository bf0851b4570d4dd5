// Stand-in game server: chat rooms (system, friend and match rooms), their history, presence and the contact list.
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace GameServer
{
	/// <summary>
	/// The client names the rooms: a system room per game, a friend room "a b" (the two user names
	/// in ordinal order) or a match's chat group. Members are the users who joined a room and are
	/// still connected; a friend room also reaches both its users. Error codes: 400 bad request,
	/// 401 not logged in, 403 a friend room of others, 404 unknown user.
	/// </summary>
	public class Chat
	{
		private const string PREFIX = "chat.chatHandler.";
		public const int HISTORY = 128;
		public const string SYSTEM_SENDER = "system";

		/// <summary>The system rooms, one for each online game.</summary>
		public static readonly (string Name, GameId Game)[] SystemRooms =
		{
			("lobby_chess", GameId.CHESS),
			("lobby_chinese_chess", GameId.CHINESE_CHESS),
			("lobby_mysterious_chess", GameId.MYSTERIOUS_CHESS),
			("lobby_caro", GameId.CARO),
		};

		private class Room
		{
			public readonly HashSet<string> Members = new HashSet<string>();
			public readonly List<JSONClass> History = new List<JSONClass>();
			/// <summary>User name to their last activity here in ms (joining or sending).</summary>
			public readonly Dictionary<string, long> LastActive = new Dictionary<string, long>();
		}

		private readonly Server server;
		private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
		/// <summary>Sessions whose user was announced online to their followers.</summary>
		private readonly HashSet<Session> announced = new HashSet<Session>();

		public Chat(Server server)
		{
			this.server = server;
			server.Route(PREFIX + "joinChatRoom", joinChatRoom);
			server.Route(PREFIX + "chatGroup", (s, b) => send(s, b["groupName"], b["message"], "onGroupMessage"));
			server.Route(PREFIX + "directMessage", directMessage);
			server.Route(PREFIX + "getGroupMessageHistory", (s, b) => history(s, b["groupName"]));
			server.Route(PREFIX + "getDirectMessageHistory", getDirectMessageHistory);
			server.Route(PREFIX + "getUsersInRoom", getUsersInRoom);
			server.Route(PREFIX + "getContacts", getContacts);
			server.Route(PREFIX + "hasUser", hasUser);
		}

		public static string FriendRoom(string username1, string username2)
		{
			return string.CompareOrdinal(username1, username2) < 0 ? username1 + " " + username2 : username2 + " " + username1;
		}

		public static string SystemRoom(GameId game)
		{
			return Array.Find(SystemRooms, r => r.Game == game).Name;
		}

		/// <summary>A friend room may only be used by its two users.</summary>
		private static bool mayUse(string groupName, string username)
		{
			return !groupName.Contains(" ") || Array.IndexOf(groupName.Split(' '), username) >= 0;
		}

		private Room room(string groupName)
		{
			Room room;
			if (!rooms.TryGetValue(groupName, out room)) rooms[groupName] = room = new Room();
			return room;
		}

		private void presence(string route, string username, string groupName, string to)
		{
			var body = new JSONClass();
			body.Add("username", username);
			body.Add("groupName", groupName);
			body.Add("time", State.Now());
			server.Pomelo.Push(to, route, body);
		}

		/// <summary>Adds the user to the room (a match's players and viewers too); the other members hear onUserJoinChat.</summary>
		public void Join(string groupName, string username)
		{
			Room room = this.room(groupName);
			room.LastActive[username] = State.Now();
			if (!room.Members.Add(username)) return;
			foreach (string member in room.Members)
			{
				if (member != username) presence("onUserJoinChat", username, groupName, member);
			}
		}

		/// <summary>
		/// Keeps the message in the room's history and pushes it (onGroupMessage or onDirectMessage)
		/// to the members, the sender included, and to both users of a friend room. Times rise
		/// strictly within a room, since the client drops a second message of a sender with the same time.
		/// </summary>
		public JSONClass Post(string groupName, string sender, string message, string route = "onGroupMessage")
		{
			Room room = this.room(groupName);
			long time = State.Now();
			if (room.History.Count > 0) time = Math.Max(time, long.Parse(room.History[room.History.Count - 1]["time"]) + 1);
			var msg = new JSONClass();
			msg.Add("groupName", groupName);
			msg.Add("sender", sender);
			msg.Add("message", message);
			msg.Add("time", time);
			room.History.Add(msg);
			if (room.History.Count > HISTORY) room.History.RemoveAt(0);
			room.LastActive[sender] = time;
			foreach (string username in Members(groupName)) server.Pomelo.Push(username, route, msg);
			return msg;
		}

		/// <summary>Who a message to the room reaches: its members, and both users of a friend room.</summary>
		public HashSet<string> Members(string groupName)
		{
			var to = new HashSet<string>();
			Room room;
			if (rooms.TryGetValue(groupName, out room)) to.UnionWith(room.Members);
			if (groupName.Contains(" ")) to.UnionWith(groupName.Split(' '));
			return to;
		}

		private JSONNode joinChatRoom(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			string groupName = body["groupName"];
			if (string.IsNullOrEmpty(groupName)) return Server.Reply(400);
			if (!mayUse(groupName, me.Username)) return Server.Reply(403);
			Join(groupName, me.Username);
			return Server.Reply(200);
		}

		private JSONNode send(Session session, string groupName, string message, string route)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			if (string.IsNullOrEmpty(groupName) || string.IsNullOrWhiteSpace(message)) return Server.Reply(400);
			if (!mayUse(groupName, me.Username)) return Server.Reply(403);
			Post(groupName, me.Username, message, route);
			return Server.Reply(200);
		}

		/// <summary>A direct message goes to the friend room of the two users.</summary>
		private JSONNode directMessage(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			User user = server.State.FindUser(body["username"]);
			if (me == null) return Server.Reply(401);
			if (user == null || user == me) return Server.Reply(404);
			return send(session, FriendRoom(me.Username, user.Username), body["message"], "onDirectMessage");
		}

		/// <summary>Oldest first.</summary>
		private JSONNode history(Session session, string groupName)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			if (string.IsNullOrEmpty(groupName)) return Server.Reply(400);
			if (!mayUse(groupName, me.Username)) return Server.Reply(403);
			var messages = new JSONArray();
			Room room;
			if (rooms.TryGetValue(groupName, out room))
			{
				foreach (JSONClass msg in room.History) messages.Add(msg);
			}
			return Server.Reply(200, messages);
		}

		private JSONNode getDirectMessageHistory(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			User user = server.State.FindUser(body["username"]);
			if (me == null) return Server.Reply(401);
			if (user == null || user == me) return Server.Reply(404);
			return history(session, FriendRoom(me.Username, user.Username));
		}

		/// <summary>The user names of the room's members.</summary>
		private JSONNode getUsersInRoom(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			var names = new JSONArray();
			Room room;
			if (rooms.TryGetValue(body["groupName"].Value, out room))
			{
				foreach (string member in room.Members) names.Add(member);
			}
			return Server.Reply(200, names);
		}

		/// <summary>By nickname or user name; replies the user name at the top level.</summary>
		private JSONNode hasUser(Session session, JSONNode body)
		{
			User user = server.State.FindByNickname(body["nickname"]) ?? server.State.FindUser(body["nickname"]);
			if (user == null) return Server.Reply(404);
			JSONClass reply = Server.Reply(200);
			reply.Add("username", user.Username);
			return reply;
		}

		/// <summary>
		/// The system rooms, the followed users and, per room the user was active in (or a system or
		/// friend room of theirs with messages), the user's last activity and the last message. The client asks for it
		/// after each login, so its first call in a session tells the online followers that the user came online.
		/// </summary>
		private JSONNode getContacts(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			if (announced.Add(session))
			{
				foreach (string follower in server.Social.Followers(me.Username))
				{
					presence("onUserJoinChat", me.Username, FriendRoom(me.Username, follower), follower);
				}
			}
			var systemGroups = new JSONArray();
			foreach (var (name, game) in SystemRooms)
			{
				var group = new JSONClass();
				group.Add("name", name);
				group.Add("gameId", (int)game);
				group.Add("allowReply", 1);
				systemGroups.Add(group);
			}
			var friends = new JSONArray();
			foreach (string name in server.Social.Following(me.Username))
			{
				User friend = server.State.FindUser(name);
				if (friend != null) friends.Add(server.Social.Row(friend));
			}
			var friendList = new JSONClass();
			friendList.Add("data", friends);
			var chatRoomsTime = new JSONClass();
			foreach (var pair in rooms)
			{
				Room room = pair.Value;
				long lastActive;
				bool active = room.LastActive.TryGetValue(me.Username, out lastActive);
				bool shown = Array.Exists(SystemRooms, r => r.Name == pair.Key) || pair.Key.Contains(" ") && mayUse(pair.Key, me.Username);
				// The client reads every entry's lastMessage, so a room nobody has written in is left out.
				if (room.History.Count == 0 || !active && !shown) continue;
				var entry = new JSONClass();
				entry.Add("lastActiveTime", lastActive);
				entry.Add("lastMessage", room.History[room.History.Count - 1]);
				chatRoomsTime.Add(pair.Key, entry);
			}
			var data = new JSONClass();
			data.Add("systemGroups", systemGroups);
			data.Add("friends", friendList);
			data.Add("chatRoomsTime", chatRoomsTime);
			return Server.Reply(200, data);
		}

		/// <summary>A closed session's user leaves their rooms; the members and the online followers hear onUserLeaveChat.</summary>
		public void Closed(Session session)
		{
			announced.Remove(session);
			string username = session.Username;
			if (username == null) return;
			var told = new HashSet<(string, string)>();
			foreach (var pair in rooms)
			{
				if (!pair.Value.Members.Remove(username)) continue;
				foreach (string member in pair.Value.Members) told.Add((member, pair.Key));
			}
			foreach (string follower in server.Social.Followers(username)) told.Add((follower, FriendRoom(username, follower)));
			foreach (var (to, groupName) in told) presence("onUserLeaveChat", username, groupName, to);
		}
	}
}
