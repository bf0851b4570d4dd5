/*
 * Runs the device-id login screen and the first-login nickname step. OnConnected logs in
 * automatically when PlayerPrefs holds the Simple login type. LoginById sends "ms_" plus the
 * device identifier. On success it stores the login type, seeds the caches through
 * initLoggedInData, and opens either the main content or, on a first login, the nickname group.
 * The nickname step can first resolve a referer typed as a nickname and submit it, then updates
 * the nickname. Pressing Escape twice within two seconds quits.
 */
using UnityEngine;
using System;
using System.Collections;
using SimpleJSON;

public class SimpleLoginGroup : MonoBehaviour {
    public UIInput NicknameTf;

    public UIInput RefererTf;

    public UILabel StatusLb;

    public UILabel CopyrightLb;
    public UILabel VersionLb;

    public GameObject StartGameGroup;

    public GameObject NicknameGroup;

    private Coroutine doubleBackToQuitGame;

    public GameObject[] HideInWebGL;

    public UIGrid ButtonsGrid;

    /// <summary>
    /// Counts referer submissions, and Show does not reset it. Attempts run while the count is 0 to
    /// 3; from the fifth click on, the referer is ignored and only the nickname is sent.
    /// </summary>
    private int refererTryCount;

    void Start()
    {
        CopyrightLb.text = string.Format(Localization.Get("copy_right_data"), DateTime.UtcNow.Year);
        VersionLb.text = "v" + Application.version;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        StartGameGroup.SetActive(true);
        NicknameGroup.SetActive(false);
        StatusLb.text = string.Empty;
        // A successful referer submission disables the field, so Show enables it again.
        RefererTf.enabled = true;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        // Only one window runs at a time, and the coroutine itself reads further Escape presses
        // while it runs.
        if (Input.GetKeyDown(KeyCode.Escape))
            if (doubleBackToQuitGame == null)
                doubleBackToQuitGame = Root.RootStartCoroutine(backAgainToQuit());
    }

    /// <summary>
    /// Quits if Escape is pressed again within 2 seconds. Unity runs a coroutine synchronously up to
    /// its first yield, so it waits a frame first: the press that started it is not the second.
    /// </summary>
    IEnumerator backAgainToQuit()
    {
        float totalTime = 2.0f;
        float count = 0;

        yield return 0;
        while (true)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
                break;
            }

            yield return 0;
            // Time is added after each frame's wait, so the window ends once about 2 seconds of
            // frame time have passed.
            count += Time.deltaTime;
            if (count >= totalTime)
            {
                break;
            }
        }
        // Clearing the handle lets the next Escape open a new window.
        doubleBackToQuitGame = null;
    }

    public void OnConnected()
    {
        // The stored login type defaults to 0 when it has never been saved.
        var loginType = (LoginType)PlayerPrefs.GetInt("@lo_ty", 0);
        if (loginType == LoginType.Simple)
        {
            //login with simple guid
            LoginById();
        }
    }

    public void StartGameClick()
    {
        LoginById();
    }

    private void LoginById()
    {
        string baasDeviceId = "ms_" + SystemInfo.deviceUniqueIdentifier;
        PanelLoading.GetInstance().Show();
        NetworkService.GetInstance().LogInByDeviceId(baasDeviceId, (err, code, firstLogin, data) => {
            PanelLoading.GetInstance().Hide();
            if (err)
            {
                // A localized message for the specific code is shown when one exists; otherwise
                // the generic message with the code filled in.
                string errKey = "login_error_" + code;
                if (Localization.Exists(errKey))
                {
                    StatusLb.text = Localization.Get(errKey);
                }
                else
                {
                    StatusLb.text = string.Format(Localization.Get("login_error"), code);
                }
                return;
            }
            Constants.IsFirstLogin = firstLogin;
            // Saving the type lets OnConnected log in without a click on the next start.
            PlayerPrefs.SetInt("@lo_ty", (int)LoginType.Simple);
            PlayerPrefs.Save();
            // The profile is cached before either screen is shown.
            initLoggedInData(data);
            if (firstLogin)
            {
                StartGameGroup.SetActive(false);
                NicknameGroup.SetActive(true);
            }
            else
            {
                GroupController.GetInstance().ShowMainContent();
                LoginRegisterGroup.UpdateUserLanguage();
            }
        });
    }

    private void initLoggedInData(JSONNode data)
    {
        var pData = data["profile"].AsObject;
        // long.Parse needs bonusGold to be an integer string; otherwise it throws before the
        // profile is cached.
        var bonusGold = long.Parse(data["bonusGold"]);
        var config = data["config"].AsObject;
        Constants.LOGIN_ID = data.HasKey("loginId") ? data["loginId"] : null;

        ProfileCaches.AddEntry(new BaasUserData(pData));
        if (bonusGold > 0)
            GroupController.GetInstance().PendingGoldBonusReward += bonusGold;
        if (config != null)
            ServerConfig.CurrentConfig = new ServerConfig(config);

        GroupController.GetInstance().OnPlayerLogin();
    }

    public void ToLoginAdvance()
    {
        GroupController.GetInstance().ShowLogin();
    }

    public void OkNicknameClick()
    {

        var referer = RefererTf.value;
        if (refererTryCount > 3)
            referer = string.Empty;
        if (string.IsNullOrEmpty(referer))
        {
            UpdateNickname();
        } else
        {
            refererTryCount++;
            SubmitRefererFirst(referer);
        }
    }

    private void UpdateNickname()
    {
        string newNickname = NicknameTf.value.Trim();
        // The length is checked after trimming, so "  abc " becomes "abc" with 3 characters and is
        // rejected.
        if (newNickname.Length < 4)
        {
            DialogManager.Instance.Dialog1Btn.Show("error",
                Localization.Get("nickname_short_error"), "Ok", null);
            return;
        }
        PanelLoading.GetInstance().Show();
        ProfileCaches.GetMyProfile((myProfile) => {
            if (myProfile == null)
            {
                PanelLoading.GetInstance().Hide();
                return;
            }
            else
            {
                // The language comes from the login selector, or 0 when it has no data.
                myProfile.Language = (Language?)GroupController.GetInstance().LanguageLoginSelector.data ?? 0;
                // The request resends every profile field, reusing the cached values except for
                // nickname and language, which is why the profile is loaded first.
                NetworkService.GetInstance().UpdateProfile(newNickname, myProfile.Email, myProfile.AvatarId, myProfile.Nationality, myProfile.Gender, myProfile.Language, myProfile.Status, myProfile.BlockChat,
                    (err, code) =>
                    {
                        PanelLoading.GetInstance().Hide();

                        if (err)
                        {
                            // Any error here is reported as the nickname being taken.
                            DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("nickname_exist_error"),
                                "Ok", null);
                        }
                        else
                        {
                            // The cached profile and the nickname map change only after the server
                            // accepts the new nickname.
                            myProfile.Nickname = newNickname;
                            NicknameUtil.UpdateNickname(myProfile.Username, newNickname);
                            GroupController.GetInstance().ShowMainContent();
                        }
                    });
            }
        });
    }

    private void SubmitRefererFirst(string referer)
    {
        PanelLoading.GetInstance().Show();
        // The referer is entered as a nickname and resolved to a username first; a null or empty
        // answer means no such user.
        NicknameUtil.GetUsername(referer, (username) => {
            if (string.IsNullOrEmpty(username))
            {
                PanelLoading.GetInstance().Hide();
                DialogManager.Instance.Dialog1Btn.Show("error",
                    Localization.Get("update_referer_not_exist"),
                    "Ok", null);
            }
            else
            {
                NetworkService.GetInstance().UpdateReferer(username, (err, code) => {
                    if (err)
                    {
                        // Clearing the field means the next OK click skips the referer and goes
                        // straight to the nickname update.
                        RefererTf.value = string.Empty;
                        PanelLoading.GetInstance().Hide();
                        // Code 402 does not stop the flow, which goes on to the nickname update.
                        if (code == 402)
                            UpdateNickname();
                        else
                        {
                            RefererTf.enabled = true;
                            DialogManager.Instance.Dialog1Btn.Show("error",
                                string.Format(Localization.Get("update_referer_error"), code),
                                "Ok", null);
                        }
                    }
                    else
                    {
                        // Disabling and clearing the field keeps the referer from being sent again
                        // while the nickname update continues.
                        RefererTf.enabled = false;
                        RefererTf.value = string.Empty;
                        PanelLoading.GetInstance().Hide();
                        Toast.Instance.Show(Localization.Get("set_referer_success"), 2f);
                        UpdateNickname();
                    }
                });
            }
        });
    }

#region help
    public void HelpClick()
    {
        DialogManager.Instance.Dialog1Btn.Show("help", Localization.Get("help_login"), "Ok", null);
    }
#endregion
}
