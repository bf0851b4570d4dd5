// Stand-in game server: who follows whom (the contact list's friends) and who is online.
using System.Collections.Generic;
using SimpleJSON;

namespace GameServer
{
	/// <summary>Error codes: 400 following oneself, 401 not logged in, 404 unknown user.</summary>
	public class Social
	{
		private const string PREFIX = "connector.connectorHandler.";
		private readonly Server server;
		/// <summary>User name to the user names they follow.</summary>
		private readonly Dictionary<string, HashSet<string>> following = new Dictionary<string, HashSet<string>>();

		public Social(Server server)
		{
			this.server = server;
			server.Route(PREFIX + "follow", follow);
			server.Route(PREFIX + "unfollow", unfollow);
			server.Route(PREFIX + "getFollowing", (s, b) => list(s, Following));
			server.Route(PREFIX + "getFollowers", (s, b) => list(s, Followers));
		}

		public ICollection<string> Following(string username)
		{
			HashSet<string> set;
			return following.TryGetValue(username, out set) ? set : new HashSet<string>();
		}

		public ICollection<string> Followers(string username)
		{
			var followers = new List<string>();
			foreach (var pair in following)
			{
				if (pair.Value.Contains(username)) followers.Add(pair.Key);
			}
			return followers;
		}

		public bool IsOnline(string username)
		{
			return server.Pomelo.Sessions.Exists(s => s.Username == username);
		}

		/// <summary>The user's public profile with isOnline, as friends and leaderboard rows carry it.</summary>
		public JSONClass Row(User user)
		{
			JSONClass row = user.Profile(false);
			row.Add("isOnline", IsOnline(user.Username) ? 1 : 0);
			return row;
		}

		/// <summary>Following someone new greets them in the friend room.</summary>
		private JSONNode follow(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			User user = server.State.FindUser(body["username"]);
			if (user == null) return Server.Reply(404);
			if (user == me) return Server.Reply(400);
			if (!following.ContainsKey(me.Username)) following[me.Username] = new HashSet<string>();
			if (following[me.Username].Add(user.Username))
			{
				server.Chat.Post(Chat.FriendRoom(me.Username, user.Username), me.Username, ChatItem.GREET_PREFIX);
			}
			return Server.Reply(200);
		}

		private JSONNode unfollow(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			User user = server.State.FindUser(body["username"]);
			if (user == null) return Server.Reply(404);
			Following(me.Username).Remove(user.Username);
			return Server.Reply(200);
		}

		private JSONNode list(Session session, System.Func<string, ICollection<string>> names)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			var rows = new JSONArray();
			foreach (string name in names(me.Username))
			{
				User user = server.State.FindUser(name);
				if (user != null) rows.Add(Row(user));
			}
			return Server.Reply(200, rows);
		}
	}
}
