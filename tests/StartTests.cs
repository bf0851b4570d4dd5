/*
 * Exercises start-up through the loaded scene: maintenance from the server list, device and
 * password login with nickname, referrer and captcha checks, profile and language edits, settings,
 * help, the debug log, logout and losing the server. Each case builds a World, calls the same
 * public methods the buttons call and steps real-time frames with World.Until or World.Run. A few
 * cases use the host's text commands or Program.Main itself. Process-wide flags such as
 * Logger.DEBUG, Constants.SOUND and Localization.language are set back by the test that changed
 * them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The start, through the scene the host builds: the public methods its buttons call, frames in
/// real time, against the stand-in server.
/// </summary>
public class StartTests
{
    /// <summary>
    /// Most cases read their outcome from this one-button dialog.
    /// </summary>
    static Dialog1Button Dialog1 => DialogManager.Instance.Dialog1Btn;

    [Fact]
    public void MaintenanceFromTheServerListShowsItsEstimate()
    {
        // The server starts with a 65000 ms maintenance, which the dialog shows as 01:05, one
        // minute and five seconds.
        using (var world = new World(65000))
        {
            // Only the scene is loaded here, because World.Start would also wait for a connection
            // and for the loading screen to close.
            Scene.Load();
            world.Until(() => Dialog1.gameObject.activeSelf);
            Assert.Equal("Maintenance", Dialog1.Title.text);
            Assert.Contains("01:05", Dialog1.Content.text);
        }
    }

    [Fact]
    public void DeviceLoginAsksNicknameAndReferrerThenShowsMainScreen()
    {
        using (var world = new World())
        {
            var bob = world.Other("bob");
            // Bob's nickname becomes Bobby, the referrer name typed below.
            bob.UpdateProfile("Bobby", "", "0", "us", Gender.Male, Language.English, "", null);
            // Host also re-reads GroupController, so world.Game is set here without World.Start.
            Assert.DoesNotContain("! ", world.Host("press SimpleLoginGroup StartGameClick"));
            var login = world.Game.SimpleLoginGroup;
            world.Until(() => login.NicknameGroup.activeInHierarchy);

            world.Command("type NicknameTf");
            login.OkNicknameClick();
            world.Until(() => Dialog1.gameObject.activeSelf);
            Assert.Equal("Nickname needs at least 4 characters", Dialog1.Content.text);
            // A two-letter nickname is refused the same way even with a referrer. The wait for the
            // loading screen lets any round trip finish before the message is checked again.
            login.NicknameTf.value = "al";
            login.RefererTf.value = "Bobby";
            login.OkNicknameClick();
            world.Until(() => !world.Game.Loading.gameObject.activeSelf);
            Assert.Equal("Nickname needs at least 4 characters", Dialog1.Content.text);

            login.NicknameTf.value = "alice";
            login.RefererTf.value = "Bobby";
            login.OkNicknameClick();
            world.Until(() => world.Game.MainContentGroup.gameObject.activeSelf);
            world.Until(() => world.Game.MiniProfile.LbNickname.text == "alice");
            Assert.Equal("1000 Gold", world.Game.MiniProfile.LbGold.text);
            // The online count covers alice and bob. Carol joins while the client is paused, and
            // after the resume the label must reach 3 within 3 s.
            world.Until(() => world.Game.MiniProfile.LbCCU.text.StartsWith("Online: 2"));
            world.Command("pause true");
            world.Other("carol");
            world.Command("pause false");
            world.Until(() => world.Game.MiniProfile.LbCCU.text.StartsWith("Online: 3"), 3);
            // The referrer was typed as bob's nickname Bobby, but the server stores his username,
            // bob.
            Assert.Equal("bob", world.Server.State.Users.Values.Single(u => u.Nickname == "alice").Referer);
        }
    }

    [Fact]
    public void RegisterChecksTheCaptchaAndLoginTheUnknownUserAndPassword()
    {
        using (var world = new World())
        {
            world.Other("bob").UpdateProfile("Bobby", "", "0", "us", Gender.Male, Language.English, "", null);
            world.Start();
            world.Game.SimpleLoginGroup.ToLoginAdvance();
            var loginPanel = world.Game.LoginGroup;
            loginPanel.TfUsername.value = "carol";
            loginPanel.TfPassword.value = "secret";
            loginPanel.OnLoginClick();
            // The login is refused for an unknown username, and the status label carries the
            // reason.
            world.Until(() => loginPanel.Status.text != "");
            Assert.Equal("User not found", loginPanel.Status.text);

            loginPanel.OnRegisterClick();
            var register = world.Game.RegisterGroup;
            register.TfUsername.value = "carol";
            register.TfPassword.value = register.TfRePassword.value = "secret";
            register.TfQuestionAnswer.value = "100000";
            register.OnRegisterClick();
            // The message is already there without a single frame being run.
            Assert.Equal("Wrong answer", register.Status.text);
            register.TfReferer.value = "Bobby";
            // The referrer is added and the same wrong answer is pressed again. The loading wait
            // lets that press settle before the real answer is entered.
            register.OnRegisterClick();
            world.Until(() => !world.Game.Loading.gameObject.activeSelf);

            var q = register.QuestionLb.text.Split(' ');
            // The question reads as five tokens, a op b op c, where each op is + or -. For "3 + 4
            // - 2" this gives 3 + 1 * 4 + -1 * 2 = 5.
            int answer = int.Parse(q[0]) + (q[1] == "+" ? 1 : -1) * int.Parse(q[2]) + (q[3] == "+" ? 1 : -1) * int.Parse(q[4]);
            register.TfQuestionAnswer.value = answer.ToString();
            register.OnRegisterClick();
            world.Until(() => world.Game.MainContentGroup.gameObject.activeSelf);
            // The saved preferences file must not contain the password text.
            Assert.DoesNotContain("secret", System.IO.File.ReadAllText(PlayerPrefs.FilePath));
            // After a restart, the saved login type signs carol in again on its own.
            world.Restart();
            world.Until(() => world.Game.MainContentGroup.gameObject.activeSelf);

            world.Game.Logout();
            world.Until(() => world.Game.SimpleLoginGroup.gameObject.activeSelf && NetworkService.GetInstance().IsConnected());
            world.Game.SimpleLoginGroup.ToLoginAdvance();
            // The username field still holds carol from the first attempt, so only the password is
            // wrong.
            loginPanel.TfPassword.value = "wrong";
            loginPanel.OnLoginClick();
            world.Until(() => loginPanel.Status.text == "Wrong password");
        }
    }

    [Fact]
    public void ProfileEditSavesNicknameAvatarAndFlag()
    {
        using (var world = new World())
        {
            // A flag chosen while the list is still being built is selected once it is built.
            Scene.Load();
            var flags = GroupController.GetInstance().MainProfile.FlagPanel;
            flags.SetSelected("vn");
            world.Until(() => flags.GetItem("vn") != null && flags.GetItem("vn").IsSelected);
            NetworkService.GetInstance().Disconnect();
            EngineLoop.Reset();

            world.Other("bob").UpdateProfile("Bobby", "", "0", "us", Gender.Male, Language.English, "", null);
            world.LogIn("alice");
            var profile = world.Game.MainProfile;
            profile.Show();
            world.Until(() => profile.TfNickname.value == "alice" && !world.Game.Loading.gameObject.activeSelf);

            profile.ShowAvatarPanel();
            world.Until(() => profile.AvatarPanel.Table.transform.childCount == profile.AvatarPanel.NumberOfAvatars);
            // The eighth avatar item, child index 7, is expected to be saved as AvatarId "7".
            profile.AvatarPanel.OnAvatarClick(profile.AvatarPanel.Table.transform.GetChild(7).GetComponent<AvatarItem>());
            profile.AvatarPanel.OkClick();
            profile.ShowFlagPanel();
            world.Until(() => profile.FlagPanel.GetItem("vn") != null);
            profile.FlagPanel.OnFlagClick(profile.FlagPanel.GetItem("vn"));
            profile.FlagPanel.OkClick();
            profile.UpdateProfile();
            // All three edits go up in one UpdateProfile press and are checked against the
            // server's stored user.
            world.Until(() => Dialog1.gameObject.activeSelf);

            Assert.Equal("Profile updated", Dialog1.Content.text);
            var saved = world.Server.State.FindUser(NetworkService.GetInstance().Username);
            Assert.Equal(("7", "vn"), (saved.AvatarId, saved.Nationality));
            Dialog1.OkClick();

            // A refused update is sent again by the next press.
            world.Until(() => !world.Game.Loading.gameObject.activeSelf);
            // Bobby is bob's nickname, so this change is refused.
            profile.TfNickname.value = "Bobby";
            profile.UpdateProfile();
            world.Until(() => Dialog1.gameObject.activeSelf);
            Dialog1.OkClick();
            profile.UpdateProfile();
            world.Until(() => Dialog1.gameObject.activeSelf && !world.Game.Loading.gameObject.activeSelf);
            Assert.Equal("Nickname already taken", Dialog1.Content.text);
            Dialog1.OkClick();

            profile.TfNickname.value = "alice2";
            profile.UpdateProfile();
            // A free nickname is accepted and shows in the mini profile.
            world.Until(() => world.Game.MiniProfile.LbNickname.text == "alice2");
        }
    }

    [Fact]
    public void LanguageChangeIsRememberedAndUsed()
    {
        using (var world = new World())
        {
            world.Start();
            // Both language entries must be listed before one is chosen.
            world.Until(() => world.Game.LanguageLoginSelector.items.Count == 2);
            world.Game.LanguageLoginSelector.value = "Vietnamese";
            world.Game.SimpleLoginGroup.HelpClick();
            // Help's dialog title comes out in Vietnamese right after the switch.
            Assert.Equal("Hướng dẫn", Dialog1.Title.text);
            world.Command("quit");
            PlayerPrefs.Forget();
            Assert.Equal((int)Language.Vietnamese, PlayerPrefs.GetInt("PreferLang", 0));
            // Localization.language is process-wide, so English is put back for the tests that
            // follow.
            Localization.language = "English";
        }
    }

    [Fact]
    public void SettingsAreSavedPerUserAndTurnNotificationsOff()
    {
        using (var world = new World())
        {
            world.LogIn("alice");
            string username = NetworkService.GetInstance().Username;
            // A non-empty push token shows the server holds the device's token before
            // notifications are turned off.
            world.Until(() => world.Server.State.FindUser(username).PushToken != "");
            var setting = world.Game.Setting;
            setting.Show();
            setting.SoundToggle.value = false;
            setting.NotificationToggle.value = false;
            setting.ApplySetting();
            Assert.False(Constants.SOUND);
            Assert.True(AudioListener.pause);
            // Sound is saved per user, under the username followed by SOUND.
            Assert.Equal(0, PlayerPrefs.GetInt(username + "SOUND", 1));
            world.Until(() => world.Server.State.FindUser(username).PushToken == "");
            // Sound is switched back on because Constants.SOUND and AudioListener.pause are
            // process-wide.
            setting.SoundToggle.value = true;
            setting.ApplySetting();
        }
    }

    [Fact]
    public void HelpPagesStepToTheEnd()
    {
        using (var world = new World())
        {
            world.LogIn("alice");
            var help = world.Game.HelpContact;
            help.Show();
            Assert.True(help.Helps[0].activeSelf);
            // Each NextHelp shows the next page and hides the current one. Two more steps from the
            // second page close the panel.
            help.NextHelp();
            Assert.True(help.Helps[1].activeSelf && !help.Helps[0].activeSelf);
            help.NextHelp();
            help.NextHelp();
            Assert.False(help.gameObject.activeSelf);
        }
    }

    [Fact]
    public void DebugConsoleShowsTheLogAndReportsErrors()
    {
        using (var world = new World())
        {
            // DEBUG is turned on before login, and the panel is then expected in the hierarchy. It
            // is turned off at the end because Logger.DEBUG is static.
            Logger.DEBUG = true;
            world.LogIn("alice");
            Assert.True(world.Game.PanelDebug.gameObject.activeInHierarchy);
            Logger.Error("something broke");
            // A logged error reaches the server's ClientLogs as well as the on-screen console.
            world.Until(() => world.Server.Accounts.ClientLogs.Any(l => l["condition"].Value == "something broke"));
            Assert.Contains("something broke", world.Game.PanelDebug.LbContent.text);
            world.Command("press PanelDebug ToggleDebug");
            Assert.False(world.Game.PanelDebug.LbContent.gameObject.activeInHierarchy);
            Logger.DEBUG = false;
        }
    }

    [Fact]
    public void LogoutReturnsToTheStartScreenAndForgetsTheLogin()
    {
        using (var world = new World())
        {
            world.LogIn("alice");
            world.Game.Logout();
            world.Until(() => world.Game.SimpleLoginGroup.gameObject.activeSelf && !world.Game.MainContentGroup.gameObject.activeSelf);
            // The stored @lo_ty value is 0 after logout, and the client reconnects but stays
            // logged out.
            Assert.Equal(0, PlayerPrefs.GetInt("@lo_ty", 1));
            world.Until(() => NetworkService.GetInstance().IsConnected());
            Assert.False(NetworkService.GetInstance().IsLogin);
            // One Escape followed by 2.5 s of frames does not quit, but two in a row do.
            world.Command("key Escape");
            world.Run(2.5f);
            Assert.False(Application.QuitRequested);
            world.Command("key Escape");
            world.Command("key Escape");
            Assert.True(Application.QuitRequested);
        }
    }

    [Fact]
    public void ServerGoneGivesTheReconnectDialogAfterThreeTries()
    {
        using (var world = new World())
        {
            world.LogIn("alice");
            var log = new System.Collections.Generic.List<string>();
            // The threaded log callback records every condition while the server goes away.
            Application.LogCallback record = (condition, stack, type) => log.Add(condition);
            Application.logMessageReceivedThreaded += record;
            // The server is disposed while the client is paused, and for a second the main screen
            // stays up. The loss is noticed on resume, as the logged line shows.
            world.Command("pause true");
            world.Server.Dispose();
            world.Run(1);
            Assert.True(world.Game.MainContentGroup.gameObject.activeSelf);
            world.Command("pause false");
            Assert.Contains("Disconnected: NetworkService !IsConnected after resume", log);
            // Reconnect attempts may take up to 20 s before the two-button Disconnected dialog
            // appears over the simple login.
            world.Until(() => DialogManager.Instance.Dialog2Btns.gameObject.activeSelf, 20);
            Application.logMessageReceivedThreaded -= record;
            Assert.Contains("connect error: 0", log);
            Assert.Equal("Disconnected", DialogManager.Instance.Dialog2Btns.Title.text);
            Assert.True(world.Game.SimpleLoginGroup.gameObject.activeSelf);
            // Both host addresses are emptied before OK is pressed, and the test then waits only
            // for the loading screen to close.
            HostInfo.HOST = HostInfo.HOST_V6 = "";
            DialogManager.Instance.Dialog2Btns.OkClick();
            world.Until(() => !world.Game.Loading.gameObject.activeSelf);
        }
    }
}
