/*
 * Keeps client-wide settings and preference keys as shared static fields, and turns claim, game
 * and game-over enum values into localized display text through Localization.Get. Most fields are
 * mutable statics, so any code may read or change them at run time.
 */
using System;
using System.Net;
using System.Collections.Generic;

public static class Constants
{
	public const int MAX_NUMBER_OF_CONTACTS = 50;
	
	public const string PLAYER_PREFS_LOGIN_TYPE = "@lo_ty";
	public const string PLAYER_PREFS_LOGIN_USERNAME = "@lo_id";
	public const string PLAYER_PREFS_LOGIN_PASSWORD = "@lo_pw";
	public const string PLAYER_PREFS_PREFER_LANG = "PreferLang";
	
	public const Language DEFAULT_LANG = Language.English;

	public const string PUSH_TOPIC = "news";

	public static bool BOT_MODE = false;
    public static bool SOUND = true;
    public static bool NOTIFICATION = true;
    public static bool TIME_FORMAT_DD_MM_YYYY = true;
    public static bool ALLOW_INVITE_GAME = true;
    public static long NETWORK_SPEED_MS = 0;
    
	public static string LOGIN_ID = null;
	public static string FIRE_BASE_TOKEN = String.Empty;

    public static Dictionary<GameId, string> GameIdToSystemRoom = new Dictionary<GameId, string>();

	public static IPAddress CURRENT_IP = null;

	public static bool IsFirstLogin = false;

	/// <summary>
	/// Runs once before first use of the class; outside debug builds it forces BOT_MODE off
	/// whatever its initializer says.
	/// </summary>
	static Constants()
	{
		if(!Logger.DEBUG)
			BOT_MODE = false;
	}

	public static string GetClaimString(Claim claim)
	{
		switch(claim)
		{
		case Claim.CLAIM_NONE:
			return string.Empty;
		case Claim.CLAIM_WIN:
			return Localization.Get("claim_win");
		case Claim.CLAIM_DRAW:
			return Localization.Get("claim_draw");
		case Claim.CLAIM_LOSE:
			return Localization.Get("claim_lose");
		default:
			return string.Empty;
		}
	}

    /// <summary>
    /// Returns the localized game name, with optional suffixes from roomSetting for some games. A
    /// null roomSetting gives the bare name, and an unlisted GameId gives an empty string.
    /// </summary>
    public static string GetGameIdString(GameId gameId, RoomSetting roomSetting = null)
    {
        var result = string.Empty;

        switch (gameId)
        {
            case GameId.NONE:
                result = Localization.Get("inbox");
                break;
            case GameId.ALL:
                result = Localization.Get("all");
                break;
            case GameId.CHESS:
                result = Localization.Get("chess");
                break;
            case GameId.CHINESE_CHESS:
                result = Localization.Get("chinese_chess");
                break;
            case GameId.MYSTERIOUS_CHESS:
                result = Localization.Get("mysterious_chess") + ((roomSetting != null && roomSetting.HideCapturedPiece) ? Localization.Get("mchess_hp") : string.Empty);
                break;
            case GameId.CARO:
                // Each suffix is added only when its flag is set, so with both CaroStrict5 and
                // CaroNoBlock true the result is the caro text followed by the caro_5 text, then
                // the caro_nb text.
                result = Localization.Get("caro") + 
						((roomSetting != null && roomSetting.CaroStrict5) ? Localization.Get("caro_5") : string.Empty) +
						((roomSetting != null && roomSetting.CaroNoBlock) ? Localization.Get("caro_nb") : string.Empty);
                break;
			case GameId.SUDOKU:
				result = Localization.Get("sudoku");
				break;
        }
        return result;
    }

    public static string GetGameOverReasonText(GameOverReason reason)
    {
        // The key is built from the enum member name, so a reason named X looks up game_over_X,
        // and renaming a member changes its key.
        return Localization.Get("game_over_" + reason.ToString());
    }
}
