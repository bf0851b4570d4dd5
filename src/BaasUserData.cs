/*
 * Holds one player's profile, parsed from a server JSON object whose fields are split into
 * sections visible to anonymous users, to registered users and to the user alone. SetData copies
 * the public and private fields, using a default for each missing key. It reads the win, draw and
 * loss counts of each game from the registered section, derives a win ratio per game, and ends by
 * calling RecalculateScore. RecalculateScore can run again after the counts are changed directly;
 * the scores then follow the new counts, but the ratios stay as SetData computed them.
 */
using UnityEngine;
using SimpleJSON;
using System;

public class BaasUserData
{
    public string Username;
    public string Nickname;
    public string AvatarId;
    public string Email;
    public string Status;
    public string Nationality;
    public Language Language;
    public Gender Gender;
    public long Gold;

    public int ScoreChess;
    public int ScoreMysteryChess;
    public int ScoreChineseChess;
    public int ScoreCaro;
    public int ChessWin;
    public int ChessDraw;
    public int ChessLose;
    public int MysteryChessWin;
    public int MysteryChessDraw;
    public int MysteryChessLose;
    public int ChineseChessWin;
    public int ChineseChessDraw;
    public int ChineseChessLose;
    public int CaroWin;
    public int CaroDraw;
    public int CaroLose;

    public int CaroWinRatio;
    public int ChessWinRatio;
    public int MysteryChessWinRatio;
    public int ChineseChessWinRatio;

    public bool BlockChat;

    /// <summary>
    /// Only the listed string fields are set to empty here; numbers, enums and flags keep their
    /// default values.
    /// </summary>
    public BaasUserData()
    {
        Username = Nickname = AvatarId = Email = Status = string.Empty;
    }

    public BaasUserData(JSONNode data)
    {
        Username = Nickname = AvatarId = Email = Status = string.Empty;
        SetData(data);
    }

    public void SetData(JSONNode userData)
    {
        var registered = userData["visibleByRegisteredUsers"].AsObject;
        var private_ = userData["visibleByTheUser"].AsObject;
        var public_ = userData["visibleByAnonymousUsers"].AsObject;
        // The user name comes from the nested "user" object, not from any of the visibility
        // sections.
        Username = userData["user"].AsObject["name"];

        // A missing nickname key falls back to the username, and the check below also replaces an
        // empty nickname with the user name.
        Nickname = public_.HasKey("nickname") ? public_["nickname"] : Username;
        // Only the private section is null-checked; public_ and registered are assumed to be present.
        Email = private_ != null && private_.HasKey("email") ? private_["email"] : String.Empty;
        if (String.IsNullOrEmpty(Nickname))
            Nickname = userData["user"].AsObject["name"];
        AvatarId = public_.HasKey("avatarId") ? public_["avatarId"] : "0";
        Nationality = public_.HasKey("nationality") ? public_["nationality"] : "us";
        Language = (Language)(public_.HasKey("language") ? public_["language"].AsInt : 0);
        Gender = (Gender)(public_.HasKey("gender") ? public_["gender"].AsInt : 0);
        // Gold is read with long.Parse, so a present but non-numeric value throws; a missing key
        // gives 0.
        Gold = registered.HasKey("gold") ? long.Parse(registered["gold"]) : 0;
        Status = public_.HasKey("status") ? public_["status"] : String.Empty;
        BlockChat = public_.HasKey("blockChat") ? (public_["blockChat"].AsInt != 0) : false;

        ChessWin = registered["chessWin"].AsInt;
        ChessDraw = registered["chessDraw"].AsInt;
        ChessLose = registered["chessLose"].AsInt;
        // The ratio is the rounded percentage of games won, and zero wins short-circuits to 0,
        // which also avoids dividing by a zero total; 3 wins, 1 draw and 1 loss give 100*3/5 = 60.
        ChessWinRatio = ChessWin == 0 ? 0 : Mathf.RoundToInt(100f * ChessWin / (ChessWin + ChessDraw + ChessLose));

        ChineseChessWin = registered["cChessWin"].AsInt;
        ChineseChessDraw = registered["cChessDraw"].AsInt;
        ChineseChessLose = registered["cChessLose"].AsInt;
        ChineseChessWinRatio = ChineseChessWin == 0 ? 0 : Mathf.RoundToInt(100f * ChineseChessWin / (ChineseChessWin + ChineseChessDraw + ChineseChessLose));

        MysteryChessWin = registered["mChessWin"].AsInt;
        MysteryChessDraw = registered["mChessDraw"].AsInt;
        MysteryChessLose = registered["mChessLose"].AsInt;
        MysteryChessWinRatio = MysteryChessWin == 0 ? 0 : Mathf.RoundToInt(100f * MysteryChessWin / (MysteryChessWin + MysteryChessDraw + MysteryChessLose));

        CaroWin = registered["caroWin"].AsInt;
        CaroDraw = registered["caroDraw"].AsInt;
        CaroLose = registered["caroLose"].AsInt;
        CaroWinRatio = CaroWin == 0 ? 0 : Mathf.RoundToInt(100f * CaroWin / (CaroWin + CaroDraw + CaroLose));

        RecalculateScore();
    }

    public void RecalculateScore()
    {
        // A win counts 5 points, a draw 2 and a loss 1, so 3 wins, 1 draw and 2 losses give 15 + 2
        // + 2 = 19.
        ScoreChess = ChessWin * 5 + ChessDraw * 2 + ChessLose;
        ScoreMysteryChess = MysteryChessWin * 5 + MysteryChessDraw * 2 + MysteryChessLose;
        ScoreChineseChess = ChineseChessWin * 5 + ChineseChessDraw * 2 + ChineseChessLose;
        ScoreCaro = CaroWin * 5 + CaroDraw * 2 + CaroLose;
    }
}
