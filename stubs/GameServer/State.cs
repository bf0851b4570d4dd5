// Stand-in game server: the in-memory state (users and settings) that every handler reads and changes.
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace GameServer
{
	/// <summary>Handlers run one at a time under a lock on this object.</summary>
	public class State
	{
		public readonly Config Config;
		public readonly Dictionary<string, User> Users = new Dictionary<string, User>();

		public State(Config config)
		{
			Config = config;
		}

		public User FindUser(string username)
		{
			User user;
			return username != null && Users.TryGetValue(username.ToLowerInvariant(), out user) ? user : null;
		}

		/// <summary>Nicknames compare ignoring case.</summary>
		public User FindByNickname(string nickname)
		{
			if (string.IsNullOrEmpty(nickname)) return null;
			foreach (User user in Users.Values)
			{
				if (string.Equals(user.Nickname, nickname, StringComparison.OrdinalIgnoreCase)) return user;
			}
			return null;
		}

		public static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}
	}

	/// <summary>The settings the client gets as "config" at login, plus the server's own amounts.</summary>
	public class Config
	{
		public int MaintenanceMs;
		public long InitialGold = 1000;
		public long RefererBonus = 100;
		public long MinBet = 10;
		public long TournamentTicketPrice = 100;
		/// <summary>Indexed by the DailyMission int.</summary>
		public int[] MissionCount = { 3, 1, 3, 3, 3, 3, 1, 1, 1, 1, 1, 1, 1 };
		public int[] MissionReward = { 50, 100, 30, 30, 30, 30, 50, 50, 50, 50, 20, 20, 20 };
		public readonly JSONClass AdsReward = new JSONClass();
		public readonly JSONClass IapItems = new JSONClass();

		public Config(int maintenanceMs)
		{
			MaintenanceMs = maintenanceMs;
			AdsReward.Add("ads_gold", Item(50, "50 gold", "", ""));
			IapItems.Add("gold_1000", Item(1000, "1000 gold", "", "google"));
			IapItems.Add("gold_5000", Item(5000, "5000 gold", "+10%", "google"));
		}

		private static JSONClass Item(int value, string title, string bonus, string platform)
		{
			var item = new JSONClass();
			item.Add("value", value);
			item.Add("title", title);
			item.Add("bonus", bonus);
			item.Add("platform", platform);
			return item;
		}

		public JSONClass ToJson()
		{
			var json = new JSONClass();
			json.Add("isMaintenance", MaintenanceMs > 0 ? 1 : 0);
			json.Add("maintenanceEstimateMs", MaintenanceMs);
			json.Add("shareUrl", "https://share.example/");
			json.Add("fanpageUrl", "https://fanpage.example/");
			json.Add("homeUrl", "https://home.example/");
			json.Add("adsReward", AdsReward);
			json.Add("iapItems", IapItems);
			json.Add("unityAdsAndroidId", "android-ads");
			json.Add("unityAdsIosId", "ios-ads");
			json.Add("unityAdsZoneId", "rewardedVideo");
			json.Add("defaultMissionCount", IntArray(MissionCount));
			json.Add("missionReward", IntArray(MissionReward));
			json.Add("minBet", MinBet);
			json.Add("limitFeature", 0);
			json.Add("hideTournament", 0);
			json.Add("tournamentTicketPrice", TournamentTicketPrice);
			return json;
		}

		private static JSONArray IntArray(int[] values)
		{
			var array = new JSONArray();
			foreach (int v in values) array.Add(v);
			return array;
		}
	}
}
