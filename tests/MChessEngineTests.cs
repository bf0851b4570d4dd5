/*
 * Drives EngineCoUp through its text command interface, where each point is written as two digits,
 * x then y. DoCommand answers "ok", "error" or data such as a list of "[x,y]-" targets, and each
 * accepted move also reaches the callback. GetState and LoadState turn the whole position, ending
 * in a turn digit, into a string and back.
 */
using System.Collections.Generic;
using MCommon;
using Xunit;

public class MChessEngineTests
{
    // Red king (3,0), red horse (3,2) pinned by the black rook (3,7), red rook (0,8), black king (4,9).
    const string Pinned = "3K5/9/3H5/9/9/9/9/3r5/R8/4k4/ 0";

    static EngineCoUp NewEngine(List<string> moved = null)
    {
        var engine = new EngineCoUp();
        engine.SetCallbackMove((fx, fy, tx, ty) => moved?.Add("" + fx + fy + tx + ty));
        return engine;
    }

    [Fact]
    public void OpeningHas44RedMovesAndTurnsPass()
    {
        var moved = new List<string>();
        var engine = NewEngine(moved);
        Assert.Equal("ok", engine.DoCommand("start"));
        int count = 0;
        // The point is sent as x * 10 + y. Every target ends in '-', so the parts minus one count
        // the moves: "[1,8]-[1,7]-[0,9]-[2,9]-" splits into five parts for four moves, and an
        // empty reply counts zero.
        for (int x = 0; x < 9; x++)
            for (int y = 0; y < 10; y++)
                count += engine.DoCommand("moves " + (x * 10 + y)).Split('-').Length - 1;
        Assert.Equal(44, count);

        Assert.Equal("ok", engine.DoCommand("move 03 04"));
        Assert.Equal("1", engine.DoCommand("turn"));
        // Red moving twice in a row is refused, and the refused move never reaches the callback
        // list.
        Assert.Equal("error", engine.DoCommand("move 23 24"));
        Assert.Equal("ok", engine.DoCommand("move 17 14"));
        Assert.Equal(new[] { "0304", "1714" }, moved);
    }

    [Fact]
    public void CaptureGoesToEatenAndRevealKeepsTheCapturer()
    {
        var engine = NewEngine();
        engine.DoCommand("start");
        Assert.Equal("ok", engine.DoCommand("move 12 19"));
        Assert.Equal("i", engine.DoCommand("eaten"));
        Assert.Equal("D", engine.GetBoard().GetPiece(1, 9).GetPieceId());
        Assert.Equal(31, engine.GetBoard().pieces.Count);

        // Server push "hR19" after the move: the captured face-down piece was a horse and the
        // capturing face-down cannon is really a rook, which now moves as one.
        engine.GetBoard().RemovePieceAtXY(1, 9);
        engine.GetBoard().UpdatePieceById("R", 1, 9);
        Assert.StartsWith("QIFBKBFIQ/9/7D1/M1M1M1M1M/9/9/m1m1m1m1m/1d5d1/9/qRfbkbfiq/", engine.GetState());
        // Black moves, so the piece on (1,9) is red's to move again; its targets run down the file
        // and along the rank, as a rook's do.
        Assert.Equal("ok", engine.DoCommand("move 77 76"));
        Assert.Equal("[1,8]-[1,7]-[0,9]-[2,9]-", engine.DoCommand("moves 19"));
    }

    [Fact]
    public void MoveLeavingOwnKingInCheckIsRefused()
    {
        var engine = NewEngine();
        engine.LoadState(Pinned);
        Assert.Equal("error", engine.DoCommand("move 32 44"));
        Assert.Equal("", engine.DoCommand("moves 32"));
        // A refused move leaves the position string unchanged.
        Assert.Equal(Pinned, engine.GetState());
    }

    [Fact]
    public void FaceDownPieceUncoveringTheRookGivesCheck()
    {
        var engine = NewEngine();
        engine.LoadState("3K5/4R4/9/9/4D4/9/9/9/9/4k4/ 0");
        Assert.False(engine.GetController().InCheck());
        // Moving the piece off the e file opens the rook on (4,1) onto the black king on (4,9).
        Assert.Equal("ok", engine.DoCommand("move 44 34"));
        Assert.True(engine.GetController().InCheck());
    }

    [Fact]
    public void SixthCheckInARowIsRefusedAndNotOffered()
    {
        var engine = NewEngine();
        engine.LoadState(Pinned);
        // The rook alternates between (0,8) and (0,9) while the black king alternates between
        // (4,9) and (4,8), so each of the five red moves checks along the king's rank. The loop
        // ends with the rook on (0,9) and the king on (4,8).
        for (int i = 0; i < 5; i++)
        {
            Assert.Equal("ok", engine.DoCommand(i % 2 == 0 ? "move 08 09" : "move 09 08"));
            Assert.Equal("ok", engine.DoCommand(i % 2 == 0 ? "move 49 48" : "move 48 49"));
        }
        Assert.DoesNotContain("[0,8]", engine.DoCommand("moves 09"));
        // The pinned horse has no legal move in this branch either.
        Assert.Equal("", engine.DoCommand("moves 32"));
        // A refused attempt leaves red to move, so the same move is refused again; a move that
        // gives no check is then accepted.
        Assert.Equal("error", engine.DoCommand("move 09 08"));
        Assert.Equal("error", engine.DoCommand("move 09 08"));
        Assert.Equal("ok", engine.DoCommand("move 09 07"));
    }

    [Fact]
    public void StateRoundTrips()
    {
        var engine = NewEngine();
        engine.DoCommand("start");
        engine.DoCommand("move 12 19");
        engine.DoCommand("move 89 88");
        string state = engine.GetState();
        // After one move by each side, the turn digit is back at 0.
        Assert.Equal("QIFBKBFIQ/9/7D1/M1M1M1M1M/9/9/m1m1m1m1m/1d5d1/8q/qDfbkbfi1/ 0", state);

        var other = NewEngine();
        other.LoadState(state);
        Assert.Equal(state, other.GetState());
        Assert.Equal("ok", other.DoCommand("move 19 39"));
    }
}
