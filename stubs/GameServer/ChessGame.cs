// Stand-in game server: chess through the game's engine, CuckooEngine.ChessController with src's display-less GuiAdapter.
using CuckooEngine;

namespace GameServer
{
	/// <summary>Moves are the text of Game.getLastMoveStr ("e4", "Nxf3", "O-O", "e8=Q"); the state is FEN (Game.getFen).</summary>
	public class ChessGame : IGameEngine
	{
		private readonly ChessController engine = new ChessController(new GuiAdapter());

		public ChessGame()
		{
			engine.reportGameStatus = false;
			engine.newGame(GameMode.P2P, 8, false);
			engine.startGame(null);
		}

		public bool Move(string command)
		{
			return engine.humanMove(command);
		}

		public GameEnd End
		{
			get
			{
				switch (engine.game.getGameState())
				{
					case GameState.ALIVE:
						return null;
					case GameState.WHITE_MATE:
					case GameState.RESIGN_BLACK:
						return new GameEnd(-1, GameOverReason.ByCheckMate);
					case GameState.BLACK_MATE:
					case GameState.RESIGN_WHITE:
						return new GameEnd(1, GameOverReason.ByCheckMate);
					case GameState.WHITE_STALEMATE:
					case GameState.BLACK_STALEMATE:
						return new GameEnd(0, GameOverReason.Stalemate);
					case GameState.DRAW_REP:
						return new GameEnd(0, GameOverReason.ThreefoldRepetition);
					default:
						return new GameEnd(0, GameOverReason.InDraw);
				}
			}
		}

		public string State
		{
			get { return engine.game.getFen(); }
		}

		/// <summary>"lmove": the last move.</summary>
		public string Command(string command)
		{
			return command == "lmove" ? engine.game.getLastMoveStr() ?? "" : null;
		}
	}
}
