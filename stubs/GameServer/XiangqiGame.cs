// Stand-in game server: Chinese chess through the game's engine, CSharpCChessEngine.EngineApi in its two-player mode.
using System.Globalization;
using CSharpCChessEngine;

namespace GameServer
{
	/// <summary>
	/// Moves are the engine's move integer in decimal (Move.getMove: src + dst * 256 on the 16x16 board);
	/// the state is the engine's FEN (getFen / loadGame). The engine reports the end through its callback.
	/// </summary>
	public class XiangqiGame : IGameEngine, IEngineCallBack
	{
		private readonly EngineApi engine = new EngineApi();
		private int lastResponse;
		private string lastMove = "";

		public GameEnd End { get; private set; }

		public XiangqiGame()
		{
			engine.init();
			engine.setGameMode(EngineConstant.GAME_MODE_2P);
			engine.setCallBack(this);
			engine.newGame();
		}

		/// <summary>isValidMove checks the piece's own rules; makeMove also refuses a move that leaves the king in check.</summary>
		public bool Move(string command)
		{
			int move;
			if (End != null || !int.TryParse(command, NumberStyles.None, CultureInfo.InvariantCulture, out move) || !engine.isValidMove(move))
				return false;
			int before = engine.getMoveNumber();
			engine.makeMove(move);
			if (engine.getMoveNumber() == before) return false;
			lastMove = command;
			return true;
		}

		public string State
		{
			get { return engine.getFen(); }
		}

		/// <summary>"lmove": the last move.</summary>
		public string Command(string command)
		{
			return command == "lmove" ? lastMove : null;
		}

		/// <summary>Mate (or no move left) comes after RESP_WIN or RESP_LOSS; the other ends are the move-count draws.</summary>
		void IEngineCallBack.reportGameOver(int result)
		{
			bool mate = lastResponse == EngineConstant.RESP_WIN || lastResponse == EngineConstant.RESP_LOSS;
			End = new GameEnd(result, mate ? GameOverReason.ByCheckMate : GameOverReason.InDraw);
		}

		void IEngineCallBack.reportResponse(int resp)
		{
			lastResponse = resp;
		}

		void IEngineCallBack.reportHintMove(int fx, int fy, int tx, int ty)
		{
		}

		void IEngineCallBack.updateBoard(int moveNum, bool redMove, int[] board, Move lastMove, Move redoMove, Move undoMove)
		{
		}
	}
}
