// Stand-in game server: caro through the game's engine, EldaFen.AIWrapper and its OXGame.
using System.Globalization;
using EldaFen;

namespace GameServer
{
	/// <summary>
	/// Moves are "x y" (0..18, one space); the state is AIWrapper's game code (the moves as "x,y" pairs).
	/// X moves first.
	/// </summary>
	public class CaroGame : IGameEngine
	{
		private readonly AIWrapper engine = new AIWrapper(CaroBoard.NUMBER_OF_ROW, CaroBoard.NUMBER_OF_COLUMN);

		public CaroGame(bool strict5, bool noBlock)
		{
			engine.GetGame().caroStrict5 = strict5;
			engine.GetGame().caroNoBlock = noBlock;
			engine.init();
		}

		public bool Move(string command)
		{
			string[] xy = (command ?? "").Split(' ');
			int x, y;
			if (xy.Length != 2 || !int.TryParse(xy[0], NumberStyles.None, CultureInfo.InvariantCulture, out x)
				|| !int.TryParse(xy[1], NumberStyles.None, CultureInfo.InvariantCulture, out y) || !engine.IsValidMove(x, y))
				return false;
			engine.doMove(x, y);
			return true;
		}

		/// <summary>Five in a row wins; a full board is a draw.</summary>
		public GameEnd End
		{
			get
			{
				OXGame game = engine.GetGame();
				if (!game.finished()) return null;
				if (game.winner() == OXPiece.EMPTY) return new GameEnd(0, GameOverReason.InDraw);
				return new GameEnd(game.winner() == OXPiece.X_Player ? -1 : 1, GameOverReason.Normal);
			}
		}

		public string State
		{
			get { return engine.getGameCode(); }
		}

		/// <summary>"lmove": the last move ("" before the first).</summary>
		public string Command(string command)
		{
			if (command != "lmove") return null;
			OXPoint last = engine.GetGame().lastMove();
			return last.x < 0 ? "" : last.x + " " + last.y;
		}
	}
}
