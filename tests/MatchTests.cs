/*
 * Plays online matches through a World: alice uses the scene's boards, panels and dialogs, while
 * bob and carol call NetworkService directly. Bob's pushes are logged in arrival order, and Got
 * and Last count and read that log. Waits go through world.Until with a condition, and Tap and
 * BobMoves each wait for exactly one more relayed move, so every step is confirmed before the
 * next. Play sets up a started match through the create panel and an invitation. Dispose clears
 * the static BOT_MODE flag before it disposes the world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using Xunit;

/// <summary>
/// Online matches between the scene's client (alice, who creates the room and moves first) and a
/// plain client (bob, who joins it), against the stand-in server.
/// </summary>
public class MatchTests : IDisposable
{
    const string LOBBY = "lobby_chess";
    readonly World world = new World();
    /// <summary>
    /// The log is never cleared during a test, so counts are cumulative: after a rematch,
    /// onMatchStart reaches 2 rather than 1 again.
    /// </summary>
    readonly List<(string route, JSONNode data)> bobGot = new List<(string, JSONNode)>();
    NetworkService me, bob;
    /// <summary>
    /// Read from bob's invitation in Play, then used by AssertGameOver and the claim and payment
    /// tests to check money.
    /// </summary>
    long bet;

    public void Dispose()
    {
        // BOT_MODE is static, so it is reset here to keep one test's setting out of the next.
        Constants.BOT_MODE = false;
        world.Dispose();
    }

    /// <summary>Alice logs in on the scene; bob, a plain client, logs in and records his pushes.</summary>
    void AliceAndBob()
    {
        world.LogIn("alice");
        me = NetworkService.GetInstance();
        bob = world.Other("bob");
        // The handler is set right after bob logs in, so only pushes from this point on are
        // logged.
        bob.PublicPushHandler = (route, data) => bobGot.Add((route, data));
    }

    /// <summary>
    /// Bob joins the lobby's chat, alice creates a room of the game in the lobby with the panel,
    /// bob joins it from the invitation and both are ready; returns when the game has started.
    /// </summary>
    GeneralBoard Play(GameId game, bool bot = false, bool hideCaptured = false)
    {
        AliceAndBob();
        // Stays null until the join callback runs; Until waits for true, which needs a callback
        // without an error.
        bool? joined = null;
        bob.JoinChatGroup(LOBBY, (err, code) => joined = !err);
        world.Until(() => joined == true);
        var create = world.Game.PanelCreatMatch;
        create.Show(LOBBY, game);
        // CreateMatch is only called once the panel's bet and time labels have text.
        world.Until(() => create.BetLb.text != "" && create.TimeLb.text != "");
        create.HidePieceCb.value = hideCaptured;
        create.CreateMatch();
        world.Until(() => Got("onInviteMatch") == 1);
        // The bet arrives as text in the invitation's room setting and is parsed here.
        bet = long.Parse(Last("onInviteMatch")["roomSetting"]["bet"]);
        bob.JoinRoom(LOBBY, Last("onInviteMatch")["roomId"]);
        world.Until(() => Got("onCreateMatch") == 1);
        // Set after bob has joined but before he readies, so the flag is on when the match starts.
        Constants.BOT_MODE = bot;
        bob.ClientReady();
        world.Until(() => Got("onMatchStart") == 1);
        return world.Game.GeneralBoard;
    }

    /// <summary>Alice logs in; bob creates a chess room in the lobby and carol joins it.</summary>
    (NetworkService carol, string roomId) BobsRoomWithCarol()
    {
        AliceAndBob();
        var carol = world.Other("carol");
        string roomId = null;
        bob.CreateRoom(LOBBY, GameId.CHESS, 10, 60, 600, true, false, false, false, (err, code, id) => roomId = id);
        world.Until(() => roomId != null);
        carol.JoinRoom(LOBBY, roomId);
        world.Until(() => Got("onCreateMatch") == 1);
        return (carol, roomId);
    }

    int Got(string route)
    {
        return bobGot.Count(p => p.route == route);
    }

    JSONNode Last(string route)
    {
        // Enumerable.Last throws InvalidOperationException when no push of that route was logged,
        // which fails the test.
        return bobGot.Last(p => p.route == route).data;
    }

    /// <summary>Taps on alice's board until the server has relayed her move to bob.</summary>
    void Tap(Action tap)
    {
        // The target is fixed before the first tap. The tap then runs on each poll until bob's log
        // holds exactly one more move, so a tap the board ignores is repeated, and no tap follows
        // once the move has landed.
        int moves = Got("onPlayerMove") + 1;
        world.Until(() =>
        {
            tap();
            return Got("onPlayerMove") == moves;
        });
    }

    /// <summary>Bob's move (or another plain client's), once the server has relayed it to bob.</summary>
    void BobMoves(string command, NetworkService player = null)
    {
        // Any error from the server fails the test inside the callback, with the move and the code
        // in the message.
        int moves = Got("onPlayerMove") + 1;
        (player ?? bob).DoMove(command, (err, code) => Assert.False(err, "move " + command + ": " + code));
        // The wait counts moves in bob's log even when another client, such as carol, makes the
        // move.
        world.Until(() => Got("onPlayerMove") == moves);
    }

    /// <summary>The game-over push, alice's dialog and the bet moved to the winner.</summary>
    void AssertGameOver(int result, GameOverReason reason, bool bobWins)
    {
        world.Until(() => Got("onGameOver") == 1);
        Assert.Equal((result, (int)reason), (Last("onGameOver")["result"].AsInt, Last("onGameOver")["reason"].AsInt));
        var dialog = DialogManager.Instance.GameOver;
        world.Until(() => dialog.gameObject.activeSelf && dialog.Content.text.StartsWith((bobWins ? "bob" : "alice") + " wins"));
        // The checks assume 1000 gold each at the start: with a bet of 10 and bob winning, bob
        // holds 1010 and alice 2000 - 1010 = 990.
        long bobGold = bobWins ? 1000 + bet : 1000 - bet;
        Assert.Equal(bobGold, long.Parse(Last("onUpdateMoney")["gold"]));
        Assert.Equal(2000 - bobGold, world.Server.State.FindUser(me.Username).Gold);
    }

    [Fact]
    public void ChessGameEndsByMate()
    {
        var board = Play(GameId.CHESS).ChessBoard;
        // Chess squares are row * 8 + column here: 13 is f2 and 21 is f3, which matches the
        // relayed "f3".
        Tap(() => { board.PieceClicked(13); board.PossibleMoveClicked(21); });
        Assert.Equal("f3", Last("onPlayerMove")["command"].Value);
        (bool, int)? refused = null;
        // An illegal move comes back with err set and code 400 and is not relayed, so bob still
        // plays e5 next.
        bob.DoMove("Ke7", (err, code) => refused = (err, code));
        world.Until(() => refused != null);
        Assert.Equal((true, 400), refused);
        BobMoves("e5");
        // 14 is g2 and 30 is g4; Qh4 then mates, so result 1 stands for bob's win.
        Tap(() => { board.PieceClicked(14); board.PossibleMoveClicked(30); });
        BobMoves("Qh4");
        AssertGameOver(1, GameOverReason.ByCheckMate, true);
        Assert.Equal(1, world.Server.State.FindUser("bob").Stats["chessWin"]);
    }

    [Fact]
    public void ChineseChessGameEndsByMate()
    {
        var board = Play(GameId.CHINESE_CHESS).CChessBoard;
        // Screen index = y * 9 + x, red's home row at y = 0: the cannon goes to (2, 9) and mates.
        Tap(() => { board.PieceClicked(19); board.PossibleMoveClicked(37); });
        // 19 and 37 are (1,2) and (1,4); the relayed command is in the engine's own form.
        Assert.Equal("33956", Last("onPlayerMove")["command"].Value);
        BobMoves("17203");
        Tap(() => { board.PieceClicked(37); board.PossibleMoveClicked(38); });
        BobMoves("18232");
        // After (1,4) to (2,4), the move from 38 to 83, which is (2,9), mates, and result -1
        // stands for alice's win.
        Tap(() => { board.PieceClicked(38); board.PossibleMoveClicked(83); });
        AssertGameOver(-1, GameOverReason.ByCheckMate, false);
    }

    [Fact]
    public void CaroGameEndsByFiveInARow()
    {
        var board = Play(GameId.CARO).CaroBoard;
        for (int x = 5; x < 10; x++)
        {
            // The board index of (x, 9) is turned into the cell position that ReportBoardClick
            // takes; each tap clicks that cell twice.
            var cell = board.GetPositionFromIndex(board.GetIndex(x, 9));
            Tap(() => { board.ReportBoardClick(cell); board.ReportBoardClick(cell); });
            Assert.Equal(x + " 9", Last("onPlayerMove")["command"].Value);
            // Bob answers on row 10 only for x up to 8, since alice's fifth stone at (9, 9) ends
            // the game.
            if (x < 9) BobMoves(x + " 10");
        }
        // A five in a row ends the game with reason Normal, and alice's dialog calls it game over.
        AssertGameOver(-1, GameOverReason.Normal, false);
        Assert.Contains("alice wins (game over)", DialogManager.Instance.GameOver.Content.text);
    }

    [Fact]
    public void RefusedClaimThenAcceptedClaimEndsGameAndRematchStartsNext()
    {
        var board = Play(GameId.CHESS);
        var dialogs = DialogManager.Instance;
        // A refused draw claim only changes alice's dialog text, and the game goes on.
        board.ClaimDraw();
        world.Until(() => Got("onPlayerClaim") == 1 && dialogs.Dialog1Btn.Content.text == "Claim sent");
        Assert.Equal((int)Claim.CLAIM_DRAW, Last("onPlayerClaim")["claim"].AsInt);
        bob.RefuseClaim();
        world.Until(() => dialogs.Dialog1Btn.Content.text == "bob refused.");

        // Bob's win claim opens a two-button dialog for alice; accepting it ends the game and
        // moves the bet to bob.
        bob.DoClaim(Claim.CLAIM_WIN);
        world.Until(() => dialogs.Dialog2Btns.gameObject.activeSelf && dialogs.Dialog2Btns.Content.text == "bob claims a win. Accept?");
        dialogs.Dialog2Btns.OkClick();
        world.Until(() => dialogs.GameOver.gameObject.activeSelf && dialogs.GameOver.Content.text.StartsWith("bob claimed a win"));
        Assert.Equal("bob", Last("onGameOverByClaim")["username"].Value);
        Assert.Equal(1000 + bet, world.Server.State.FindUser("bob").Gold);

        dialogs.GameOver.RematchClick();
        // The rematch needs alice's click, bob's rematch and his ready; both rematch requests
        // reach bob, hence the count of 2.
        bob.ReMatch();
        bob.ClientReady();
        world.Until(() => Got("onMatchStart") == 2);
        // The new start carries win2 as "1" after bob's claimed win.
        Assert.Equal("1", Last("onMatchStart")["win2"].Value);
        Assert.Equal(2, Got("onPlayerReMatch"));
        // A new game allows a new claim, once alice's board has it.
        world.Until(() =>
        {
            // ClaimDraw is repeated until bob has seen a second claim.
            board.ClaimDraw();
            return Got("onPlayerClaim") == 2;
        });
    }

    [Fact]
    public void InvitationFromTheLobbyJoinsTheRoom()
    {
        AliceAndBob();
        world.Game.ShowPanelChat(true, GameId.CHESS, LOBBY, "0", -1, false);
        // The chat panel is hidden only after loading has ended.
        world.Until(() => !world.Game.Loading.gameObject.activeSelf);
        world.Game.PanelChat.Hide();
        bob.CreateRoom(LOBBY, GameId.CHESS, 10, 60, 600, true, false, false, false, (err, code, id) => { });
        var dialog = DialogManager.Instance.Dialog2Btns;
        // Bob's new room reaches alice as an invitation dialog, and OK joins her to it.
        world.Until(() => dialog.gameObject.activeSelf);
        dialog.OkClick();
        world.Until(() => Got("onCreateMatch") == 1 && world.Game.GeneralBoard.gameObject.activeSelf);
    }

    [Fact]
    public void LeavingMidGameLosesByQuit()
    {
        var board = Play(GameId.CARO);
        // Hiding the board mid-game leaves the match, and bob gets result 1 with reason ByQuitGame
        // together with the bet.
        board.Hide();
        world.Until(() => Got("onPlayerLeaveMatch") == 1 && !board.gameObject.activeSelf);
        Assert.Equal(1, Last("onGameOver")["result"].AsInt);
        Assert.Equal((int)GameOverReason.ByQuitGame, Last("onGameOver")["reason"].AsInt);
        Assert.Equal(me.Username, Last("onPlayerLeaveMatch")["username"].Value);
        Assert.Equal(1000 + bet, long.Parse(Last("onUpdateMoney")["gold"]));
    }

    [Fact]
    public void LoserWhoCannotPayTerminatesMatch()
    {
        Play(GameId.CHESS);
        // Bob has only 50 gold when he leaves: alice gains those 50 to reach 1000 + 50 = 1050, and
        // bob ends at 0 rather than below it.
        world.Server.State.FindUser("bob").Gold = 50;
        bob.LeaveMatch();
        var dialog = DialogManager.Instance.Dialog1Btn;
        world.Until(() => dialog.gameObject.activeSelf && dialog.Content.text == "bob cannot pay (50 gold for a " + bet + " bet); the match ends.");
        Assert.Equal(1050, world.Server.State.FindUser(me.Username).Gold);
        Assert.Equal(0, world.Server.State.FindUser("bob").Gold);
    }

    [Fact]
    public void TournamentTicketThenFindingAnOpponentOpensTheBoard()
    {
        AliceAndBob();
        // Bob buys his ticket through the network, while alice buys hers through the tournament
        // panel and its confirmation dialog.
        bob.BuyTournamentTicket((err, code) => { });
        var tournament = world.Game.Tournament;
        tournament.Show();
        world.Until(() => tournament.JoinBuyBtn.gameObject.activeSelf);
        tournament.JoinBuyCancel();
        world.Until(() => DialogManager.Instance.Dialog2Btns.gameObject.activeSelf);
        DialogManager.Instance.Dialog2Btns.OkClick();
        long price = ServerConfig.CurrentConfig.TournamentTicketPrice;
        // Alice's gold label drops by the ticket price, and the join button turns into cancel
        // join.
        world.Until(() => world.Game.MiniProfile.LbGold.text == (1000 - price) + " Gold" && tournament.JoinBuyLb.text == Localization.Get("tournament_cancel_join"));
        JSONNode state = null;
        me.GetMatchMakingState((err, code, data) => state = data);
        world.Until(() => state != null);
        // Matchmaking shows alice as finding in the lobby; bob's FindOpponent then pairs them into
        // a room with a tournament id.
        Assert.Equal((1, LOBBY), (state["finding"].AsInt, state["groupName"].Value));

        bob.FindOpponent(LOBBY, true);
        world.Until(() => world.Game.GeneralBoard.gameObject.activeSelf && !string.IsNullOrEmpty(world.Game.GeneralBoard.RoomSetting.TournamentId));
    }

    [Fact]
    public void BotModePlaysTheBoardsOwnSide()
    {
        Play(GameId.CHESS, bot: true);
        // With BOT_MODE on, alice's first move arrives without a tap; after bob's Nc6, the count
        // reaches 3 only if alice answers on her own.
        world.Until(() => Got("onPlayerMove") == 1);
        BobMoves("Nc6");
        world.Until(() => Got("onPlayerMove") == 3);
    }

    /// <summary>Deals mysterious chess's face-down pieces unshuffled: each is the xiangqi piece of its square.</summary>
    class NoShuffle : Random
    {
        /// <summary>
        /// Returns the top of the range, so Next(5) gives 4; only this overload is replaced.
        /// </summary>
        public override int Next(int maxValue) => maxValue - 1;
    }

    /// <summary>A point of the mysterious chess board: y * 9 + x, red's home row at y = 0.</summary>
    static int Sq(int x, int y) => y * 9 + x;

    static string SpriteAt(MChessBoard board, int index)
    {
        // The result is empty when no piece stands on the point and holds two names when two
        // pieces do.
        return string.Join(" ", board.ActivePieces.GetComponentsInChildren<MChessPiece>().Where(p => p.Index == index).Select(p => p.Sprite.spriteName));
    }

    /// <summary>The captured trays, red then black.</summary>
    static string Trays(MChessBoard board)
    {
        var trays = board.CapturedRedGrid.GetComponentsInChildren<MChessPiece>().Concat(board.CapturedBlackGrid.GetComponentsInChildren<MChessPiece>());
        return string.Join(" ", trays.Select(p => p.Sprite.spriteName));
    }

    /// <summary>Every piece on its point, the trays and the last move's marker.</summary>
    static string Shown(MChessBoard board)
    {
        var pieces = board.ActivePieces.GetComponentsInChildren<MChessPiece>().OrderBy(p => p.Index).Select(p => p.Index + p.Sprite.spriteName);
        // Used to compare the board before and after a restart, including the position of the
        // last-move marker.
        return string.Join(" ", pieces) + " | " + Trays(board) + " | " + board.CurrentMove.transform.localPosition;
    }

    /// <summary>
    /// Mysterious chess with no shuffle: alice's face-down cannon advances, bob's pawn steps, and
    /// the cannon jumps to take a face-down pawn.
    /// </summary>
    MChessBoard CannonTakesAPawn(bool hideCaptured = false)
    {
        // Installed on the server before the match is created, so the deal uses it.
        world.Server.Matches.Random = new NoShuffle();
        var board = Play(GameId.MYSTERIOUS_CHESS, hideCaptured: hideCaptured).MChessBoard;
        // Screen indices are y * 9 + x, while bob's commands name points as two digits, x then y.
        Tap(() => { board.PieceClicked(Sq(7, 2)); board.PossibleMoveClicked(Sq(7, 6)); });
        BobMoves("move 06 05");
        Tap(() => { board.PieceClicked(Sq(7, 6)); board.PossibleMoveClicked(Sq(4, 6)); });
        return board;
    }

    [Fact]
    public void MysteriousChessRevealsReachBothPlayersAndTheGameEndsByMate()
    {
        var board = CannonTakesAPawn();
        BobMoves("move 05 04");
        Tap(() => { board.PieceClicked(Sq(1, 2)); board.PossibleMoveClicked(Sq(1, 5)); });
        BobMoves("move 04 03");
        // By now bob's pawn has taken alice's red pawn on (0,3), so each tray holds one pawn.
        world.Until(() => SpriteAt(board, Sq(0, 3)) == "BlackPawn" && Trays(board) == "RedPawn BlackPawn");
        Assert.Equal(("RedCannon", "RedCannon", "EmptyRed"), (SpriteAt(board, Sq(4, 6)), SpriteAt(board, Sq(1, 5)), SpriteAt(board, Sq(1, 0))));
        Tap(() => { board.PieceClicked(Sq(1, 5)); board.PossibleMoveClicked(Sq(4, 5)); });
        // Bob hears alice's reveals under her name and his own without one: the pieces that moved, then what they took.
        var pushes = bobGot.Where(p => p.route == "onEnginePush").Select(p => (p.data.HasKey("username") ? p.data["username"].Value : "") + " " + p.data["data"].Value);
        Assert.Equal(new[] { me.Username + " C76", " p05", me.Username + " p-46", me.Username + " C15", " P-03" }, pushes);
        // Alice's cannon move to (4,5) mates, so the result is -1.
        AssertGameOver(-1, GameOverReason.ByCheckMate, false);
    }

    [Fact]
    public void HiddenCaptureShowsOnlyToTheCapturer()
    {
        var board = CannonTakesAPawn(hideCaptured: true);
        world.Until(() => Trays(board) == "BlackPawn");
        // With hidden captures, bob gets no push for the cannon's capture, only the two reveals.
        Assert.Equal(new[] { "C76", "p05" }, bobGot.Where(p => p.route == "onEnginePush").Select(p => p.data["data"].Value));
        string eaten = null;
        // Bob can still ask the engine with "eaten 1", which answers "m".
        bob.SendCommand("eaten 1", (err, code, data) => eaten = data["data"]);
        world.Until(() => eaten != null);
        Assert.Equal("m", eaten);
    }

    [Fact]
    public void ViewerSeesTheMovesAndTheResult()
    {
        var carol = BobsRoomWithCarol().carol;
        bob.ClientReady();
        carol.ClientReady();
        world.Until(() => Got("onMatchStart") == 1);
        BobMoves("f3");

        world.Game.ShowPanelChat(true, GameId.CHESS, LOBBY, "0", -1, false);
        world.Game.PanelChat.LoadListOfMatches();
        ChatItem card = null;
        // Polls the list until a card with its playing marker shown appears.
        world.Until(() => (card = world.Game.PanelChat.GetComponentsInChildren<ChatItem>().FirstOrDefault(c => c.PlayingMatch.activeSelf)) != null);
        card.BtnViewClick();
        var board = world.Game.GeneralBoard;
        Func<int, bool> taken = square => board.ChessBoard.ActivePieces.GetComponentsInChildren<ChessPiece>().Any(p => p.Index == square);
        // Alice joins as a viewer and sees f3 already played: square 21 is filled and square 13 is
        // empty.
        world.Until(() => board.IsViewer && taken(21) && !taken(13));
        BobMoves("e5", carol);
        // Carol's e5 moves her pawn from square 52 to square 36.
        world.Until(() => taken(36) && !taken(52));
        BobMoves("g4");
        BobMoves("Qh4", carol);
        var dialog = DialogManager.Instance.Dialog1Btn;
        // Qh4 mates, and the viewer gets the one-button dialog that names carol as the winner.
        world.Until(() => dialog.gameObject.activeSelf && dialog.Content.text.StartsWith("carol wins (checkmate)"));
    }

    [Fact]
    public void RestartMidGameComesBackToTheSamePosition()
    {
        var board = CannonTakesAPawn();
        BobMoves("move 05 04");
        world.Until(() => Trays(board) == "BlackPawn" && board.CurrentMove.transform.localPosition.Equals(board.GetPositionFromIndex(Sq(0, 4))));
        // The snapshot is taken once bob's move is shown, with the marker on (0,4).
        string before = Shown(board);

        world.Restart();
        // Bob is told that alice disconnected from the match.
        world.Until(() => Got("onPlayerDisconnectFromMatch") == 1);
        Assert.Equal(me.Username, Last("onPlayerDisconnectFromMatch")["username"].Value);
        // The board is read again after the restart instead of reusing the old reference.
        board = world.Game.GeneralBoard.MChessBoard;
        world.Until(() => board.gameObject.activeInHierarchy && Shown(board) == before);
        Tap(() => { board.PieceClicked(Sq(1, 2)); board.PossibleMoveClicked(Sq(1, 5)); });
        // The cannon on (1,2) had not moved before the restart, and it still reveals on its first
        // move afterwards.
        Assert.Equal("C15", Last("onEnginePush")["data"].Value);
    }

    [Fact]
    public void RunningOutOfTimeLosesTheGame()
    {
        AliceAndBob();
        string roomId = null;
        // Alice joins bob's Caro room, and only bob readies; the wait below ends when bob runs out
        // of time.
        bob.CreateRoom(LOBBY, GameId.CARO, 10, 1, 2, true, false, false, false, (err, code, id) => roomId = id);
        world.Until(() => roomId != null);
        me.JoinRoom(LOBBY, roomId);
        world.Until(() => Got("onCreateMatch") == 1);
        bob.ClientReady();
        world.Until(() => Got("onMatchTimeOut") == 1);
        Assert.Equal("bob", Last("onMatchTimeOut")["username"].Value);
        var dialog = DialogManager.Instance.GameOver;
        world.Until(() => dialog.gameObject.activeSelf && dialog.Content.text == "bob ran out of time");
        // Bob loses 10 gold to alice, which leaves 990 and 1010 from 1000 each.
        Assert.Equal(990, long.Parse(Last("onUpdateMoney")["gold"]));
        Assert.Equal(1010, world.Server.State.FindUser(me.Username).Gold);
    }

    [Fact]
    public void StandingUpWatchesAndSittingDownPlaysAgain()
    {
        var board = Play(GameId.CHESS);
        // Standing up mid-game ends the game with ByQuitGame and turns alice into a viewer.
        board.Player1.StandUp();
        world.Until(() => Got("onPlayerStandUp") == 1 && board.IsViewer && !board.Player1.HasPlayer);
        Assert.Equal((int)GameOverReason.ByQuitGame, Last("onGameOver")["reason"].AsInt);
        board.Player1.SitDown();
        world.Until(() => Got("onPlayerSitDown") == 1);
        bob.ClientReady();
        world.Until(() => Got("onMatchStart") == 2 && !board.IsViewer && board.Player1.Username == me.Username);
        // After alice sits down again, she is username1 and bob is username2.
        Assert.Equal((me.Username, "bob"), (Last("onMatchStart")["username1"].Value, Last("onMatchStart")["username2"].Value));
        board.Player1.StandUp();
        world.Until(() => Got("onPlayerStandUp") == 2 && !board.Player1.HasPlayer);
        // Bob standing up empties the second seat on alice's board as well.
        bob.StandUp();
        world.Until(() => !board.Player2.HasPlayer);
    }

    [Fact]
    public void InvitationToAFreeSeatSeatsTheInvitee()
    {
        var (carol, roomId) = BobsRoomWithCarol();
        carol.LeaveMatch();
        world.Until(() => Got("onPlayerLeaveMatch") == 1);
        // The client shows one invitation in 10 s.
        world.Until(() => UnityEngine.Time.realtimeSinceStartup > 11, 20);
        // The invitation goes to the friend room of alice and bob and carries the room setting
        // from onCreateMatch.
        bob.InviteToJoinRoom(GameServer.Chat.FriendRoom(me.Username, "bob"), roomId, new RoomSetting(Last("onCreateMatch")["roomSetting"]));
        var dialog = DialogManager.Instance.Dialog2Btns;
        world.Until(() => dialog.gameObject.activeSelf && dialog.Content.text.StartsWith("bob invites you"));
        dialog.OkClick();
        world.Until(() => Got("onPlayerSitDown") == 1);
        bob.ClientReady();
        world.Until(() => Got("onMatchStart") == 1 && !world.Game.GeneralBoard.IsViewer);
        // Bob, who created the room, is username1, and alice, the invitee, is username2.
        Assert.Equal(("bob", me.Username), (Last("onMatchStart")["username1"].Value, Last("onMatchStart")["username2"].Value));
    }
}
