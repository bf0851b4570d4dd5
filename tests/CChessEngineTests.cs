using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CSharpCChessEngine;
using Xunit;

/// <summary>Drives the Chinese-chess engine through EngineApi as CChessBoard does. Squares are screen
/// indices y * 9 + x with y = 0 on red's home rank.</summary>
public class CChessEngineTests : IEngineCallBack
{
    private readonly IEngineApi engine = new EngineApi();
    private readonly List<int> responses = new List<int>();
    private int? gameOver;
    private int[] hint;

    public CChessEngineTests()
    {
        Assert.True(engine.init());
        engine.setGameMode(2);
        engine.setCallBack(this);
    }

    void IEngineCallBack.reportGameOver(int gameState) { gameOver = gameState; }
    void IEngineCallBack.reportHintMove(int fx, int fy, int tx, int ty) { hint = new[] { fx, fy, tx, ty }; }
    void IEngineCallBack.reportResponse(int resp) { responses.Add(resp); }
    void IEngineCallBack.updateBoard(int moveNum, bool redMove, int[] board, Move lastMove, Move redoMove, Move undoMove) { }

    private static int Sq(int x, int y) { return y * 9 + x; }

    private void Play(int fx, int fy, int tx, int ty)
    {
        int mv = Move.getMoveInt(fx, fy, tx, ty);
        Assert.True(engine.isValidMove(mv));
        engine.makeMove(mv);
    }

    [Fact]
    public void StartCannonSlidesAndCapturesOverAScreen()
    {
        engine.newGame();
        List<int> moves = engine.getPossibleMoves(Sq(1, 2));
        // Along rank 2 up to the other cannon, back to b1, up to b6, and over the black cannon onto the horse on b9.
        int[] expected = { Sq(0, 2), Sq(2, 2), Sq(3, 2), Sq(4, 2), Sq(5, 2), Sq(6, 2), Sq(1, 1),
                           Sq(1, 3), Sq(1, 4), Sq(1, 5), Sq(1, 6), Sq(1, 9) };
        Assert.Equal(new SortedSet<int>(expected), new SortedSet<int>(moves));
    }

    [Fact]
    public void HorseWithBlockedLegCannotJump()
    {
        engine.newGame();
        // b0's leg towards d1 is c0, where the elephant stands.
        Assert.Equal(new SortedSet<int> { Sq(0, 2), Sq(2, 2) }, new SortedSet<int>(engine.getPossibleMoves(Sq(1, 0))));
        Assert.False(engine.isValidMove(Move.getMoveInt(1, 0, 3, 1)));
    }

    [Fact]
    public void MoveLeavingGeneralsFacingIsRefused()
    {
        // The red horse on e4 is all that stands between the two generals.
        engine.loadGame("4k4/9/9/9/9/4N4/9/9/9/4K4 w - - 0 1");
        Assert.Empty(engine.getPossibleMoves(Sq(4, 4)));
        Play(4, 4, 2, 5);
        Assert.Equal(new List<int> { EngineConstant.RESP_ILLEGAL }, responses);
    }

    [Fact]
    public void MateReportsGameOverForRed()
    {
        engine.loadGame("3k5/1R7/9/9/9/9/9/9/9/R3K4 w - - 0 1");
        Play(0, 0, 0, 9);
        Assert.Equal(-1, gameOver);
    }

    [Fact]
    public void SixthCheckInARowIsNotOffered()
    {
        engine.loadGame("3k5/R8/9/9/9/9/9/9/9/4K4 w - - 0 1");
        for (int i = 0; i < 5; i++)
        {
            // The rook checks from a9 and a8 in turn while the general shuttles between d8 and d9.
            Assert.Contains(Sq(0, 8 + (i + 1) % 2), engine.getPossibleMoves(Sq(0, 8 + i % 2)));
            Play(0, 8 + i % 2, 0, 8 + (i + 1) % 2);
            Play(3, 9 - i % 2, 3, 8 + i % 2);
        }
        List<int> moves = engine.getPossibleMoves(Sq(0, 9));
        Assert.DoesNotContain(Sq(0, 8), moves);
        Assert.Contains(Sq(0, 7), moves);
    }

    [Fact]
    public void LoadingWhileTheComputerThinksStartsAFreshSearch()
    {
        var api = (EngineApi)engine;
        api.setLv(9);
        api.newGame();
        // The computer plays red and starts thinking at once, and again after each load.
        api.setGameMode(EngineConstant.GAME_MODE_BLACK);
        string fen = Position.STARTUP_FEN[0];
        foreach (System.Action load in new System.Action[] { () => api.loadPgnGame("[Fen \"" + fen + "\"]\n"), () => api.loadGame(fen) })
        {
            Thread.Sleep(100);
            load();
            for (int i = 0; i < 30; i++)
            {
                Thread.Sleep(10);
                api.update();
            }
            Assert.True(api.isThinking());
            Assert.Equal(0, api.getMoveNumber());
        }
        api.stopMove();
    }

    [Fact]
    public void HintArrivesThroughUpdateWithinItsTime()
    {
        engine.newGame();
        Stopwatch watch = Stopwatch.StartNew();
        Assert.True(engine.requestHint(300));
        while (hint == null && watch.ElapsedMilliseconds < 5000)
        {
            Thread.Sleep(10);
            engine.update();
        }
        Assert.NotNull(hint);
        Assert.InRange(watch.ElapsedMilliseconds, 0, 1500);
        Assert.Contains(Sq(hint[2], hint[3]), engine.getPossibleMoves(Sq(hint[0], hint[1])));
    }
}
