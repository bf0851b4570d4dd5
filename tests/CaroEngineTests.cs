/*
 * Exercises the Caro engine through AIWrapper on a 19 by 19 board. NewGame sets the strict-five
 * and no-block flags on the game before init, and Play feeds alternate moves and keeps only the
 * last doMove result. The tests check wins under each flag, undo, game-code round trips and the
 * rejection of malformed codes.
 */
using System;
using EldaFen;
using Xunit;

// OXGame's rules and the game code, through AIWrapper as CaroBoard drives it.
public class CaroEngineTests
{
	static AIWrapper NewGame(bool strict5 = false, bool noBlock = false)
	{
		var w = new AIWrapper(19, 19);
		w.GetGame().caroStrict5 = strict5;
		w.GetGame().caroNoBlock = noBlock;
		w.init();
		return w;
	}

	// Plays "x,y" moves in turn (X first); returns what the last doMove said.
	static bool Play(AIWrapper w, string moves)
	{
		bool over = false;
		// Moves are split on single spaces, so a doubled space gives an empty move and int.Parse
		// throws.
		foreach (var m in moves.Split(' ')) {
			var xy = m.Split(',');
			over = w.doMove(int.Parse(xy[0]), int.Parse(xy[1]));
		}
		return over;
	}

	[Fact]
	public void FiveInARowWins()
	{
		var w = NewGame(strict5: true, noBlock: true);
		// X takes the diagonal from 5,5 to 9,9 while O fills the parallel diagonal beside it, so
		// the ninth move is X's fifth stone.
		Assert.True(Play(w, "5,5 5,6 6,6 6,7 7,7 7,8 8,8 8,9 9,9"));
		Assert.Equal(OXPiece.X_Player, w.GetGame().winner());
		Assert.False(w.IsValidMove(10, 10));
		w.GetGame().undo();
		Assert.Equal(OXPiece.EMPTY, w.GetGame().winner());
		Assert.False(Play(w, "10,10"));
	}

	[Theory]
	[InlineData(false, true)]
	[InlineData(true, false)]
	public void SixInARowWinsOnlyWithoutStrict5(bool strict5, bool wins)
	{
		var w = NewGame(strict5: strict5);
		// X fills row 5 from x = 3 to 8, and its last stone at 6,5 closes the gap into six; O's
		// stones on row 10 sit two apart.
		Assert.Equal(wins, Play(w, "3,5 0,10 4,5 2,10 5,5 4,10 7,5 6,10 8,5 8,10 6,5"));
		Assert.Equal(wins, w.isFinish());
	}

	[Theory]
	[InlineData(false, true)]
	[InlineData(true, false)]
	public void FiveClosedAtBothEndsWinsOnlyWithoutNoBlock(bool noBlock, bool wins)
	{
		var w = NewGame(noBlock: noBlock);
		Assert.Equal(wins, Play(w, "3,5 2,5 4,5 8,5 5,5 0,10 6,5 2,10 7,5"));
	}

	[Fact]
	public void GameCodeRoundTrips()
	{
		var w = NewGame();
		Play(w, "9,9 10,10 0,18 18,0 9,10");
		var code = w.getGameCode();

		var restored = NewGame();
		restored.setGameCode(code);
		Assert.Equal(code, restored.getGameCode());
		Assert.Equal(w.GetGame().getCells(), restored.GetGame().getCells());
		Assert.Equal(OXPiece.O_Player, restored.GetGame().player());
		Assert.True(restored.GetGame().lastMove().IsEqual(new OXPoint(9, 10)));
	}

	[Theory]
	[InlineData("9,9 9,9")]
	[InlineData("9,9 19,0")]
	[InlineData("-1,0")]
	[InlineData("9;9")]
	[InlineData("0,5 0,6 1,5 1,6 2,5 2,6 3,5 3,6 4,5 4,6")]
	public void BadGameCodeThrows(string code)
	{
		// The cases are a repeated point, x = 19 off the board, a negative coordinate, a wrong
		// separator, and a move after X's five on row 5.
		Assert.ThrowsAny<Exception>(() => NewGame().setGameCode(code));
	}
}
