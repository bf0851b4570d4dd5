// Stand-in game server: a user account and its profile object.
using System.Collections.Generic;
using SimpleJSON;

namespace GameServer
{
	public class User
	{
		/// <summary>The per-game result counters of the profile, in the profile's order.</summary>
		public static readonly string[] StatKeys =
		{
			"chessWin", "chessDraw", "chessLose", "cChessWin", "cChessDraw", "cChessLose",
			"mChessWin", "mChessDraw", "mChessLose", "caroWin", "caroDraw", "caroLose"
		};

		public readonly string Username;
		public string Password;
		public string Email = "";
		public string Nickname = "";
		public string AvatarId = "0";
		public string Nationality = "us";
		public int Language;
		public int Gender;
		public string Status = "";
		public bool BlockChat;
		public long Gold;
		/// <summary>Gold granted while away, reported as bonusGold at the next login.</summary>
		public long PendingBonus;
		public string Referer;
		/// <summary>The key of the latest login, for loginBySession.</summary>
		public string LoginId;
		public string PushToken = "";
		public readonly List<JSONNode> Notifications = new List<JSONNode>();
		public readonly Dictionary<string, int> Stats = new Dictionary<string, int>();

		public User(string username, string password, string email, long gold)
		{
			Username = username;
			Password = password;
			Email = email ?? "";
			Gold = gold;
			foreach (string key in StatKeys) Stats[key] = 0;
		}

		/// <summary>The nickname, or the username when none is set.</summary>
		public string DisplayName
		{
			get { return string.IsNullOrEmpty(Nickname) ? Username : Nickname; }
		}

		/// <summary>The profile object; the e-mail only goes to the user themself.</summary>
		public JSONClass Profile(bool self)
		{
			var user = new JSONClass();
			user.Add("name", Username);
			var anonymous = new JSONClass();
			anonymous.Add("nickname", Nickname);
			anonymous.Add("avatarId", AvatarId);
			anonymous.Add("nationality", Nationality);
			anonymous.Add("language", Language);
			anonymous.Add("gender", Gender);
			anonymous.Add("status", Status);
			anonymous.Add("blockChat", BlockChat ? 1 : 0);
			var registered = new JSONClass();
			registered.Add("gold", Gold);
			foreach (string key in StatKeys) registered.Add(key, Stats[key]);

			var profile = new JSONClass();
			profile.Add("user", user);
			profile.Add("visibleByAnonymousUsers", anonymous);
			if (self)
			{
				var own = new JSONClass();
				own.Add("email", Email);
				profile.Add("visibleByTheUser", own);
			}
			profile.Add("visibleByRegisteredUsers", registered);
			return profile;
		}
	}
}
