using System;
using SimpleJSON;

/// <summary>
/// A room's or match's settings, as the server sends them in "roomSetting". Times are in
/// milliseconds; -1 means no limit (offline rooms).
/// </summary>
public class RoomSetting : IComparable<RoomSetting>
{
	public GameId GameId;
	public string Owner;
	public long Bet;
	public int TimePerRound = -1;
	public int TotalTime = -1;
	public bool OwnerMoveFirst;
	public bool HideCapturedPiece;
	public bool CaroStrict5;
	public bool CaroNoBlock;
	public string GroupName;
	/// <summary>The match id (getState, hasMatch, joinToViewMatch).</summary>
	public string RoomId;
	public string ChatGroup;
	public long TimeCreated;
	public string TournamentId;
	/// <summary>Client side only: the created room's id, set from getCreatedRooms.</summary>
	public string RoomCode;

	public RoomSetting(GameId gameId)
	{
		GameId = gameId;
	}

	public RoomSetting(JSONNode data)
	{
		GameId = (GameId)data["gameId"].AsInt;
		Owner = data["owner"];
		long.TryParse(data["bet"], out Bet);
		TimePerRound = data["timePerRound"].AsInt;
		TotalTime = data["totalTime"].AsInt;
		OwnerMoveFirst = data["moveFirst"].AsInt != 0;
		HideCapturedPiece = data["hideCapturedPiece"].AsInt != 0;
		CaroStrict5 = data["caroStrict5"].AsInt != 0;
		CaroNoBlock = data["caroNoBlock"].AsInt != 0;
		GroupName = data["groupName"];
		RoomId = data["roomId"];
		ChatGroup = data["chatGroup"];
		long.TryParse(data["timeCreated"], out TimeCreated);
		TournamentId = data["tournamentId"];
	}

	/// <summary>
	/// The inverse of the JSON constructor. Null strings are left out, so they read back as null.
	/// </summary>
	public JSONNode ToJson()
	{
		JSONNode json = new JSONClass();
		json.Add("gameId", (int)GameId);
		json.Add("owner", Owner);
		json.Add("bet", Bet.ToString());
		json.Add("timePerRound", TimePerRound);
		json.Add("totalTime", TotalTime);
		json.Add("moveFirst", OwnerMoveFirst ? 1 : 0);
		json.Add("hideCapturedPiece", HideCapturedPiece ? 1 : 0);
		json.Add("caroStrict5", CaroStrict5 ? 1 : 0);
		json.Add("caroNoBlock", CaroNoBlock ? 1 : 0);
		json.Add("groupName", GroupName);
		json.Add("roomId", RoomId);
		json.Add("chatGroup", ChatGroup);
		json.Add("timeCreated", TimeCreated.ToString());
		json.Add("tournamentId", TournamentId);
		foreach (string key in json.Keys)
		{
			if (json[key] == null) json.Remove(key);
		}
		return json;
	}

	/// <summary>
	/// Oldest first.
	/// </summary>
	public int CompareTo(RoomSetting other)
	{
		return TimeCreated.CompareTo(other.TimeCreated);
	}
}
