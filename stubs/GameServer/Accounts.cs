// Stand-in game server: accounts, sessions, profiles, name lookups and the small connector routes.
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace GameServer
{
	/// <summary>
	/// Error codes: 400 bad request, 401 not logged in, 404 unknown user, 301 user name taken,
	/// 302 wrong password or session key, 402 nickname taken (updateProfile) or referer already set
	/// (updateReferer).
	/// </summary>
	public class Accounts
	{
		private const string PREFIX = "connector.connectorHandler.";
		private readonly Server server;

		private State state
		{
			get { return server.State; }
		}

		public Accounts(Server server)
		{
			this.server = server;
			server.Route(PREFIX + "signup", signup);
			server.Route(PREFIX + "login", login);
			server.Route(PREFIX + "loginBySession", loginBySession);
			server.Route(PREFIX + "logout", logout);
			server.Route(PREFIX + "changePassword", changePassword);
			server.Route(PREFIX + "getProfile", getProfile);
			server.Route(PREFIX + "updateProfile", updateProfile);
			server.Route(PREFIX + "updateReferer", updateReferer);
			server.Route(PREFIX + "usernamesToNicknames", usernamesToNicknames);
			server.Route(PREFIX + "nicknamesToUsernames", nicknamesToUsernames);
			server.Route(PREFIX + "usernamesToProfiles", usernamesToProfiles);
			server.Route(PREFIX + "getConfig", (s, b) => Server.Reply(200, state.Config.ToJson()));
			server.Route(PREFIX + "reloadConfig", (s, b) => Server.Reply(200));
			server.Route(PREFIX + "reloadProfile", (s, b) => Server.Reply(state.FindUser(b["username"]) != null ? 200 : 404));
			server.Route(PREFIX + "getCCU", getCCU);
			server.Route(PREFIX + "registerFireBasePushToken", registerFireBasePushToken);
			server.Route(PREFIX + "pushNotification", pushNotification);
			server.Route(PREFIX + "serverLog", serverLog);
		}

		/// <summary>The logged-in user of the session, or null.</summary>
		public User Me(Session session)
		{
			return state.FindUser(session.Username);
		}

		private JSONNode signup(Session session, JSONNode body)
		{
			string username = body["username"].Value.ToLowerInvariant();
			string password = body["password"].Value;
			if (username.Length == 0 || password.Length == 0) return Server.Reply(400);
			if (state.FindUser(username) != null) return Server.Reply(301);
			var user = new User(username, password, body["email"], state.Config.InitialGold);
			state.Users.Add(username, user);
			return loggedIn(session, user);
		}

		private JSONNode login(Session session, JSONNode body)
		{
			User user = state.FindUser(body["username"]);
			if (user == null) return Server.Reply(404);
			if (user.Password != body["password"].Value) return Server.Reply(302);
			return loggedIn(session, user);
		}

		private JSONNode loginBySession(Session session, JSONNode body)
		{
			User user = state.FindUser(body["username"]);
			if (user == null) return Server.Reply(404);
			if (user.LoginId == null || user.LoginId != body["sessionKey"].Value) return Server.Reply(302);
			return loggedIn(session, user);
		}

		/// <summary>
		/// Binds the session to the user (another session of the same user is kicked) and answers the
		/// login payload: own profile, bonusGold (pending bonus, then cleared), config and a new loginId.
		/// </summary>
		private JSONNode loggedIn(Session session, User user)
		{
			foreach (Session other in server.Pomelo.Sessions)
			{
				if (other != session && other.Username == user.Username)
				{
					other.Username = null;
					other.Kick();
				}
			}
			session.Username = user.Username;
			user.LoginId = Guid.NewGuid().ToString("N").Substring(0, 12);
			var data = new JSONClass();
			data.Add("profile", user.Profile(true));
			data.Add("bonusGold", user.PendingBonus);
			data.Add("config", state.Config.ToJson());
			data.Add("loginId", user.LoginId);
			user.PendingBonus = 0;
			return Server.Reply(200, data);
		}

		private JSONNode logout(Session session, JSONNode body)
		{
			session.Username = null;
			return Server.Reply(200);
		}

		/// <summary>Checks the old password itself, so it also works logged out; a logged-in session is logged out.</summary>
		private JSONNode changePassword(Session session, JSONNode body)
		{
			User user = state.FindUser(body["username"]);
			if (user == null) return Server.Reply(404);
			if (user.Password != body["oldPassword"].Value) return Server.Reply(302);
			if (body["password"].Value.Length == 0) return Server.Reply(400);
			user.Password = body["password"];
			if (session.Username == user.Username) session.Username = null;
			return Server.Reply(200);
		}

		private JSONNode getProfile(Session session, JSONNode body)
		{
			User user = state.FindUser(body["username"]);
			if (user == null) return Server.Reply(404);
			return Server.Reply(200, user.Profile(user.Username == session.Username));
		}

		/// <summary>Sets the fields present in the request; a nickname another user has (ignoring case) gives 402.</summary>
		private JSONNode updateProfile(Session session, JSONNode body)
		{
			User me = Me(session);
			if (me == null) return Server.Reply(401);
			if (body.HasKey("nickname"))
			{
				User holder = state.FindByNickname(body["nickname"]);
				if (holder != null && holder != me) return Server.Reply(402);
				me.Nickname = body["nickname"];
			}
			if (body.HasKey("email")) me.Email = body["email"];
			if (body.HasKey("avatarId")) me.AvatarId = body["avatarId"];
			if (body.HasKey("nationality")) me.Nationality = body["nationality"].Value.ToLowerInvariant();
			if (body.HasKey("gender")) me.Gender = body["gender"].AsInt;
			if (body.HasKey("language")) me.Language = body["language"].AsInt;
			if (body.HasKey("status")) me.Status = body["status"];
			if (body.HasKey("blockChat")) me.BlockChat = body["blockChat"].AsInt != 0;
			return Server.Reply(200);
		}

		/// <summary>Once per user; the referer gets the referer bonus, reported at their next login.</summary>
		private JSONNode updateReferer(Session session, JSONNode body)
		{
			User me = Me(session);
			if (me == null) return Server.Reply(401);
			if (me.Referer != null) return Server.Reply(402);
			User referer = state.FindUser(body["referer"]);
			if (referer == null) return Server.Reply(404);
			if (referer == me) return Server.Reply(400);
			me.Referer = referer.Username;
			referer.Gold += state.Config.RefererBonus;
			referer.PendingBonus += state.Config.RefererBonus;
			return Server.Reply(200);
		}

		/// <summary>Same order and length as the request; a user without a nickname (or unknown) gives the name itself.</summary>
		private JSONNode usernamesToNicknames(Session session, JSONNode body)
		{
			JSONArray usernames = body["usernames"].AsArray;
			var nicknames = new JSONArray();
			for (int i = 0; i < usernames.Count; i++)
			{
				User user = state.FindUser(usernames[i]);
				nicknames.Add(user != null ? user.DisplayName : usernames[i].Value);
			}
			return Server.Reply(200, nicknames);
		}

		/// <summary>The user names of the nicknames found (a name without nickname matches itself); unknown ones are left out.</summary>
		private JSONNode nicknamesToUsernames(Session session, JSONNode body)
		{
			JSONArray nicknames = body["nicknames"].AsArray;
			var usernames = new JSONArray();
			for (int i = 0; i < nicknames.Count; i++)
			{
				User user = state.FindByNickname(nicknames[i]) ?? state.FindUser(nicknames[i]);
				if (user != null && user.DisplayName.Equals(nicknames[i].Value, StringComparison.OrdinalIgnoreCase)) usernames.Add(user.Username);
			}
			return Server.Reply(200, usernames);
		}

		private JSONNode usernamesToProfiles(Session session, JSONNode body)
		{
			JSONArray usernames = body["usernames"].AsArray;
			var profiles = new JSONArray();
			for (int i = 0; i < usernames.Count; i++)
			{
				User user = state.FindUser(usernames[i]);
				if (user != null) profiles.Add(user.Profile(user.Username == session.Username));
			}
			return Server.Reply(200, profiles);
		}

		/// <summary>The number of logged-in sessions.</summary>
		private JSONNode getCCU(Session session, JSONNode body)
		{
			int ccu = 0;
			foreach (Session s in server.Pomelo.Sessions)
			{
				if (s.Username != null) ccu++;
			}
			JSONClass reply = Server.Reply(200);
			reply.Add("ccu", ccu);
			return reply;
		}

		/// <summary>An empty token turns the user's notifications off.</summary>
		private JSONNode registerFireBasePushToken(Session session, JSONNode body)
		{
			User me = Me(session);
			if (me == null) return Server.Reply(401);
			me.PushToken = body["token"].Value;
			return Server.Reply(200);
		}

		/// <summary>Queued for the user's device only while they have a push token.</summary>
		private JSONNode pushNotification(Session session, JSONNode body)
		{
			User user = state.FindUser(body["username"]);
			if (user == null) return Server.Reply(404);
			if (user.PushToken.Length > 0)
			{
				var note = new JSONClass();
				note.Add("token", user.PushToken);
				note.Add("title", body["title"].Value);
				note.Add("body", body["body"].Value);
				user.Notifications.Add(note);
			}
			return Server.Reply(200);
		}

		/// <summary>The error reports clients sent, oldest first.</summary>
		public readonly List<JSONNode> ClientLogs = new List<JSONNode>();

		private JSONNode serverLog(Session session, JSONNode body)
		{
			ClientLogs.Add(body);
			Console.Error.WriteLine("client log from " + body["username"].Value + ": " + body["condition"].Value);
			return Server.Reply(200);
		}
	}
}
