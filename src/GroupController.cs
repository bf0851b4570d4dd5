/*
 * Coordinates the whole client scene. Awake registers the single static instance, initialises the
 * panels and shows the quick-login screen. Start then fetches a server list over HTTP before
 * opening the socket connection. fetchIp fills HostInfo from the first server entry and then
 * either shows a maintenance dialog that repeats the fetch or calls initNetwork. initNetwork
 * installs the disconnect handler and, once connected, push handlers that route chat, invite,
 * match and gold messages to the panels. The disconnect handler, unpauseGame and Logout share
 * retryCount and the NetworkService singleton, which Update advances every frame.
 */
using Firebase.Messaging;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GroupController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so GetInstance returns null before Awake has run or
    /// after this object is destroyed.
    /// </summary>
    private static GroupController Instance;
    public static GroupController GetInstance()
    {
        return Instance;
    }

    public UIPopupList LanguageLoginSelector;

    public SimpleLoginGroup SimpleLoginGroup;
    public LoginRegisterGroup LoginGroup;
    public LoginRegisterGroup RegisterGroup;
    public MainGroup MainContentGroup;

    public PanelLoading Loading;
    public DialogManager GameDialogManager;
    public Leaderboard Leaderboard;

    public PanelProfile MainProfile;
    public PanelChat PanelChat;
    public PanelCreateMatch PanelCreatMatch;
    public PanelContactsList PanelContactsList;

    public GeneralBoard GeneralBoard;
    public GeneralBoard OfflineBoard;
    public SukoduBoard SudokuBoard;

    public PanelSetting Setting;
    public PanelMiniProfile MiniProfile;
    public Shop Shop;
    public DailyMissionPanel MissionPanel;
    public PanelTournament Tournament;
    public PanelHelpContact HelpContact;
    public PanelDebug PanelDebug;
    public Toast Toast;

    /// <summary>
    /// Gold amount waiting to be shown in a reward dialog on the next ShowMainContent;
    /// pendingDialogShow resets it to 0 after showing, so 0 means nothing is pending.
    /// </summary>
    [HideInInspector]
    internal long PendingGoldBonusReward = 0;
    /// <summary>
    /// Set on pause so that only a resume that follows a pause triggers the connection check in
    /// unpauseGame.
    /// </summary>
    bool restoreGameFromPause = false;

    /// <summary>
    /// Counts disconnects since the last successful connect; the OnDisconnected handler uses it to
    /// pick the retry delay and to stop retrying automatically from the third disconnect on.
    /// </summary>
    private int retryCount = 0;
    /// <summary>
    /// Holds the realtimeSinceStartup of the last accepted invite. -30 lets the first invite
    /// through the 30 s cooldown.
    /// </summary>
    private float timeToInvite = -30;

    /// <summary>
    /// Panels are initialised before ShowSimpleLogin hides or shows them, and Instance is assigned
    /// here so GetInstance works for other components from their Start methods onward.
    /// </summary>
    private void Awake()
    {
        Application.targetFrameRate = 30;
        Instance = this;

        MainProfile.Init();
        GameDialogManager.Init();
        Toast.Init();
        PanelDebug.Init();

        // The debug panel is initialised either way but stays active only when Logger.DEBUG is
        // set.
        if (!Logger.DEBUG)
        {
            PanelDebug.gameObject.SetActive(false);
        }
        GameDialogManager.gameObject.SetActive(true);

        ShowSimpleLogin();
    }

    /// <summary>
    /// Reads the selected item's data, which LanguagePopUpList sets to a Language value, falling
    /// back to English when the item has no data; the choice is stored as an int under PreferLang,
    /// where LanguagePopUpList reads it on the next start.
    /// </summary>
    public void OnLanguageChange()
    {
        object data = LanguageLoginSelector.data;
        Localization.language = data != null ? ((Language)data).ToString() : Language.English.ToString();
        PlayerPrefs.SetInt("PreferLang", (int)(data != null ? data : (int)Language.English));
    }

    void Start()
    {
        // The fetch runs as a coroutine on Root; the Firebase handlers registered next fire
        // whenever a token or push message arrives, independent of the connection state.
        Root.RootStartCoroutine(fetchIp());

        FirebaseMessaging.TokenReceived += OnTokenReceived;
        FirebaseMessaging.MessageReceived += OnMessageReceived;
    }

    /// <summary>
    /// Posts a form to HostInfo.LIST_URL and expects JSON with a code and a Data array of servers.
    /// An HTTP error, a code other than 200 or an empty or missing Data array each go straight to
    /// initNetwork with HostInfo left as it was. Otherwise the first server's ip, ip-v6 and port
    /// overwrite HostInfo, and a non-zero isMaintenance shows a dialog whose Ok reruns this
    /// coroutine instead of connecting.
    /// </summary>
    IEnumerator fetchIp()
    {
        // Loading stays visible until the maintenance branch or initNetwork's connect callback
        // hides it.
        Loading.Show();

        string uri = HostInfo.LIST_URL;
        WWWForm form = new WWWForm();
        form.AddField("secret", "YOUR_SECRET");

        WWW www = new WWW(uri, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Logger.Error("Get ip fail: " + www.error);
            initNetwork();
            yield break;
        }

        JSONNode res = JSON.Parse(www.text);
        if (res["code"].AsInt != 200)
        {
            initNetwork();
            yield break;
        }

        JSONArray arr = res["Data"].AsArray;
        if (arr == null || arr.Count == 0)
        {
            initNetwork();
            yield break;
        }

        JSONClass server = arr[0].AsObject;
        // maintenanceEstimateMs is in milliseconds and is converted to minutes only for the dialog
        // text.
        bool maintain = server["isMaintenance"].AsInt != 0;
        int mTime = server["maintenanceEstimateMs"].AsInt;

        HostInfo.HOST = server["ip"];
        HostInfo.HOST_V6 = server["ip-v6"];
        HostInfo.PORT = server["port"].AsInt;

        // Maintenance blocks the connection entirely; the player can only keep retrying the fetch
        // through the dialog.
        if (maintain)
        {
            Loading.Hide();
            DialogManager.Instance.Dialog1Btn.Show("maintain", string.Format(Localization.Get("maintain_message_data"), NumberUtil.FormatTimeMsToMinute(mTime)), "Ok", () =>
            {
                Root.RootStartCoroutine(fetchIp());
            });
        } else
        {
            initNetwork();
        }
    }

    /// <summary>
    /// Saves the Firebase token in Constants.FIRE_BASE_TOKEN before calling
    /// PanelSetting.RegisterPushToken, then subscribes this device to the news topic.
    /// </summary>
    public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        Constants.FIRE_BASE_TOKEN = token.Token;
        PanelSetting.RegisterPushToken();

        FirebaseMessaging.Subscribe("news");
    }

    public void OnPlayerLogin()
    {
        Root.RootStartCoroutine(postLogin());
    }

    /// <summary>
    /// Waits one frame, then starts MiniProfile's CCU loading, registers the push token again and
    /// initialises the shop. If the current server config reports maintenance, a dialog explains it
    /// and Ok logs the player out. One second later a first login opens the help contact panel
    /// once.
    /// </summary>
    IEnumerator postLogin()
    {
        yield return 0;

        MiniProfile.StartLoadCCU();
        PanelSetting.RegisterPushToken();

        Shop.Initialize();

        // CurrentConfig may be null at this point, in which case the maintenance check is skipped.
        if (ServerConfig.CurrentConfig != null && ServerConfig.CurrentConfig.IsMaintenance)
        {
            DialogManager.Instance.Dialog1Btn.Show("maintain", string.Format(Localization.Get("maintain_message_data"), NumberUtil.FormatTimeMsToMinute(ServerConfig.CurrentConfig.MaintainEstimateMs)), "Ok", () =>
            {
                Logout();
            });
        }

        yield return new WaitForSeconds(1f);
        if (Constants.IsFirstLogin)
        {
            // The flag is cleared before the panel opens, so the help panel appears only on the
            // first login.
            Constants.IsFirstLogin = false;
            HelpContact.Show();
        }
    }

    /// <summary>
    /// Only logs the push: a one-line summary of the message fields, the sender when non-empty and
    /// every data key/value pair; nothing is shown to the player.
    /// </summary>
    public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        Logger.Log(string.Format("Push: {0} ## {1} ## {2} ## {3} ## {4} ## {5} ## {6} ## {7}",
            e.Message.CollapseKey, e.Message.From, e.Message.MessageId, e.Message.MessageType, e.Message.Notification, e.Message.Priority, e.Message.RawData, e.Message.To));
        if (e.Message.From.Length > 0)
            Logger.Log("from: " + e.Message.From);
        if (e.Message.Data.Count > 0)
        {
            Logger.Log("data:");
            foreach (KeyValuePair<string, string> iter in e.Message.Data)
            {
                Logger.Log("  " + iter.Key + ": " + iter.Value);
            }
        }
    }

    /// <summary>
    /// Pausing stops MiniProfile's CCU loading; a resume after a pause shows Loading and checks the
    /// socket a frame later in unpauseGame.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            restoreGameFromPause = true;
            MiniProfile.StopLoadCCU();
        } else if (restoreGameFromPause)
        {
            restoreGameFromPause = false;
            Loading.Show();
            Root.RootStartCoroutine(unpauseGame());
        }
    }

    /// <summary>
    /// If the socket dropped during the pause, retryCount is set to 0 before Disconnect, so a
    /// disconnect handler from initNetwork that fires then starts again with the short first retry.
    /// If still connected, the contacts animation and CCU loading resume. Loading is hidden in both
    /// cases.
    /// </summary>
    IEnumerator unpauseGame()
    {
        yield return 0;

        NetworkService ns = NetworkService.GetInstance();
        if (!ns.IsConnected())
        {
            retryCount = 0;
            Logger.Log("Disconnected: NetworkService !IsConnected after resume");
            ns.Disconnect();
        } else
        {
            PanelContactsList.ResetAnim();
            MiniProfile.StartLoadCCU();
        }

        Loading.Hide();
    }

    /// <summary>
    /// Sets up PanelChat for one conversation and opens it. gameMode raises it above the game
    /// panel; otherwise it uses normal depth. All properties are assigned before Show,
    /// JoinChatGroup and LoadChatList, which run in that order.
    /// </summary>
    public void ShowPanelChat(bool isSystemRoom, GameId gameId, string targetUsername, string avatarId, long lastActiveTime, bool gameMode, bool allowReply = true) {
        if (gameMode)
        {
            PanelChat.ToTopOfPanelGame();
        } else
        {
            PanelChat.ToNormalDepth();
        }

        PanelChat.SetAllowReplay(allowReply);
        PanelChat.AvatarId = avatarId;
        PanelChat.TargetUsername = targetUsername;
        PanelChat.LastUserActiveTimeInThisRoom = lastActiveTime;
        PanelChat.GameId = gameId;
        PanelChat.IsSystemRoom = isSystemRoom;

        PanelChat.Show();
        PanelChat.JoinChatGroup();
        PanelChat.LoadChatList();
    }

    /// <summary>
    /// Leaves the full login group as the only visible one of the four top-level groups, keeps the
    /// language selector visible and clears the nickname, profile and chat caches.
    /// </summary>
    public void ShowLogin()
    {
        SimpleLoginGroup.Hide();
        LoginGroup.Show();
        RegisterGroup.Hide();
        MainContentGroup.Hide();
        LanguageLoginSelector.gameObject.SetActive(true);

        NicknameUtil.ClearCache();
        ProfileCaches.ClearCache();
        ChatHistoryManager.ClearCache();
    }

    /// <summary>
    /// Start screen after Awake and after every disconnect. Besides switching groups, it closes the
    /// tournament panel, both dialogs, the rematch button and the game-over dialog, and clears the
    /// same three caches as ShowLogin.
    /// </summary>
    public void ShowSimpleLogin()
    {
        LanguageLoginSelector.gameObject.SetActive(true);
        SimpleLoginGroup.Show();
        LoginGroup.Hide();
        RegisterGroup.Hide();
        MainContentGroup.Hide();

        Tournament.Hide();
        DialogManager.Instance.Dialog1Btn.Hide();
        DialogManager.Instance.Dialog2Btns.Hide();
        DialogManager.Instance.RematchBtn.SetActive(false);
        DialogManager.Instance.GameOver.Hide();

        NicknameUtil.ClearCache();
        ProfileCaches.ClearCache();
        ChatHistoryManager.ClearCache();
    }

    /// <summary>
    /// Same switch as ShowLogin, but with the register group visible instead.
    /// </summary>
    public void ShowRegister()
    {
        LanguageLoginSelector.gameObject.SetActive(true);
        SimpleLoginGroup.Hide();
        LoginGroup.Hide();
        RegisterGroup.Show();
        MainContentGroup.Hide();

        NicknameUtil.ClearCache();
        ProfileCaches.ClearCache();
        ChatHistoryManager.ClearCache();
    }

    /// <summary>
    /// Hides the language selector and the login groups and closes the side panels. It asks
    /// GeneralBoard to try a reconnect, reloads contacts and settings, and schedules the gold
    /// reward dialog when one is pending.
    /// </summary>
    public void ShowMainContent()
    {
        LanguageLoginSelector.gameObject.SetActive(false);

        SimpleLoginGroup.Hide();
        LoginGroup.Hide();
        RegisterGroup.Hide();
        MainContentGroup.Show();

        PanelChat.Hide();
        MainProfile.Hide();
        GeneralBoard.TryReconnect();
        Setting.Hide();
        MissionPanel.Hide();
        Shop.Hide();
        Leaderboard.Hide();
        MiniProfile.Show();
        MiniProfile.RecheckDailyMission();
        Tournament.Hide();

        PanelContactsList.Init();
        PanelContactsList.ResetAnim();
        PanelContactsList.ReloadContactsList();

        Setting.LoadSetting();

        // Example: PendingGoldBonusReward = 500 shows a reward dialog with 500 one frame later,
        // then drops back to 0.
        if (PendingGoldBonusReward > 0)
        {
            Root.RootStartCoroutine(pendingDialogShow());
        }
    }

    /// <summary>
    /// Reads PendingGoldBonusReward when it runs, one frame after the call, and zeroes it
    /// afterwards so the same reward is shown only once.
    /// </summary>
    IEnumerator pendingDialogShow()
    {
        yield return 0;
        DialogManager.Instance.Dialog1Btn.Show("reward", string.Format(Localization.Get("reward_message"), PendingGoldBonusReward), "Ok", null);
        PendingGoldBonusReward = 0;
    }

    /// <summary>
    /// Clears the static instance and Constants.LOGIN_ID so later code doesn't use this destroyed
    /// controller or the old login id.
    /// </summary>
    private void OnDestroy()
    {
        Instance = null;
        Constants.LOGIN_ID = null;
    }

    public void Logout()
    {
        if (NetworkService.GetInstance().IsLogin)
        {
            PlayerPrefs.SetInt("@lo_ty", 0);
            PlayerPrefs.Save();

            NetworkService.GetInstance().Logout(null);
            NetworkService.GetInstance().Disconnect();
            Constants.LOGIN_ID = null;
        }
    }

    /// <summary>
    /// Delayed reconnect; initNetwork reinstalls all handlers on the same NetworkService instance.
    /// </summary>
    IEnumerator WaitAndRetry(float second)
    {
        yield return new WaitForSeconds(second);
        initNetwork();
    }

    /// <summary>
    /// Connects to the host stored in HostInfo through the NetworkService singleton. OnDisconnected
    /// is reassigned on every call, so only the latest handler is active. After a successful
    /// connect every push handler is registered, unknown paths go to PublicPushHandler, and
    /// GeneralBoard adds its own callbacks. retryCount is then reset before the login groups are
    /// told the connection is ready.
    /// </summary>
    private void initNetwork()
    {
        Loading.Show();
        Logger.Log("Connecting");
        NetworkService ns = NetworkService.GetInstance();

        // Every disconnect returns to the quick-login screen. Trace: the first disconnect makes
        // retryCount 1 and retries after 0.1 s; the second makes it 2 and retries after 5 s; the
        // third makes it 3 and stops retrying, showing a dialog whose Yes refetches the server
        // list and No quits.
        ns.OnDisconnected = () =>
        {
            ShowSimpleLogin();

            Logger.Log("Disconnected");
            retryCount++;
            if (retryCount < 3)
            {
                Loading.Show();
                Logger.Log("Reconnecting");

                // 0.1 second for wai-fi -> 4G switch
                Root.RootStartCoroutine(WaitAndRetry(retryCount == 1 ? 0.1f : 5f));
            } else
            {
                Logger.Log("Network is too bad");
                Loading.Hide();
                GameDialogManager.Dialog2Btns.Show("disconnected", Localization.Get("connect_retry"), Localization.Get("yes"), Localization.Get("no"),
                    () =>
                    {
                        Loading.Show();
                        Logger.Log("Reconnecting");
                        // Yes restarts from the server-list fetch, so a changed host or
                        // maintenance state is picked up. retryCount keeps its value until a
                        // connect succeeds, so a further disconnect shows this dialog again.
                        Root.RootStartCoroutine(fetchIp());
                    },
                    () =>
                    {
                        Application.Quit();
                    });
            }
        };

        bool preferV6 = false;
        ns.ConnectToConnector((err, code) =>
        {
            // On error only the code is logged; this callback schedules no retry itself.
            Loading.Hide();
            if (err)
            {
                Logger.Log("connect error: " + code);
                return;
            }

            // Direct and group messages go to the same three receivers in the same order; null
            // payloads are dropped.
            ns.SetPushHandler("onDirectMessage", (data) =>
            {
                if (data == null)
                {
                    return;
                }
                PanelChat.OnMessage(data);
                PanelContactsList.OnMessage(data);
                GeneralBoard.OnMessage(data);
            });

            ns.SetPushHandler("onGroupMessage", (data) =>
            {
                if (data == null)
                {
                    return;
                }
                PanelChat.OnMessage(data);
                PanelContactsList.OnMessage(data);
                GeneralBoard.OnMessage(data);
            });

            // Every invitation updates contacts and chat. A popup follows only when invites are
            // allowed and no board, dialog or loading screen is visible. More than 30 s must also
            // have passed since timeToInvite, and the payload must carry roomSetting.
            ns.SetPushHandler("onInviteMatch", (data) =>
            {
                if (data == null)
                {
                    return;
                }

                PanelContactsList.OnMatchInvitation(data);
                PanelChat.OnMatchInvitation(data);

                if (Constants.ALLOW_INVITE_GAME && !GeneralBoard.gameObject.activeSelf
                    && !DialogManager.Instance.Dialog1Btn.gameObject.activeSelf && !Loading.gameObject.activeSelf
                    && !DialogManager.Instance.Dialog2Btns.gameObject.activeSelf && Time.realtimeSinceStartup - timeToInvite > 30f
                    && data.HasKey("roomSetting"))
                {
                    string roomId = data["roomId"];
                    RoomSetting roomSetting = new RoomSetting(data["roomSetting"].AsObject);
                    // The cooldown starts before the profile check, so an invite later rejected
                    // for ownership or gold still blocks the next one. Example: an invite at 100 s
                    // sets timeToInvite to 100; another at 125 s fails 125 - 100 > 30 and is
                    // dropped.
                    timeToInvite = Time.realtimeSinceStartup;

                    ProfileCaches.GetMyProfile((me) =>
                    {
                        // The player must not own the room and must hold at least the bet in gold;
                        // an empty nickname for the owner ends the flow without a dialog.
                        if (me != null && !me.Username.Equals(roomSetting.Owner) && me.Gold >= roomSetting.Bet)
                        {
                            NicknameUtil.GetNickname(roomSetting.Owner, (nn) =>
                            {
                                if (string.IsNullOrEmpty(nn))
                                {
                                    return;
                                }
                                DialogManager.Instance.Dialog2Btns.Show(Localization.Get("invite_title"), string.Format(Localization.Get("invite_message"), nn, Constants.GetGameIdString(roomSetting.GameId, roomSetting), roomSetting.Bet),
                                    Localization.Get("yes"), Localization.Get("no"),
                                    () =>
                                    {
                                        // Checked again on Yes, since a game may have started
                                        // while the dialog was open.
                                        if (!GeneralBoard.gameObject.activeSelf)
                                        {
                                            ChatItem.DoJoinGame(roomId, roomSetting);
                                        }
                                    });
                            });
                        }
                    });
                }
            });

            // Same gating as onInviteMatch, but with a 10 s window on the shared timeToInvite. The
            // inviter comes from username instead of the room owner, contacts and chat are not
            // notified, and accepting seats the player through GeneralBoard.JoinToSit.
            ns.SetPushHandler("onInviteToJoinRoom", (data) =>
            {
                if (data == null)
                {
                    return;
                }

                if (Constants.ALLOW_INVITE_GAME && !GeneralBoard.gameObject.activeSelf
                    && !DialogManager.Instance.Dialog1Btn.gameObject.activeSelf && !Loading.gameObject.activeSelf
                    && !DialogManager.Instance.Dialog2Btns.gameObject.activeSelf && Time.realtimeSinceStartup - timeToInvite > 10f
                    && data.HasKey("roomSetting"))
                {
                    string username = data["username"];
                    string groupName = data["groupName"];
                    string roomId = data["roomId"];
                    RoomSetting roomSetting = new RoomSetting(data["roomSetting"].AsObject);
                    timeToInvite = Time.realtimeSinceStartup;
                    ProfileCaches.GetMyProfile((me) =>
                    {
                        if (me != null && !me.Username.Equals(username) && me.Gold >= roomSetting.Bet)
                        {
                            NicknameUtil.GetNickname(username, (nn) =>
                            {
                                if (string.IsNullOrEmpty(nn))
                                {
                                    return;
                                }
                                DialogManager.Instance.Dialog2Btns.Show(Localization.Get("invite_title"), string.Format(Localization.Get("invite_message"), nn, Constants.GetGameIdString(roomSetting.GameId, roomSetting), roomSetting.Bet),
                                    Localization.Get("yes"), Localization.Get("no"),
                                    () =>
                                    {
                                        if (!GeneralBoard.gameObject.activeSelf)
                                        {
                                            GeneralBoard.JoinToSit(roomId);
                                        }
                                    });
                            });
                        }
                    });
                }
            });

            ns.SetPushHandler("onUserLeaveChat", (data) =>
            {
                if (data == null)
                {
                    return;
                }
                // time is read with long.Parse, so the payload must carry a numeric time value.
                PanelContactsList.OnPlayerLeaveChat(data["username"], data["groupName"], long.Parse(data["time"]));
            });

            ns.SetPushHandler("onUserJoinChat", (data) =>
            {
                if (data == null)
                {
                    return;
                }
                PanelContactsList.OnPlayerJoinChat(data["username"], data["groupName"], long.Parse(data["time"]));
            });

            // Only a match involving the logged-in user starts the board. Both players' cached
            // profiles are removed so they are fetched fresh, the tournament panel is notified,
            // and GeneralBoard gets the whole payload. Matches between other players are only
            // logged.
            ns.SetPushHandler("onCreateMatch", (data) =>
            {
                if (data != null)
                {
                    string username2 = data["username2"];
                    string username1 = data["username1"];
                    if (ns.Username.Equals(username1) || ns.Username.Equals(username2))
                    {
                        ProfileCaches.RemoveEntry(username1);
                        ProfileCaches.RemoveEntry(username2);
                        Tournament.OnJoinGame();
                        GeneralBoard.StartGame(data);
                    } else
                    {
                        Debug.Log(string.Concat(username1, " vs ", username2));
                    }
                }
            });

            ns.SetPushHandler("onStartMatchFail", (data) =>
            {
                if (data != null)
                {
                    JSONNode code = data["code"];
                    DialogManager.Instance.Dialog1Btn.Show("error", string.Format(Localization.Get("start_match_error"), code), "Ok", null);
                }
            });

            // Gold arrives as a string; a value that doesn't parse as a long is ignored, otherwise
            // the cached profile's gold is updated.
            ns.SetPushHandler("onUpdateMoney", (data) =>
            {
                if (data != null)
                {
                    string username = data["username"];
                    long gold = 0;
                    if (!long.TryParse(data["gold"], out gold))
                    {
                        return;
                    }
                    
                    ProfileCaches.UpdateUserGold(username, gold);
                }
            });

            // Catch-all for paths without a specific handler; it only logs non-null payloads.
            ns.PublicPushHandler = (path, data) =>
            {
                if (data != null)
                {
                    Logger.Log(String.Format(" Unhandled push {0}:\n{1}", path, data));
                }
            };

            GeneralBoard.InitServerCallback(ns);
            Logger.Log("Ready");

            // Reset only after a successful connect, so the next disconnect again starts with the
            // 0.1 s retry.
            retryCount = 0;
            SimpleLoginGroup.OnConnected();
            LoginGroup.OnConnected();
        }, preferV6);
    }

    // Update is called once per frame
    void Update()
    {
        // NetworkService gets its per-frame update only from here.
        NetworkService.GetInstance().Update();
    }

    public void QuitApp()
    {
        Application.Quit();
    }

    /// <summary>
    /// Only shows a two-second toast; the help contact panel itself is opened by postLogin.
    /// </summary>
    public void ShowHelpContact()
    {
        Toast.Show(Localization.Get("comming_soon"), 2f);
    }

    /// <summary>
    /// Offers the share link only when the server config has a share URL; Yes goes through
    /// OpenStoreMission, which also claims the store-visit daily mission.
    /// </summary>
    public void Share()
    {
        if (ServerConfig.CurrentConfig != null && !string.IsNullOrEmpty(ServerConfig.CurrentConfig.ShareUrl))
        {
            GameDialogManager.Dialog2Btns.Show("information", Localization.Get("share_message"), Localization.Get("yes"), Localization.Get("no"), () =>
            {
                OpenStoreMission();
            });
        } else
        {
            Toast.Show(Localization.Get("comming_soon"), 2f);
        }
    }

    /// <summary>
    /// Same flow as Share, using the fanpage URL and OpenFanPageMission.
    /// </summary>
    public void Fanpage()
    {
        if (ServerConfig.CurrentConfig != null && !string.IsNullOrEmpty(ServerConfig.CurrentConfig.FanpageUrl))
        {
            GameDialogManager.Dialog2Btns.Show("information", Localization.Get("fanpage_message"), Localization.Get("yes"), Localization.Get("no"), () =>
            {
                OpenFanPageMission();
            });
        } else
        {
            Toast.Show(Localization.Get("comming_soon"), 2f);
        }
    }

    /// <summary>
    /// The URL check is repeated because this method is also public on its own. The mission claim
    /// is sent without waiting for a reply before the URL opens.
    /// </summary>
    public void OpenFanPageMission()
    {
        if (ServerConfig.CurrentConfig != null && !string.IsNullOrEmpty(ServerConfig.CurrentConfig.FanpageUrl))
        {
            NetworkService.GetInstance().ClaimDailyMission(DailyMission.VisitFanpage, null);
            Application.OpenURL(ServerConfig.CurrentConfig.FanpageUrl);
        } else
        {
            Toast.Show(Localization.Get("comming_soon"), 2f);
        }
    }

    public void OpenStoreMission()
    {
        if (ServerConfig.CurrentConfig != null && !string.IsNullOrEmpty(ServerConfig.CurrentConfig.ShareUrl))
        {
            NetworkService.GetInstance().ClaimDailyMission(DailyMission.VisitStore, null);
            Application.OpenURL(ServerConfig.CurrentConfig.ShareUrl);
        }
        else
        {
            Toast.Show(Localization.Get("comming_soon"), 2f);
        }
    }

    public void OpenHomePageMission()
    {
        if (ServerConfig.CurrentConfig != null && !string.IsNullOrEmpty(ServerConfig.CurrentConfig.HomeUrl))
        {
            NetworkService.GetInstance().ClaimDailyMission(DailyMission.VisitHomePage, null);
            Application.OpenURL(ServerConfig.CurrentConfig.HomeUrl);
        }
        else
        {
            Toast.Show(Localization.Get("comming_soon"), 2f);
        }
    }

    /// <summary>
    /// Opens the shop on the next frame through a Root coroutine.
    /// </summary>
    public void OpenShopOrMission()
    {
        Root.RootStartCoroutine(toShopOrMission());
    }

    IEnumerator toShopOrMission()
    {
        yield return 0;
        Shop.Show();
    }
}
