/*
 * Turns the config object of the login reply into typed fields in one pass of the constructor, and
 * CurrentConfig holds the instance the rest of the client shares. Flags arrive as ints where any
 * non-zero value means true, and amounts arrive as strings that are parsed to long.
 */
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The server's settings, read from the "config" of the login reply.
/// </summary>
public class ServerConfig
{
	/// <summary>
	/// The constructor does not set this, so it stays null until a caller assigns a parsed config.
	/// </summary>
	public static ServerConfig CurrentConfig { get; set; }

	public bool IsMaintenance;
	public int MaintainEstimateMs;
	public string ShareUrl;
	public string FanpageUrl;
	public string HomeUrl;
	/// <summary>Product id to {value, title, bonus, platform}.</summary>
	public JSONClass AdsReward;
	public JSONClass IapItems;
	public string UnityAds_Android_ID;
	public string UnityAds_IOS_ID;
	public string UnityAds_ZoneId;
	public Dictionary<DailyMission, int> DefaultMissionCount = new Dictionary<DailyMission, int>();
	public Dictionary<DailyMission, int> MissionReward = new Dictionary<DailyMission, int>();
	public long MinBet;
	public bool LimitFeature;
	public bool HideTournament;
	public long TournamentTicketPrice;

	/// <summary>
	/// defaultMissionCount and missionReward are arrays indexed by the DailyMission int.
	/// </summary>
	public ServerConfig(JSONNode data)
	{
		IsMaintenance = data["isMaintenance"].AsInt != 0;
		MaintainEstimateMs = data["maintenanceEstimateMs"].AsInt;
		ShareUrl = data["shareUrl"];
		FanpageUrl = data["fanpageUrl"];
		HomeUrl = data["homeUrl"];
		AdsReward = data["adsReward"].AsObject;
		IapItems = data["iapItems"].AsObject;
		UnityAds_Android_ID = data["unityAdsAndroidId"];
		UnityAds_IOS_ID = data["unityAdsIosId"];
		UnityAds_ZoneId = data["unityAdsZoneId"];
		JSONArray counts = data["defaultMissionCount"].AsArray;
		// The array position becomes the key: counts [3, 5] map mission 0 to 3 and mission 1 to 5.
		for (int i = 0; i < counts.Count; i++) DefaultMissionCount[(DailyMission)i] = counts[i].AsInt;
		JSONArray rewards = data["missionReward"].AsArray;
		for (int i = 0; i < rewards.Count; i++) MissionReward[(DailyMission)i] = rewards[i].AsInt;
		// A value that fails to parse leaves MinBet at 0, because TryParse sets its out argument
		// to 0.
		long.TryParse(data["minBet"], out MinBet);
		LimitFeature = data["limitFeature"].AsInt != 0;
		HideTournament = data["hideTournament"].AsInt != 0;
		long.TryParse(data["tournamentTicketPrice"], out TournamentTicketPrice);
	}
}
