/*
 * Loads, shows and saves per-user game settings, keeping them in three places: static Constants
 * flags, the toggles on this panel, and PlayerPrefs. Each PlayerPrefs key is the current username
 * followed by the setting name, so every account on a device has its own values. LoadSetting and
 * Show copy stored values into Constants, and Show then copies Constants into the toggles.
 * ApplySetting copies the toggles back, applies audio, saves and re-registers the push token.
 * LoadSetting, Show and ApplySetting do nothing while no username is set.
 */
using System;
using UnityEngine;

public class PanelSetting : MonoBehaviour
{
    public UIToggle SoundToggle;
    public UIToggle BotToggle;
    public UIToggle DebugToggle;
    public UIToggle NotificationToggle;
    public UIToggle TimeFormatToggle;
    public UIToggle AllowInviteToggle;
    public UIGrid TheGrid;

    public void LoadSetting()
    {
        string username = NetworkService.GetInstance().Username;
        if (string.IsNullOrEmpty(username))
        {
            return;
        }

        // Bot mode defaults to off and is forced off unless debug logging is already on; the other
        // flags default to on (stored 1). For username "p1" the sound key is "p1SOUND".
        Constants.BOT_MODE = Logger.DEBUG && PlayerPrefs.GetInt(username + "BOT_MODE", 0) != 0;
        Constants.SOUND = PlayerPrefs.GetInt(username + "SOUND", 1) != 0;
        Constants.NOTIFICATION = PlayerPrefs.GetInt(username + "NOTIFICATION", 1) != 0;
        Constants.TIME_FORMAT_DD_MM_YYYY = PlayerPrefs.GetInt(username + "TIME_FORMAT_DD_MM_YYYY", 1) != 0;
        Constants.ALLOW_INVITE_GAME = PlayerPrefs.GetInt(username + "ALLOW_INVITE_GAME", 1) != 0;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        string username = NetworkService.GetInstance().Username;
        if (string.IsNullOrEmpty(username))
        {
            return;
        }

        gameObject.SetActive(true);
        // Reloads the stored flags only when the username read now differs from the one read a
        // moment earlier.
        if (!username.Equals(NetworkService.GetInstance().Username))
        {
            username = NetworkService.GetInstance().Username;
            Constants.BOT_MODE = Logger.DEBUG && PlayerPrefs.GetInt(username + "BOT_MODE", 0) != 0;
            Constants.SOUND = PlayerPrefs.GetInt(username + "SOUND", 1) != 0;
            Constants.NOTIFICATION = PlayerPrefs.GetInt(username + "NOTIFICATION", 1) != 0;
            Constants.TIME_FORMAT_DD_MM_YYYY = PlayerPrefs.GetInt(username + "TIME_FORMAT_DD_MM_YYYY", 1) != 0;
            Constants.ALLOW_INVITE_GAME = PlayerPrefs.GetInt(username + "ALLOW_INVITE_GAME", 1) != 0;
        }
        DebugToggle.value = Logger.DEBUG;
        BotToggle.value = Constants.BOT_MODE;
        SoundToggle.value = Constants.SOUND;
        NotificationToggle.value = Constants.NOTIFICATION;
        TimeFormatToggle.value = Constants.TIME_FORMAT_DD_MM_YYYY;
        AllowInviteToggle.value = Constants.ALLOW_INVITE_GAME;

        // The debug and bot toggles are visible only in debug mode; the grid is repositioned
        // afterwards so the remaining rows close the gap.
        if (Logger.DEBUG)
        {
            DebugToggle.gameObject.SetActive(true);
            BotToggle.gameObject.SetActive(true);
        }
        else
        {
            DebugToggle.gameObject.SetActive(false);
            BotToggle.gameObject.SetActive(false);
        }
        TheGrid.Reposition();
    }

    /// <summary>
    /// Applies sound at once from the toggle without saving; pausing and setting the volume to zero
    /// together silence the audio.
    /// </summary>
    public void OnSoundSettingChange()
    {
        Constants.SOUND = SoundToggle.value;
        AudioListener.pause = !Constants.SOUND;
        AudioListener.volume = Constants.SOUND ? 1 : 0;
    }

    public void ApplySetting()
    {
        string username = NetworkService.GetInstance().Username;
        if (string.IsNullOrEmpty(username))
        {
            return;
        }

        Logger.DEBUG = DebugToggle.value;
        PanelDebug.Instance.gameObject.SetActive(Logger.DEBUG);
        // Outside debug mode, bot mode keeps its current value, and that value is still saved
        // below.
        if (Logger.DEBUG) Constants.BOT_MODE = BotToggle.value;
        Constants.SOUND = SoundToggle.value;
        Constants.NOTIFICATION = NotificationToggle.value;
        Constants.TIME_FORMAT_DD_MM_YYYY = TimeFormatToggle.value;
        Constants.ALLOW_INVITE_GAME = AllowInviteToggle.value;
        AudioListener.pause = !Constants.SOUND;
        AudioListener.volume = Constants.SOUND ? 1 : 0;

        PlayerPrefs.SetInt(username + "BOT_MODE", Constants.BOT_MODE ? 1 : 0);
        PlayerPrefs.SetInt(username + "SOUND", Constants.SOUND ? 1 : 0);
        PlayerPrefs.SetInt(username + "NOTIFICATION", Constants.NOTIFICATION ? 1 : 0);
        PlayerPrefs.SetInt(username + "TIME_FORMAT_DD_MM_YYYY", Constants.TIME_FORMAT_DD_MM_YYYY ? 1 : 0);
        PlayerPrefs.SetInt(username + "ALLOW_INVITE_GAME", Constants.ALLOW_INVITE_GAME ? 1 : 0);
        // Writes the prefs to storage now rather than waiting for the application to quit.
        PlayerPrefs.Save();

        RegisterPushToken();
    }

    public static void RegisterPushToken()
    {
        // Runs only when logged in and a token is known; with notifications off, an empty token is
        // registered in place of the real one, with no result callback.
        if (NetworkService.GetInstance().IsLogin && !string.IsNullOrEmpty(Constants.FIRE_BASE_TOKEN))
        {
            NetworkService.GetInstance().RegisterFireBasePushToken(Constants.NOTIFICATION ? Constants.FIRE_BASE_TOKEN : string.Empty, null);
        }
    }
}
