/*
 * Renders one row of a chat list in one of three layouts: a plain or structured message, an open
 * match waiting for an opponent, or a match already being played. SetData, SetMatchData and
 * SetPlayingMatchData each switch on one of the Normal, Match and PlayingMatch roots and switch
 * off the other two. Profile lookups then fill in avatars, flags and nicknames through callbacks.
 * A message that begins with the JSON prefix is parsed by a coroutine started through Root, which
 * waits for profiles and sets IsChatItemReady only once the text and anchors are final. DoJoinGame
 * is static and takes the status label as optional, so it needs no item instance.
 */
using System;
using System.Collections;
using System.Text;
using SimpleJSON;
using UnityEngine;

public class ChatItem : MonoBehaviour
{
    /// <summary>
    /// A message starting with this marker carries a JSON payload right after it; ContactItem
    /// checks this prefix and the greet prefix to choose its preview text.
    /// </summary>
    public const string JSON_PREFIX = "{JSON}";
    public const string GREET_PREFIX = "{GREET}";

    private const string JSON_TYPE_LEADERBOARD = "leaderboard";
    private const string JSON_TYPE_TOURNAMENT_ANNOUNCEMENT = "tournament-announcement";

    /// <summary>
    /// Background tint for messages sent by the local user; messages from anyone else get white.
    /// </summary>
    private Color MyColor = new Color(0.721568643665314f,1,1);

    /// <summary>
    /// Reused across messages and emptied by setting Length to 0 instead of allocating a new
    /// builder.
    /// </summary>
    private StringBuilder contentJsonBuilder;
    /// <summary>
    /// Leaderboard usernames collected before a single profile fetch; reused and cleared at the
    /// start of each run.
    /// </summary>
    private JSONArray usernamesToFetch;

    [Header("Normal")]
    public GameObject Normal;

    public UILabel LbContent;
    public UILabel LbTime;
    public UILabel LbNickname;
    public UISprite Avatar;
    public UISprite NewSprite;
    public UISprite MsgTextBg;
    public UISprite FlagChat;
    public UIWidget DragScrollView;
    public UIWidget ItemBg;
    public ChatMessageClick MessageClick;

    /// <summary>
    /// Handle returned by Root.RootStartCoroutine; OnDisable, and SetData through it, stop the
    /// coroutine with Root.RootStopCoroutine and clear the handle.
    /// </summary>
    private Coroutine itemBuilderRoutine;
    /// <summary>
    /// Compared in getUserCb so that a profile answer for an earlier sender is ignored.
    /// </summary>
    private string sender;

    /// <summary>
    /// False while JSON content is still being built; the match layouts set it to true at once.
    /// </summary>
    public bool IsChatItemReady { get; private set; }
    /// <summary>
    /// Null for message rows; set by the two match layouts, and BtnViewClick does nothing while it
    /// is null.
    /// </summary>
    public RoomSetting roomSetting { get; private set; }
    public string roomId { get; private set; }

    [Header("Match")]
    [Space(10)]
    public GameObject Match;

    public UISprite AvatarCreator;
    public UISprite FlagMatch;
    public UISprite GameType;
    public UILabel LbCreatorName;
    public UILabel LbGameName;
    public UILabel LbBet;
    public UILabel LbTimePerRound;
    public UILabel LbJoin;
    public UILabel LbRoomId;
    public UILabel LbStatus;
    public GameObject BtnJoin;

    [Header("Playing Match")]
    [Space(10)]
    public GameObject PlayingMatch;

    public UISprite AvatarPlayer1;
    public UISprite AvatarPlayer2;
    public UISprite FlagVs1;
    public UISprite FlagVs2;
    public UILabel LbPlayer1Name;
    public UILabel LbPlayer2Name;
    public UILabel LbPlayingBet;
    public UILabel LbPlayingTimePerRound;
    public UILabel LbMatchStatus;
    public UILabel LbPlayingGameName;

    /// <summary>
    /// The visibility of NewSprite is the only record of whether the row counts as new.
    /// </summary>
    public bool IsNewMessage()
    {
        return NewSprite.gameObject.activeSelf;
    }

    public void TurnOffNew()
    {
        NewSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Also called at the start of SetData, so a reused item never has two builders running.
    /// </summary>
    private void OnDisable()
    {
        if (itemBuilderRoutine != null)
        {
            Root.RootStopCoroutine(itemBuilderRoutine);
            itemBuilderRoutine = null;
        }
    }

    /// <summary>
    /// A timeStamp of -1 means the message has no time; url is handed to ChatMessageClick so that
    /// tapping the text opens it.
    /// </summary>
    public void SetData(string sender, string message, long timeStamp, long lastUserActiveInThisRoom, string url=null) {
        // A builder still running for the previous message would write over this one.
        OnDisable();
        MessageClick.Url = url;
        IsChatItemReady = false;
        Normal.SetActive(true);
        Match.SetActive(false);
        PlayingMatch.SetActive(false);
        roomSetting = null;
        this.sender = sender;
        // Cleared so the previous sender's name does not show until getUserCb fills it.
        LbNickname.text = string.Empty;
        ProfileCaches.GetUserProfile(sender, getUserCb, true);

        if (this.sender.Equals(NetworkService.GetInstance().Username))
        {
            MsgTextBg.color = MyColor;
        }
        else {
            MsgTextBg.color = Color.white;
        }

        // The length check sends a message that is exactly the prefix down the plain path, so it
        // is shown as literal text.
        if (message.Length > JSON_PREFIX.Length && message.StartsWith(JSON_PREFIX)) {
            // The coroutine fills the text later; IsChatItemReady stays false until it finishes.
            LbContent.text = string.Empty;
            itemBuilderRoutine = Root.RootStartCoroutine(jsonContentBuilder(message));
        } else {
            if (message.StartsWith(GREET_PREFIX)) {
                LbContent.text = Localization.Get ("greet");
            } else {
                LbContent.text = message;
            }
            // Anchors are recomputed after the text changes so the background and drag area follow
            // the new label size.
            ItemBg.ResetAndUpdateAnchors();
            DragScrollView.ResetAndUpdateAnchors();
            IsChatItemReady = true;
        }

        if (timeStamp == -1) {
            LbTime.text = string.Empty;
            NewSprite.gameObject.SetActive(false);
        } else {
            DateTime time = TimeUtil.UnixTimeStampToDateTime(timeStamp);
            LbTime.text = NumberUtil.FormatTime(time, false, false);
            if (lastUserActiveInThisRoom == -1) {
                NewSprite.gameObject.SetActive(false);
            } else {
                // A margin of 1000 is added before comparing. Example: last active 5000 becomes
                // 6000, so a message at 5800 is not marked new but one at 6500 is.
                lastUserActiveInThisRoom = lastUserActiveInThisRoom + 1000;

                if (lastUserActiveInThisRoom < timeStamp) {
                    NewSprite.gameObject.SetActive(true);
                } else {
                    NewSprite.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Parses the payload after the prefix and builds the label text by its "type" field; every
    /// branch except a failed parse ends by setting the anchors and readiness.
    /// </summary>
    private IEnumerator jsonContentBuilder(string message) {
        if (usernamesToFetch == null) {
            usernamesToFetch = new JSONArray();
        } else {
            usernamesToFetch.Clear();
        }

        var _data = JSON.Parse (message.Substring(JSON_PREFIX.Length));
        string _type = _data["type"];
        if (JSON_TYPE_LEADERBOARD.Equals(_type)) {
            GameId _gameId = (GameId)_data["gameId"].AsInt;
            LeaderboardMode _leaderboardMode = (LeaderboardMode) _data["leaderboardMode"].AsInt;

            JSONArray items = _data["data"].AsArray;
            // totalPrize is optional and becomes empty when the key is absent, which later skips
            // the prize line.
            string totalPrize = _data.HasKey("totalPrize") ? (string)_data["totalPrize"] : string.Empty;

            if (contentJsonBuilder == null) {
                contentJsonBuilder = new StringBuilder();
            } else {
                contentJsonBuilder.Length = 0;
            }

            // The first pass only gathers usernames, so all profiles are requested in one call
            // before any waiting.
            for (int i = 0, n = items.Count; i < n; i++) {

                JSONClass item = items[i].AsObject;

                string username = item["username"];
                usernamesToFetch.Add(username);
            }

            ProfileCaches.FetchUserProfiles(usernamesToFetch);
            // Yields one frame per check, first until the cache stops loading and then until every
            // gathered username is present; the coroutine stays here until both hold.
            while (ProfileCaches.IsLoadingData()) {
                yield return 0;
            }

            while (!ProfileCaches.HasAllData(usernamesToFetch)) {
                yield return 0;
            }

            string rowFormat = string.Empty;
            // A specific game gets the game header with score rows; GameId.ALL and GameId.NONE get
            // the gold header with gold rows. WEEK and MONTH pick their own word, and any other
            // mode uses the tournament word.
            if (_gameId != GameId.ALL && _gameId != GameId.NONE) {
                rowFormat = Localization.Get("score_report_data");
                contentJsonBuilder.Append(string.Format(
                    Localization.Get("leaderboard_report_data_game"),
                    _leaderboardMode == LeaderboardMode.WEEK
                        ? Localization.Get("week_lower")
                        : _leaderboardMode == LeaderboardMode.MONTH
                            ? Localization.Get("month_lower")
                            : Localization.Get("tournament_lower"),
                    Constants.GetGameIdString(_gameId, null)));
            } else {
                rowFormat = Localization.Get("gold_report_data");
                contentJsonBuilder.Append(string.Format(
                    Localization.Get("leaderboard_report_data_gold"),
                    _leaderboardMode == LeaderboardMode.WEEK
                        ? Localization.Get("week_lower")
                        : _leaderboardMode == LeaderboardMode.MONTH
                            ? Localization.Get("month_lower")
                            : Localization.Get("tournament_lower")));
            }

            if (!string.IsNullOrEmpty(totalPrize)) {
                contentJsonBuilder.Append(string.Format(Localization.Get("leaderboard_report_prize"), totalPrize));
            }

            // Waits one frame before building the rows.
            yield return 0;

            for (int i = 0, n = items.Count; i < n; i++) {

                JSONClass item = items[i].AsObject;

                string username = item["username"];
                string score = item["score"];
                string bonus = item["bonus"];
                // A missing or empty bonus is printed as 0.
                if (string.IsNullOrEmpty(bonus)) {
                    bonus = "0";
                }

                // Each row goes on a new line: the nickname, three spaces, then rowFormat with
                // score as {0} and bonus as {1}.
                contentJsonBuilder.Append('\n');

                // This synchronous lookup runs only after HasAllData has reported every username
                // as cached.
                contentJsonBuilder.Append(NicknameUtil.GetNickname(username));
                contentJsonBuilder.Append(' ');
                contentJsonBuilder.Append(' ');
                contentJsonBuilder.Append(' ');
                contentJsonBuilder.Append(string.Format(rowFormat, score, bonus));
            }

            var c = contentJsonBuilder.ToString();
            Logger.Log(c);
            LbContent.text = c;

        } else if (JSON_TYPE_TOURNAMENT_ANNOUNCEMENT.Equals(_type)) {
            GameId _gameId = (GameId) _data["gameId"].AsInt;

            // long.Parse throws on a missing or non-numeric value, which ends the coroutine before
            // IsChatItemReady is set.
            long initialPrize = long.Parse(_data["initialPrize"]);

            yield return 0;

            LbContent.text = string.Format(
                    Localization.Get("tournament_announcement_data"),
                    Constants.GetGameIdString(_gameId, null),
                    initialPrize);
        } else {
            // An unknown type still reaches the readiness step below, with "..." as its text.
            Debug.Log("Unknown chat json type:" + _type);
            LbContent.text = "...";
        }

        ItemBg.ResetAndUpdateAnchors();
        DragScrollView.ResetAndUpdateAnchors();
        IsChatItemReady = true;
    }

    private void getUserCb(BaasUserData u)
    {
        // A late answer for the sender this item showed before is dropped.
        if (u != null && !u.Username.Equals(sender))
            return;
        // Stays 0 when there is no profile or the avatar id does not parse, giving the default
        // avatar.
        int avaId = 0;
        var clk = Avatar.GetComponent<ChatItemAvatarClick>();

        if (u != null)
        {
            int.TryParse(u.AvatarId, out avaId);

            if (clk != null)
            {
                clk.Username = u.Username;
            }

            // The nationality is lowercased to use as the sprite name; an empty nationality uses
            // the "empty" sprite.
            FlagChat.spriteName =  string.IsNullOrEmpty(u.Nationality)? "empty" : u.Nationality.ToLower();
        }

        Avatar.spriteName = AvatarItem.GetAvatarNameFromIndex (avaId);
        LbNickname.text = u != null? u.Nickname : string.Empty;
    }

    /// <summary>
    /// This layout is ready at once; the creator name shows "..." until the profile callback
    /// replaces it.
    /// </summary>
    public void SetMatchData(string roomId, RoomSetting roomSetting)
    {
        this.roomId = roomId;
        this.roomSetting = roomSetting;
        IsChatItemReady = true;
        Normal.SetActive(false);
        Match.SetActive(true);
        PlayingMatch.SetActive(false);
        var gameId = roomSetting.GameId;
        string ownerUsername = roomSetting.Owner;
        LbCreatorName.text = "...";

        // The second argument tells whether the owner moves first or second.
        LbBet.text = string.Format(Localization.Get("bet_and_move"), roomSetting.Bet, roomSetting.OwnerMoveFirst? Localization.Get("first") : Localization.Get("second"));
        LbTimePerRound.text = string.Format("Time: {0}/{1}", NumberUtil.FormatTimeMsToMinute(roomSetting.TimePerRound), NumberUtil.FormatTimeMsToMinute(roomSetting.TotalTime));
        LbJoin.text = Localization.Get("join");
        LbStatus.text = Localization.Get("wait_for_player");
        LbRoomId.text = roomId;
        GameType.spriteName = AvatarItem.GetSystemAvatar(gameId);
        LbGameName.text = Constants.GetGameIdString(gameId, roomSetting);

        // On one's own room the join button is hidden and the waiting status is shown instead.
        if (ownerUsername.Equals(NetworkService.GetInstance().Username)) {
            BtnJoin.SetActive(false);
            LbStatus.gameObject.SetActive(true);
        } else {
            BtnJoin.SetActive(true);
            LbStatus.gameObject.SetActive(false);
        }

        // The callback captures ownerUsername and sets the avatar click target to it even when no
        // profile comes back.
        ProfileCaches.GetUserProfile(ownerUsername, (BaasUserData owner) => {
            int avaId = 0;
            if (owner != null)
            {
                int.TryParse(owner.AvatarId, out avaId);
                FlagMatch.spriteName =  string.IsNullOrEmpty(owner.Nationality)? "empty" : owner.Nationality.ToLower();
            }

            AvatarCreator.spriteName = AvatarItem.GetAvatarNameFromIndex (avaId);
            var clk = AvatarCreator.GetComponent<ChatItemAvatarClick>();
            if (clk != null) {
                clk.Username = ownerUsername;
            }

            LbCreatorName.text = owner != null ? owner.Nickname : string.Empty;
        }, true);

    }

    /// <summary>
    /// Builds a RoomSetting from data["roomSetting"] and fills both players' slots from two
    /// independent profile lookups.
    /// </summary>
    public void SetPlayingMatchData(JSONNode data) {
        string user1 = data["username1"];
        string user2 = data["username2"];
        roomSetting = new RoomSetting(data["roomSetting"]);

        Normal.SetActive(false);
        Match.SetActive(false);
        PlayingMatch.SetActive(true);
        IsChatItemReady = true;

        ProfileCaches.GetUserProfile(user1, u1 => {
            int avaId = 0;
            var clk = AvatarPlayer1.GetComponent<ChatItemAvatarClick>();
            if (u1 != null) {
                int.TryParse(u1.AvatarId, out avaId);
                if (clk != null) {
                    clk.Username = u1.Username;
                }

                FlagVs1.spriteName =  string.IsNullOrEmpty(u1.Nationality)? "empty" : u1.Nationality.ToLower();
            }
            AvatarPlayer1.spriteName = AvatarItem.GetAvatarNameFromIndex (avaId);
            LbPlayer1Name.text = u1 != null? u1.Nickname : string.Empty;
        }, true);

        ProfileCaches.GetUserProfile(user2, u2 => {
            int avaId = 0;
            var clk = AvatarPlayer2.GetComponent<ChatItemAvatarClick>();
            if (u2 != null) {
                int.TryParse(u2.AvatarId, out avaId);
                if (clk != null) {
                    clk.Username = u2.Username;
                }

                FlagVs2.spriteName =  string.IsNullOrEmpty(u2.Nationality)? "empty" : u2.Nationality.ToLower();
            }

            AvatarPlayer2.spriteName = AvatarItem.GetAvatarNameFromIndex (avaId);
            LbPlayer2Name.text = u2 != null? u2.Nickname : string.Empty;
        }, true);

        LbPlayingGameName.text = Constants.GetGameIdString(roomSetting.GameId, roomSetting);
        LbPlayingBet.text = string.Format(Localization.Get("bet_2_dots_data"), roomSetting.Bet);
        LbPlayingTimePerRound.text = string.Format(Localization.Get("time_2_dots_data"), NumberUtil.FormatTimeMsToMinute(roomSetting.TimePerRound), NumberUtil.FormatTimeMsToMinute(roomSetting.TotalTime));
        // Enum.Parse matches the state by enum name and throws on an unknown name; a parsed state
        // not listed in the switch leaves the label unchanged.
        MatchState state = (MatchState)Enum.Parse (typeof(MatchState), data["state"]);
        switch (state) {
            case MatchState.NOT_READY:
                LbMatchStatus.text = Localization.Get("state_not_ready");
                break;
            case MatchState.PLAYING:
                LbMatchStatus.text = Localization.Get("state_playing");
                break;
            case MatchState.GAME_OVER:
                LbMatchStatus.text = Localization.Get("state_game_over");
                break;
            case MatchState.TERMINATED:
                LbMatchStatus.text = Localization.Get("state_terminated");
                break;
        }
    }

    /// <summary>
    /// Passes this row's status label so the join flow can mark it as playing.
    /// </summary>
    public void BtnJoinClick() {
        DoJoinGame (roomId, roomSetting, LbStatus);
    }

    /// <summary>
    /// Uses roomSetting.RoomId, not the roomId property.
    /// </summary>
    public void BtnViewClick() {
        if (roomSetting != null) {
            GroupController.GetInstance().GeneralBoard.JoinToView(roomSetting.RoomId);
        }
    }

    /// <summary>
    /// An empty roomId shows the join error formatted with 0. Otherwise roomSetting must be
    /// non-null, since its GroupName is read. Error code 405 means not enough money. Any other
    /// error checks HasMatch: if that fails the match has ended and the open chat panel reloads its
    /// matches. If it succeeds the room is already playing and the user is offered to watch it. A
    /// successful join only logs here.
    /// </summary>
    public static void DoJoinGame(string roomId, RoomSetting roomSetting, UILabel LbStatus = null) {
        if (string.IsNullOrEmpty(roomId)) {
            DialogManager.Instance.Dialog1Btn.Show("error", string.Format(Localization.Get("join_error"), 0), "Ok");
            return;
        }

        PanelLoading.GetInstance().Show();

        NetworkService.GetInstance().JoinRoom(roomSetting.GroupName, roomId, (err, code) => {
            PanelLoading.GetInstance().Hide();
            if (err) {
                if (code == 405) {
                    DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("join_error_not_enough_money"), "Ok");
                } else {
                    NetworkService.GetInstance().HasMatch(roomSetting.RoomId, (err2, code2) => {
                        if (err2) {
                            DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("join_error_match_end"), "Ok");

                            if(GroupController.GetInstance().PanelChat.gameObject.activeSelf) {
                                GroupController.GetInstance().PanelChat.LoadListOfMatches();
                            }

                        } else {
                            if (LbStatus != null) {
                                LbStatus.text = Localization.Get("state_playing");
                            }

                            DialogManager.Instance.Dialog2Btns.Show("information", Localization.Get("join_question"), Localization.Get("yes"), Localization.Get("no"), () => {
                                GroupController.GetInstance().GeneralBoard.JoinToView(roomSetting.RoomId);
                            }, () => {
                                if(GroupController.GetInstance().PanelChat.gameObject.activeSelf) {
                                    GroupController.GetInstance().PanelChat.LoadListOfMatches();
                                }
                            });
                        }
                    });
                }
            } else {
                Logger.Log("To battle!");
            }
        });
    }
}
