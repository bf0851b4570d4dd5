// Stand-in for the gomoku engine's front end: one OXGame, its moves as a game code, and OXBrain for computer moves.
using System;
using System.Globalization;
using System.Text;

namespace EldaFen
{
	public class AIWrapper
	{
		private readonly OXGame game = new OXGame();
		private readonly int size;

		// OXGame boards are square, so only the width is kept.
		public AIWrapper(int width, int height)
		{
			size = width;
		}

		// The caller sets the rule flags on this game; init and setGameCode keep the object.
		public OXGame GetGame()
		{
			return game;
		}

		public void init()
		{
			lock (game) game.start(size);
		}

		public bool isFinish()
		{
			return game.finished();
		}

		public OXPiece getPieceAt(int x, int y)
		{
			return game.cell(x, y);
		}

		public bool IsValidMove(int x, int y)
		{
			return !game.finished() && game.cell(x, y) == OXPiece.EMPTY;
		}

		// Plays for the side to move; returns true when the game is over.
		public bool doMove(int x, int y)
		{
			lock (game) {
				if (!IsValidMove(x, y))
					throw new ArgumentException("Invalid caro move " + x + " " + y);
				return game.move(x, y);
			}
		}

		// Game code: the moves in order, X first, as "x,y" pairs split by spaces ("" = no move yet).
		public string getGameCode()
		{
			lock (game) {
				var sb = new StringBuilder();
				var moves = game.getMoves();
				for (int i = 0; i < game.moveCount(); i++) {
					if (i > 0) sb.Append(' ');
					sb.Append(moves[i].x).Append(',').Append(moves[i].y);
				}
				return sb.ToString();
			}
		}

		// Replays a game code through OXGame.move; throws on bad text, a taken or outside cell, or a move after the end.
		public void setGameCode(string code)
		{
			if (code == null) throw new ArgumentNullException("code");
			lock (game) {
				game.start(size);
				foreach (var m in code.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
					var xy = m.Split(',');
					if (xy.Length != 2) throw new FormatException("Bad caro move: " + m);
					doMove(int.Parse(xy[0], NumberStyles.None, CultureInfo.InvariantCulture),
					       int.Parse(xy[1], NumberStyles.None, CultureInfo.InvariantCulture));
				}
			}
		}

		// Returns {x, y} for the side to move without playing it, or null when the game is over.
		// A fresh brain replays the game, so a search on a worker thread never shares state with the board.
		public int[] getBrainMove(int depth, int timeLimit)
		{
			var brain = new OXBrain();
			lock (game) {
				if (game.finished()) return null;
				brain.info_exact5 = game.caroStrict5 ? 1 : 0;
				brain.noBlock = game.caroNoBlock;
				brain.start(game.boardSize());
				var moves = game.getMoves();
				for (int i = 0; i < game.moveCount(); i++)
					brain.move(moves[i].x, moves[i].y);
			}
			int x, y;
			brain.yourTurn(out x, out y, depth, timeLimit);
			return x < 0 ? null : new[] { x, y };
		}

		public void forceBrainMove(int depth, int timeLimit)
		{
			var m = getBrainMove(depth, timeLimit);
			if (m != null) doMove(m[0], m[1]);
		}
	}
}
