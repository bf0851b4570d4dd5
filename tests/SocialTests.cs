/*
 * Logs the scene client in and checks chat, contacts, leaderboard, missions and shop against the
 * in-process server. Extra plain clients come from World.Other, and World steps their callbacks
 * each frame. Each wait goes through World.Until, so every step is a condition on visible panels
 * or server state rather than a fixed delay.
 */
using System;
using System.Linq;
using SimpleJSON;
using Xunit;

/// <summary>
/// Chat, contacts, leaderboard, missions, tournament and shop: the client's panels (or a second
/// plain client) against the stand-in server.
/// </summary>
public class SocialTests
{
    /// <summary>
    /// Turns a callback-taking call into a blocking one. The callback stores (err, code) and frames
    /// run until it has fired, failing on World.Until's timeout if it never does.
    /// </summary>
    static (bool err, int code) Call(World world, Action<Action<bool, int>> call)
    {
        (bool, int)? result = null;
        call((e, c) => result = (e, c));
        world.Until(() => result != null);
        return result.Value;
    }

    [Fact]
    public void GroupMessageSentFromThePanelReachesAnotherClient()
    {
        using (var world = new World())
        {
            world.LogIn("alice");
            var bob = world.Other("bob");
            JSONNode got = null;
            bob.SetPushHandler("onGroupMessage", m => got = m);
            // Bob joins lobby_caro through the blocking helper, and its error result is not
            // checked here.
            Call(world, cb => bob.JoinChatGroup("lobby_caro", cb));

            var chat = world.Game.PanelChat;
            // A private chat with bob is opened before the lobby, which is the earlier chat the
            // profile check below relies on.
            world.Game.ShowPanelChat(false, GameId.NONE, "bob", "0", -1, false);
            world.Until(() => chat.ChatProfile.LbNickname.text == "bob" && !world.Game.Loading.gameObject.activeSelf);
            world.Game.ShowPanelChat(true, GameId.CARO, "lobby_caro", "", -1, false);
            chat.TfContent.value = "hi bob";
            chat.Send();

            world.Until(() => got != null);
            Assert.Equal("hi bob", got["message"].Value);
            Assert.Equal(NetworkService.GetInstance().Username, got["sender"].Value);
            Assert.Equal("lobby_caro", got["groupName"].Value);

            // A profile update for bob, whose chat was open before, leaves the lobby's header.
            world.Game.Leaderboard.Show();
            // Waiting for both players in the leaderboard gives bob's profile time to arrive
            // before the lobby header is checked.
            world.Until(() => world.Game.Leaderboard.Grid.GetComponentsInChildren<LeaderboardItem>().Length == 2);
            Assert.Equal("Caro", chat.ChatProfile.LbRoomName.text);
            Assert.True(chat.ChatProfile.SystemProfileGroup.activeSelf);

            // A reused item shows its new text, not what an earlier message's builder finished later.
            world.Until(() => chat.GetComponentsInChildren<ChatItem>().Any(i => i.LbContent.text == "hi bob"));
            var item = chat.GetComponentsInChildren<ChatItem>().First(i => i.LbContent.text == "hi bob");
            // carol, the username inside the leaderboard payload, is signed up first.
            world.Other("carol");
            // The JSON-tagged text and a plain one are set back to back on the same item. Half a
            // second of frames gives work started by the first call time to finish, and the label
            // must still hold hello.
            item.SetData("bob", "{JSON}{\"type\":\"leaderboard\",\"gameId\":1,\"leaderboardMode\":0,\"data\":[{\"username\":\"carol\",\"score\":\"5\"}]}", -1, -1);
            item.SetData("bob", "hello", -1, -1);
            world.Run(0.5f);
            Assert.Equal("hello", item.LbContent.text);
        }
    }

    [Fact]
    public void AddingAContactByNicknameShowsThemInTheContactList()
    {
        using (var world = new World())
        {
            world.LogIn("alice");
            world.Other("bob");
            var add = Commands.Find("PanelAddContact").GetComponent<PanelAddContact>();
            add.Show();

            add.TfUsernameOrNickname.value = "bob";
            add.AddContact();

            var list = world.Game.PanelContactsList;
            world.Until(() => list.GetComponentsInChildren<ContactItem>().Any(c => c.LbNickname.text == "bob"));
            Assert.True(list.IsFriend("bob"));

            // The sound counter is read before carol follows, so the assertion demands exactly one
            // new-message sound for her arrival in the list.
            int sounds = Sounds.Instance.NewMessage.PlayCount;
            world.Other("carol").Follow(NetworkService.GetInstance().Username, (e, c) => { });
            world.Until(() => list.GetComponentsInChildren<ContactItem>().Any(c => c.LbNickname.text == "carol"));
            Assert.Equal(sounds + 1, Sounds.Instance.NewMessage.PlayCount);

            // A lobby nobody has written in, opened before a restart, leaves the list whole.
            world.Game.ShowPanelChat(true, GameId.CARO, "lobby_caro", "", -1, false);
            world.Until(() => !world.Game.Loading.gameObject.activeSelf);
            world.Restart();
            // After the restart both the Caro lobby entry and carol must be listed. Intersect
            // counts each name once, so a count of 2 means both are there.
            world.Until(() => world.Game.PanelContactsList.GetComponentsInChildren<ContactItem>().Select(c => c.LbNickname.text).Intersect(new[] { "Caro", "carol" }).Count() == 2);
        }
    }

    [Fact]
    public void WeeklyChessLeaderboardRanksByScore()
    {
        using (var world = new World())
        {
            world.LogIn("alice");
            world.Other("bob");
            world.Other("carol");
            string me = NetworkService.GetInstance().Username;
            // Alice loses, bob wins and carol draws, and the expected scores below put a win at 5,
            // a draw at 2 and a loss at 1.
            world.Server.CountGame(GameId.CHESS, me, GameResult.LOSE);
            world.Server.CountGame(GameId.CHESS, "bob", GameResult.WIN);
            world.Server.CountGame(GameId.CHESS, "carol", GameResult.DRAW);

            var board = world.Game.Leaderboard;
            board.Show();
            // The default view must finish listing three rows before GetTopChessWeek reloads the
            // grid.
            world.Until(() => board.Grid.GetComponentsInChildren<LeaderboardItem>().Length == 3);

            board.GetTopChessWeek();

            string[] values = { "Score: 5", "Score: 2", "Score: 1" };
            // Ranked by score, alice comes third, and the my-rank label must show that through the
            // localized my_rank_data format.
            world.Until(() => board.Grid.GetComponentsInChildren<LeaderboardItem>().Select(i => i.LbValue.text).SequenceEqual(values)
                && board.MyRankLb.text == string.Format(Localization.Get("my_rank_data"), 3));
            Assert.Equal(new[] { "bob", "carol", "alice" }, board.Grid.GetComponentsInChildren<LeaderboardItem>().Select(i => i.LbNickname.text));
            world.Command("key Escape");
            Assert.False(board.gameObject.activeSelf);
        }
    }

    [Fact]
    public void HomePageMissionPaysOnceAndRefusesASecondClaim()
    {
        using (var world = new World())
        {
            world.LogIn("alice");
            var missions = world.Game.MissionPanel;
            missions.Show();
            var home = missions.Items[(int)DailyMission.VisitHomePage];
            world.Until(() => home.ProgressLb.text != "" && !world.Game.Loading.gameObject.activeSelf);
            // The first claim click is expected to bring the mission to Done within 15 s, and the
            // second click to pay.
            home.ClaimRewardClick();
            world.Until(() => home.ProgressLb.text == "Done", 15);

            home.ClaimRewardClick();
            long reward = ServerConfig.CurrentConfig.MissionReward[DailyMission.VisitHomePage];
            // 1000 is the gold a new account shows, so the balance must rise by exactly the
            // configured reward.
            world.Until(() => world.Game.MiniProfile.LbGold.text == (1000 + reward) + " Gold");
            home.ClaimRewardClick();
            // A third claim after payment must be refused through the one-button dialog.
            world.Until(() => DialogManager.Instance.Dialog1Btn.Content.text == "Cannot claim the reward");
        }
    }

    [Fact]
    public void WatchingAnAdPaysItsRewardAndTheShopShowsTheGain()
    {
        using (var world = new World())
        {
            world.LogIn("alice");
            var shop = world.Game.Shop;
            shop.Show();
            world.Until(() => shop.Grid.GetComponentsInChildren<ShopItem>().Any(i => i.IsAds));

            shop.Grid.GetComponentsInChildren<ShopItem>().First(i => i.IsAds).OnItemClick();

            // The ad adds 50 to the starting 1000, and the dialog text is built from the same
            // three numbers via gain_new_money_data.
            world.Until(() => world.Game.MiniProfile.LbGold.text == "1050 Gold");
            Assert.Equal(string.Format(Localization.Get("gain_new_money_data"), 50, 1000, 1050), DialogManager.Instance.Dialog1Btn.Content.text);
        }
    }
}
