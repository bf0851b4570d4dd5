/// <summary>
/// The game's shared enums. Values sent to or read from the server are the protocol's ints; the names
/// of Language, GameOverReason and MatchState are also localization keys or the server's strings.
/// </summary>
public enum GameId
{
    NONE = 0,
    ALL,
    CHESS,
    CHINESE_CHESS,
    MYSTERIOUS_CHESS,
    CARO,
    SUDOKU,
    XO
}

/// <summary>
/// The names are the localization column names.
/// </summary>
public enum Language
{
    English = 0,
    Vietnamese
}

public enum Gender
{
    Male = 0,
    Female = 1
}

/// <summary>
/// Stored in PlayerPrefs "@lo_ty"; 0 means no remembered login.
/// </summary>
public enum LoginType
{
    Simple = 1,
    Normal
}

/// <summary>
/// Parsed by name from the server's state strings.
/// </summary>
public enum MatchState
{
    NOT_READY,
    PLAYING,
    GAME_OVER,
    TERMINATED
}

public enum Claim
{
    CLAIM_NONE = 0,
    CLAIM_WIN = 1,
    CLAIM_DRAW = 2,
    CLAIM_LOSE = 3
}

public enum GameResult
{
    WIN,
    DRAW,
    LOSE
}

/// <summary>
/// The text of each reason is the localization key "game_over_" + name.
/// </summary>
public enum GameOverReason
{
    Normal,
    ByCheckMate,
    ByQuitGame,
    InDraw,
    Stalemate,
    ThreefoldRepetition,
    Unknown
}

public enum LeaderboardMode
{
    ALL,
    WEEK,
    MONTH,
    TOURNAMENT
}

/// <summary>
/// The int is the index into the server's missions array and the actionId of a claim.
/// </summary>
public enum DailyMission
{
    ViewAds,
    PurchaseGold,
    PlayChess,
    PlayChineseChess,
    PlayMysteriousChess,
    PlayCaro,
    WinChess,
    WinChineseChess,
    WinMysteriousChess,
    WinCaro,
    VisitFanpage,
    VisitHomePage,
    VisitStore
}

/// <summary>
/// P2P is two players on one device.
/// </summary>
public enum OfflineGameMode
{
    PlayerFirst,
    PlayerSecond,
    P2P
}

public enum OfflineDifficult
{
    Easy,
    Medium,
    Hard
}

namespace Cup.Fenraro.Message.Protocol.Game
{
}
