/*
 * Drives one player's seat in a match. SetProfile and the offline setters clear the seat, then
 * fill labels and sprites; an online profile is fetched asynchronously, and a reply is dropped if
 * the seat changed meanwhile. SetClock, StartClock, RoundToZero and StopClock control two
 * countdowns that Update decrements every frame while running. Offline mode, player identity and
 * scores are read from Board. SitDown and StandUp only send requests and log errors.
 */
using UnityEngine;

/// <summary>
/// One seat of a match: nickname, avatar, flag, gold and score, a round clock and a total clock
/// that count down while running, the side icon of the player to move, and the status icons.
/// Times are in ms; -1 means no limit.
/// </summary>
public class InGameUserMiniProfile : MonoBehaviour
{
    /// <summary>
    /// A running clock with less than this left is critical.
    /// </summary>
    public const int CRITICAL_TIME_MS = 10000;

    public GeneralBoard Board;
    public UILabel LbNickname;
    public UILabel LbGold;
    public UILabel LbScore;
    public UILabel LbBet;
    public UILabel LbRoundClock;
    public UILabel LbTotalClock;
    public UISprite Avatar;
    public UISprite Flag;
    public UISprite SideIcon;
    public GameObject SitDownBtn;
    public PlayerStatus Status;

    public GameId gameId;
    public string Username { get; private set; }
    public bool Controllable { get; set; }
    public bool IsFirstPlayer { get; set; }

    /// <summary>
    /// Kept as floats so sub-millisecond frame time accumulates; -1 means no clock.
    /// </summary>
    private float roundTime = -1;
    private float totalTime = -1;
    private bool running;

    public bool HasPlayer
    {
        get { return !string.IsNullOrEmpty(Username); }
    }

    public bool IsTimeCritical
    {
        // Only a running clock counts: a round clock at 9500 ms is critical while running, but not
        // once stopped.
        get { return running && ((roundTime >= 0 && roundTime < CRITICAL_TIME_MS) || (totalTime >= 0 && totalTime < CRITICAL_TIME_MS)); }
    }

    void Update()
    {
        if (running)
        {
            float passed = Time.deltaTime * 1000;
            // Clamped at 0: with 30 ms left, a 33.3 ms frame leaves 0 and the clock stays running;
            // -1 is never touched.
            if (roundTime >= 0) roundTime = System.Math.Max(0, roundTime - passed);
            if (totalTime >= 0) totalTime = System.Math.Max(0, totalTime - passed);
            showClocks();
        }
    }

    public void SetProfile(string username)
    {
        Username = username;
        // The seat is cleared first, so a null or empty name leaves an empty seat, with the
        // sit-down button shown only online.
        showEmptySeat();
        if (HasPlayer)
        {
            ProfileCaches.GetUserProfile(username, user =>
            {
                // Applies the reply only if the seat still holds the same username, so a late
                // reply after another SetProfile is ignored.
                if (user != null && username.Equals(Username))
                {
                    int index = 0;
                    // A non-numeric AvatarId leaves index 0, the same avatar as an empty seat.
                    int.TryParse(user.AvatarId, out index);
                    Avatar.spriteName = AvatarItem.GetAvatarNameFromIndex(index);
                    LbNickname.text = user.Nickname;
                    LbGold.text = user.Gold + " Gold";
                    Flag.spriteName = string.IsNullOrEmpty(user.Nationality) ? "empty" : user.Nationality.ToLower();
                }
            });
        }
        UpdateScore();
    }

    public void SetOfflineProfilePlayerNumber(int number)
    {
        setOfflineProfile(Localization.Get("player_" + number));
    }

    public void SetOfflineProfileComputer()
    {
        setOfflineProfile(Localization.Get("computer"));
    }

    private void setOfflineProfile(string name)
    {
        Username = name;
        showEmptySeat();
        LbNickname.text = name;
        LbBet.text = string.Empty;
        UpdateScore();
    }

    private void showEmptySeat()
    {
        SitDownBtn.SetActive(!HasPlayer && !Board.offlineMode);
        LbNickname.text = string.Empty;
        LbGold.text = string.Empty;
        Avatar.spriteName = AvatarItem.GetAvatarNameFromIndex(0);
        Flag.spriteName = "empty";
        SideIcon.gameObject.SetActive(false);
        Status.HideAll();
    }

    public void SetBet(long bet)
    {
        LbBet.text = string.Format(Localization.Get("bet_2_dots_data"), bet);
    }

    public void UpdateScore()
    {
        if (Board.offlineMode)
        {
            // Offline, the score comes from the board's per-seat counter, chosen by whether this
            // seat is Board.Player1.
            LbScore.text = (this == Board.Player1 ? Board.offlinePlayer1Score : Board.offlinePlayer2Score).ToString();
        }
        else
        {
            LbScore.text = Board.GetWinForPlayer(Username);
        }
    }

    public void SetClock(int timePerRoundMs, int totalTimeMs)
    {
        // Sets both clocks and shows them without starting the countdown.
        running = false;
        roundTime = timePerRoundMs;
        totalTime = totalTimeMs;
        showClocks();
    }

    /// <summary>
    /// A total of -1 keeps the total clock where it is.
    /// </summary>
    public void StartClock(int roundRemainMs, int totalMs)
    {
        roundTime = roundRemainMs;
        if (totalMs >= 0) totalTime = totalMs;
        running = true;
        showClocks();
    }

    public void StopClock()
    {
        running = false;
        SideIcon.gameObject.SetActive(false);
    }

    public void RoundToZero()
    {
        running = false;
        // Stops with the round clock at zero; the total clock keeps its value.
        roundTime = 0;
        showClocks();
    }

    private void showClocks()
    {
        LbRoundClock.text = roundTime >= 0 ? NumberUtil.FormatTimeMsToMinute((int)roundTime) : "--:--";
        LbTotalClock.text = totalTime >= 0 ? NumberUtil.FormatTimeMsToMinute((int)totalTime) : "--:--";
    }

    /// <summary>
    /// Shows that this player is to move, with the side it plays in the game.
    /// </summary>
    public void ShowSideIcon(GameId id)
    {
        SideIcon.gameObject.SetActive(true);
        switch (id)
        {
            case GameId.CHESS:
                // The first player gets the first sprite of each pair; every game other than chess
                // and caro uses the red and black kings.
                SideIcon.spriteName = IsFirstPlayer ? "WhiteKing" : "CBlackKing";
                break;
            case GameId.CARO:
                SideIcon.spriteName = IsFirstPlayer ? "caro_x" : "caro_o";
                break;
            default:
                SideIcon.spriteName = IsFirstPlayer ? "RedKing" : "BlackKing";
                break;
        }
    }

    public void OnPlayerReady()
    {
        Status.ShowReady();
    }

    public void OnPlayerDisconnected()
    {
        Status.ShowDisconnect();
    }

    public void OnPlayerStandUp()
    {
        // Stops the countdown before SetProfile(null) clears the seat.
        StopClock();
        SetProfile(null);
    }

    public void InCheck(bool inCheck)
    {
        if (inCheck)
        {
            Status.ShowCheck();
        }
        else
        {
            // Only the check icon is hidden; the other status icons are left as they are.
            Status.Check.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Takes this free seat; the server's onPlayerSitDown then refreshes the match.
    /// </summary>
    public void SitDown()
    {
        // IsFirstPlayer tells the server which of the two seats to take.
        NetworkService.GetInstance().SitDown(IsFirstPlayer, (err, code) =>
        {
            if (err)
            {
                Logger.Error("Sit down error: " + code);
            }
        });
    }

    /// <summary>
    /// Leaves the local player's seat to watch; the server's onPlayerStandUp follows.
    /// </summary>
    public void StandUp()
    {
        NetworkService.GetInstance().StandUp((err, code) =>
        {
            if (err)
            {
                Logger.Error("Stand up error: " + code);
            }
        });
    }
}
