/*
 * Wraps a PosWithRedo position and an IEngineSearch into one game controller that works in screen
 * coordinates: each column x is 0..8, each row y is 0..9, and a square is indexed as x + y*9.
 * makeMove applies a human move, copies pos.squares into the 90-cell board through updateBoard,
 * tells the callback, checks for the end of the game through getResult, and queues thinkingTask on
 * the thread pool when the computer is to move. The worker stores result and resultInMatchId,
 * raises hasResult, and clears thinkingBool last. update() must then be called on the main thread
 * to apply the move through thinkingRes. Each load raises matchId so late workers drop their
 * results, and init() must run before any call that uses search.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace CSharpCChessEngine
{

	/**
	 * This is the core component of the chinese chess robot. Main functions : 1) implement the game rule of Chinese chess and check the legality
	 * of moves; 2) use AI algorithm to search a move as computer.
	 * 
	 * All methods should be called in main thread.
	 */
	public class EngineApi : IEngineApi
	{
        /// <summary>
        /// Runs Util.init and Position.init once, before any EngineApi is built, so their shared
        /// setup precedes every search and position use.
        /// </summary>
        static EngineApi()
        {
            Util.init();
            Position.init();
        }
        
		private IEngineCallBack callBack;
		protected PosWithRedo pos = new PosWithRedo();
		protected IEngineSearch search = null;

		/// <summary>
		/// Start position for newGame and the PGN Fen tag; only setHandicap changes it, and
		/// loadGame with another FEN leaves it alone.
		/// </summary>
		private string currentFen = Position.STARTUP_FEN[0];

		/// <summary>
		/// Last move made, redone or undone, in packed form; it is sent to the callback as a Move.
		/// </summary>
		private int mvLast = 0;

		/// <summary>
		/// 90 cells, 9 per row, filled by updateBoard. getBoard and the callbacks hand out this
		/// same array, so holders see later updates.
		/// </summary>
		private int[] board = new int[9 * 10];
		/// <summary>
		/// One of the GAME_MODE_* codes, kept in 0..4 by setGameMode.
		/// </summary>
		private int gameMode = 0;

		/// <summary>
		/// True from the moment a search or hint is queued until its worker finishes. It is
		/// volatile because the main thread and the pool thread both touch it.
		/// </summary>
		private volatile bool thinkingBool = false;

		/// <summary>
		/// Counts plies since the last capture, and a capture resets it to 0; getResult reports
		/// RESP_DRAW_100 once it passes 100.
		/// </summary>
		private int move100Count = 0;

		/// <summary>
		/// Level 0..9: the computer thinks for (currentLv+1) seconds, and the PGN shows the level
		/// as currentLv+1.
		/// </summary>
		private int currentLv = 0;

		private int matchTime = 3 * 60 * 1000;

		private int searchDepth = 5;

		/// <summary>
		/// Reused by every getPossibleMoves call, which clears it, so a list returned earlier
		/// changes on the next call.
		/// </summary>
		private List<int> possibleMoves = new List<int>(17);

		/// <summary>
		/// Milliseconds left for the computer; each search subtracts its own wall time only while
		/// this is positive, and undoMove adds 3%.
		/// </summary>
		private long remainTime = Int64.MaxValue;

		/* in some animation, we delay thinking */
		private volatile bool delayForAnimation = false;

		/// <summary>
		/// Generation number: each worker gets the value current at queue time and drops its result
		/// if it has changed since.
		/// </summary>
		private volatile int matchId = -1;

		/// <summary>
		/// Set by undoMove when the engine had resigned without mate, so getResult skips the resign
		/// check until thinkingRes clears it.
		/// </summary>
		private bool ignoreResign = false;

		private volatile bool hasResult = false;

		private volatile bool hasHintResult = false;

		/// <summary>
		/// Shared by search and hint workers; thinkingBool lets only one of them run at a time, and
		/// resultInMatchId tags the result.
		/// </summary>
		private volatile int result = 0;
		private volatile int resultInMatchId = 0;

		private int hintMillis = 5 * 1000;

		/// <summary>
		/// Scratch Move reused for every conversion; the Move given to callbacks is this object, so
		/// it changes on later calls.
		/// </summary>
		private Move tempMove = new Move(0);

		/// <summary>
		/// Anything outside 8..14 and 16..22 counts as empty, so 0, 15, negative codes and codes
		/// above 22 all give true.
		/// </summary>
		private static bool isPieceNone(int pc)
		{
			if ((pc < EngineConstant.PIECE_RED_KING) || ((pc > EngineConstant.PIECE_RED_PAWN) && pc < EngineConstant.PIECE_BLACK_KING)
					|| (pc > EngineConstant.PIECE_BLACK_PAWN))
			{
				return true;
			}
			return false;
		}

		protected bool createSearchObject()
		{
			// The search is built over the same pos object, so it sees every move made, undone or
			// loaded here.
			this.search = new Search(pos, 10);
			search.init();
			return true;
		}

		/// <summary>
		/// Stops any running search and drops both search and callback, so init must run again
		/// before search is used.
		/// </summary>
		public void dispose()
		{
			if (this.search != null)
			{
				search.forceStop();
				this.search = null;
			}
			this.setCallBack(null);
		}

		public void enablePonder(bool ponder)
		{
			this.search.enablePonder(ponder);
		}

		public int[] getBoard()
		{
			return this.board;
		}

		public string getFen()
		{
			return pos.toFen();
		}

		public int getGameMode()
		{
			return gameMode;
		}

		public GameState getGameState()
		{
			GameState gameState = new GameState();
			// Copies only the first moveNum entries of mvList; with no moves played, the sequence
			// is empty.
			gameState.movePlayed = pos.moveNum;
			gameState.moveSequence = new int[pos.moveNum];
			for (int i = 0; i < gameState.moveSequence.Length; i++)
			{
				gameState.moveSequence[i] = pos.mvList[i];
			}
			return gameState;
		}

		public string getRawMovesSeq()
		{
			return pos.getRawMovesSeq();
		}

		public string getPgn()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("[Game \"GARLAFEN Chinese Chess\"]\n");
            System.DateTime currentTime = System.DateTime.Now;
			string dateStr = currentTime.ToString("yyyy.MM.dd");
			sb.Append("[Date \"");
			sb.Append(dateStr);
			sb.Append("\"]\n");

			sb.Append("[Red \"");
			// Names the players by mode: in GAME_MODE_RED the player is Red and the computer,
			// labelled with level currentLv+1, is Black; GAME_MODE_BLACK swaps the two, and the
			// other modes use generic Red/Black names.
			if (gameMode == EngineConstant.GAME_MODE_RED)
			{
				sb.Append("Player\"]\n");
			}
			else if (gameMode == EngineConstant.GAME_MODE_BLACK)
			{
				sb.Append("Android ");
				sb.Append(this.currentLv + 1);
				sb.Append("\"]\n");
			}
			else
			{
				sb.Append("Player Red\"]\n");
			}

			sb.Append("[Black \"");
			if (gameMode == EngineConstant.GAME_MODE_RED)
			{
				sb.Append("Android ");
				sb.Append(this.currentLv + 1);
				sb.Append("\"]\n");
			}
			else if (gameMode == EngineConstant.GAME_MODE_BLACK)
			{
				sb.Append("Player\"]\n");
			}
			else
			{
				sb.Append("Player Black\"]\n");
			}

			sb.Append("[Fen \"");
			sb.Append(this.currentFen);
			sb.Append("\"]\n");

			sb.Append(pos.getMovesList());

			return sb.ToString();
		}

		public int getPieceAt(int x, int y)
		{
			// Example: x=3, y=2 gives index 21; an index outside 0..89 yields PIECE_NONE.
			int coord = x + y * 9;
			int pc;
			if (coord > -1 && coord < board.Length)
			{
				pc = board[x + y * 9];
			}
			else
			{
				pc = EngineConstant.PIECE_NONE;
			}

			return pc;
		}

		/* arg is screen coordinate, not core. return type is also screen coordinate */
		public List<int> getPossibleMoves(int src)
		{

			// Splits the screen index into column and row, e.g. src=22 gives fx=4 and fy=2.
			int fx = src % 9;
			int fy = src / 9;

			// Row 0 maps to RANK_BOTTOM, matching the row order that updateBoard writes into
			// board.
			int sq = Position.COORD_XY(fx + Position.FILE_LEFT, Position.RANK_BOTTOM - fy);
			List<int> possibleMvs = pos.getPossibleMove(sq);

			List<int> movesOut = this.possibleMoves;
			movesOut.Clear();

			int size = possibleMvs.Count;

			// Read once before the loop; when it is false, a candidate for which pos.isMoveCheck
			// returns true is dropped.
			bool allowToCheck = pos.isAllowToCheck();
			for (int i = 0; i < size; i++)
			{
				int newMv = possibleMvs[i];

				int dstx = Position.FILE_X(newMv) - Position.FILE_LEFT;
				int dsty = 9 - Position.RANK_Y(newMv) + Position.RANK_TOP;
				int dst = dstx + dsty * 9;

				tempMove.set(fx, fy, dstx, dsty);
				int move = tempMove.getMove();
				// A candidate is kept only if pos.tryMoveIfValid accepts it; its destination is
				// added in screen index form.
				if (pos.tryMoveIfValid(move))
				{
					if (allowToCheck || !pos.isMoveCheck(move))
					{
						movesOut.Add(dst);
					}
				}
			}

			return movesOut;
		}

		private bool getResult()
		{
			return getResult(-1);
		}

		/// <summary>
		/// Checks endings in this order: mate, then engine resignation (unless ignoreResign), then
		/// the 100-ply rule, then 511 plies. A draw offer is only reported and does not end the
		/// game. With no callback nothing is checked and false is returned. A negative response
		/// means the call follows a human move, so a mate is RESP_WIN; otherwise it is RESP_LOSS.
		/// </summary>
		private bool getResult(int response)
		{
			bool over = false;
			if (callBack != null)
			{
				int result = 0;

				if (pos.isMate())
				{
					callBack.reportResponse(response < 0 ? EngineConstant.RESP_WIN : EngineConstant.RESP_LOSS);
					result = response < 0 ? -1 : 1;
					over = true;
				}
				if (!over)
				{
					if (!ignoreResign && search.isEngineResign())
					{
						callBack.reportResponse(EngineConstant.RESP_ENGINE_RESIGN);
						result = -1;
						over = true;
					}
					else if (search.hasDrawOffer())
					{
						callBack.reportResponse(EngineConstant.RESP_DRAW_OFFER);
					}
				}

				if (!over && move100Count > 100)
				{
					callBack.reportResponse(EngineConstant.RESP_DRAW_100);
					result = 0;
					over = true;
				}
				if (!over && pos.moveNum >= 511)
				{
					callBack.reportResponse(EngineConstant.RESP_TOO_MANY_MOVES);
					result = 0;
					over = true;
				}

				if (over)
				{
					// Turns the result into a per-colour value: -1 means Red won, 1 means Black
					// won, 0 means a draw. Example: in GAME_MODE_BLACK the computer plays Red, so
					// a human mate gives -1, which becomes 1. In two-player modes the side to move
					// at mate is the loser.
					if (result != 0)
					{
						if (!isBothPlayerHuman())
						{
							if (result == -1)
							{
								if (gameMode == EngineConstant.GAME_MODE_RED)
								{
									result = -1;
								}
								else
								{
									result = 1;
								}
							}
							else
							{
								if (gameMode == EngineConstant.GAME_MODE_RED)
								{
									result = 1;
								}
								else
								{
									result = -1;
								}
							}
						}
						else
						{
							if (pos.isRedTurn())
							{
								result = 1;
							}
							else
							{
								result = -1;
							}
						}
					}

					callBack.reportGameOver(result);

					return true;
				}
				// The move's response is reported only when the game goes on; once the game is
				// over, only the ending is sent.
				if (response >= 0)
				{
					callBack.reportResponse(response);
				}
			}
			return over;
		}

		public bool inCheck()
		{
			return pos.inCheck();
		}

		private void hintThinking(Object threadContext)
		{
			int move = 0;
			try
			{
				// Any exception leaves move at 0, and that value is still stored and later passed
				// through pos.legalMove.
				move = search.suggestMove(hintMillis);
			}
			catch (Exception)
			{
			}

			// A load or new game since this hint was asked has its own search: leave it the state.
			if ((int)threadContext != matchId)
			{
				return;
			}
			// thinkingBool is cleared after hasHintResult is set, so no other search can start
			// before the result is stored, and update() sees both only when the worker is done.
			this.result = move;
			this.resultInMatchId = (int)threadContext;
			this.hasHintResult = true;
			this.thinkingBool = false;
		}

		/// <summary>
		/// Runs on the main thread from update; a move that pos.legalMove rejects in the current
		/// position is not reported.
		/// </summary>
		private void hintThinkingRes(int move)
		{
			if (pos.legalMove(move))
			{
				if (callBack != null)
				{
					Move m = tempMove;
					m.set(move);
					callBack.reportHintMove(m.fx, m.fy, m.tx, m.ty);
				}
			}
		}

		private void thinkingTask(Object threadContext)
		{
			if (delayForAnimation)
			{
				try
				{
					// Waits 1050 ms so the search starts after the animation; it checks matchId
					// afterwards because a load may happen during the wait.
					Thread.Sleep(1050);
				}
				catch (Exception)
				{
				}
			}
			// A load or new game since this search was queued has started its own.
			if ((int)threadContext != matchId)
			{
				return;
			}
			long THINK_TIME_MIN = 1 * 1000; // 1 sec
			// Example: level 3 gives 4 × 1000 = 4000 ms of thinking time.
			long thinkTimeMillis = (this.currentLv + 1) * THINK_TIME_MIN;

			long timeBegin = 0;
			if (this.remainTime > 0)
			{
				// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds.
				timeBegin = System.DateTime.Now.Ticks / 10000;
			}

			int move = 0;
			try
			{
				move = search.searchMain(searchDepth, (int)thinkTimeMillis);
			}
			catch (Exception)
			{
			}
			// Checked again after the search, because a load during a long search must not let the
			// old result through.
			if ((int)threadContext != matchId)
			{
				return;
			}
			if (this.remainTime > 0)
			{
				this.remainTime -= (System.DateTime.Now.Ticks / 10000 - timeBegin);
			}
			this.resultInMatchId = (int)threadContext;
			this.result = move;
			hasResult = true;
			this.thinkingBool = false;
		}

		/**
		 * used internally by computer only Computer finished thinking, apply result now
		 */
		private void thinkingRes(int mv)
		{
			if (pos.legalMove(mv))
			{
				mvLast = mv;
				pos.makeMoveAndRecord(mv);

				move100Count++;

				int response = pos.inCheck() ? EngineConstant.RESP_CHECK2 : pos.captured() ? EngineConstant.RESP_CAPTURE2
						: EngineConstant.RESP_MOVE2;
				if (pos.captured())
				{
					move100Count = 0;
				}
				updateBoard();

				if (callBack != null)
				{
					Move m = tempMove;
					m.set(mv);
					callBack.updateBoard(pos.moveNum, pos.isRedTurn(), board, m, null, null);
				}
				getResult(response);
			}
			else if (ignoreResign && search.isEngineResign())
			{
				ignoreResign = false;
				int response = pos.inCheck() ? EngineConstant.RESP_CHECK2 : pos.captured() ? EngineConstant.RESP_CAPTURE2
						: EngineConstant.RESP_MOVE2;
				getResult(response);
			}

		}

		public bool init()
		{
			return createSearchObject();
		}

		private bool isComputerTurn()
		{
			if (!isBothPlayerHuman())
			{
				// The computer plays Black in GAME_MODE_RED and Red in GAME_MODE_BLACK; two-player
				// and online modes never give it a turn.
				if ((pos.isRedTurn() && gameMode == EngineConstant.GAME_MODE_BLACK) || (!pos.isRedTurn() && gameMode == EngineConstant.GAME_MODE_RED))
				{
					return true;
				}
			}
			return false;
		}

		private bool isBothPlayerHuman()
		{
			return gameMode == EngineConstant.GAME_MODE_2P || gameMode == EngineConstant.GAME_MODE_ONLINE_BLACK || gameMode == EngineConstant.GAME_MODE_ONLINE_RED;
		}

		public bool isHumanToMove()
		{
			if (this.isBothPlayerHuman())
			{
				// In online modes only the local side may move: Red in ONLINE_RED, Black in
				// ONLINE_BLACK.
				if (gameMode == EngineConstant.GAME_MODE_2P ||
						(pos.isRedTurn() && gameMode == EngineConstant.GAME_MODE_ONLINE_RED)
						|| (!pos.isRedTurn() && gameMode == EngineConstant.GAME_MODE_ONLINE_BLACK))
				{
					return true;
				}
				return false;
			}
			else
			{
				return !this.isComputerTurn();
			}
		}

		public bool isRedTurn()
		{
			return this.pos.isRedTurn();
		}

		public bool isOnlineMode()
		{
			return gameMode == EngineConstant.GAME_MODE_ONLINE_RED || gameMode == EngineConstant.GAME_MODE_ONLINE_BLACK;
		}

		public bool isPieceSameSideWithPlayer(int pc)
		{
			// Compares the piece with the side to move, not with gameMode; codes outside both
			// colour ranges give false.
			if (pc >= EngineConstant.PIECE_RED_KING && pc <= EngineConstant.PIECE_RED_PAWN)
			{
				if (pos.isRedTurn())
				{
					return true;
				}
				return false;
			}
			else if (pc >= EngineConstant.PIECE_BLACK_KING && pc <= EngineConstant.PIECE_BLACK_PAWN)
			{
				if (pos.isRedTurn())
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public bool isThinking()
		{
			return thinkingBool;
		}

		public bool isValidMove(int move)
		{
			// Bounds are checked through Move.isValid before legality, so out-of-board coordinates
			// never reach pos.legalMove.
			this.tempMove.set(move);
			if (!this.tempMove.isValid())
			{
				return false;
			}
			return pos.legalMove(move);
		}

		public bool isValidMove(int fx, int fy, int tx, int ty)
		{
			tempMove.set(fx, fy, tx, ty);
			if (!this.tempMove.isValid())
			{
				return false;
			}
			return pos.legalMove(tempMove.getMove());
		}

		public void loadGame(string fen)
		{
			try
			{
				// Stops a search still running, so it does not go on over the new position.
				stopMove();
				pos.fromFen(fen);
				mvLast = 0;
				this.move100Count = 0;
				search.refresh();
				updateBoard();
				remainTime = matchTime;
				// Invalidates the stopped search's result, and clears thinkingBool so a new search
				// can start at once.
				matchId++;
				thinkingBool = false;
				if (callBack != null)
				{
					// A move number of -1 tells the callback this is a fresh load, not a move.
					callBack.updateBoard(-1, pos.isRedTurn(), board, null, null, null);
				}
				if (isComputerTurn())
				{
					thinking();
				}
			}
			catch (Exception e)
			{
				// On any failure the game is reset to the currentFen start position.
				Console.WriteLine(e.ToString());
				newGame();
			}
		}

		/// <summary>
		/// Same steps as loadGame, but without exception handling, and it reports pos.moveNum
		/// instead of -1.
		/// </summary>
		public void loadPgnGame(string pgn)
		{
			stopMove();
			pos.fromPgn(pgn);
			mvLast = 0;
			this.move100Count = 0;
			search.refresh();
			updateBoard();
			remainTime = matchTime;
			matchId++;
			thinkingBool = false;
			if (callBack != null)
			{
				callBack.updateBoard(pos.moveNum, pos.isRedTurn(), board, null, null, null);
			}
			if (isComputerTurn())
			{
				thinking();
			}
		}

		/// <summary>
		/// Human move path: it uses the RESP_* codes without 2, and makeMoveAndRecord empties the
		/// redo list. A search starts only if getResult finds the game still going and the computer
		/// is to move.
		/// </summary>
		public void makeMove(int mv)
		{

			tempMove.set(mv);
			if (!tempMove.isValid() || !pos.legalMove(mv))
			{
				return;
			}

			if (!pos.makeMoveAndRecord(mv))
			{
				if (callBack != null)
				{
					callBack.reportResponse(EngineConstant.RESP_ILLEGAL);
				}
				return;
			}

			updateBoard();

			this.move100Count++;

			bool isCapture = pos.captured();
			int response = pos.inCheck() ? EngineConstant.RESP_CHECK : (isCapture ? EngineConstant.RESP_CAPTURE
					: EngineConstant.RESP_MOVE);

			if (isCapture)
			{
				this.move100Count = 0;
			}

			mvLast = mv;
			if (callBack != null)
			{
				tempMove.set(this.mvLast);
				callBack.updateBoard(pos.moveNum, pos.isRedTurn(), board, tempMove, null, null);
				callBack.reportResponse(response);
			}

			if (!getResult())
			{
				if (isComputerTurn())
				{
					thinking();
				}
			}

		}

		public int getMoveNumber()
		{
			return pos.moveNum;
		}

		public void makeMove(int fx, int fy, int tx, int ty)
		{
			tempMove.set(fx, fy, tx, ty);
			makeMove(tempMove.getMove());
		}

		public void newGame()
		{
			this.loadGame(currentFen);
		}

		public void redoMove()
		{
			// Blocked while a worker runs and in online modes. Against the computer it redoes two
			// plies, so the human is to move again.
			if (thinkingBool || isOnlineMode())
			{
				return;
			}

			redoOneMove();
			if (gameMode != EngineConstant.GAME_MODE_2P && isComputerTurn())
			{
				redoOneMove();
			}
		}

		private void redoOneMove()
		{
			if (!thinkingBool)
			{
				if (!pos.redoAndRecord())
				{
					return;
				}
				if (pos.moveNum > 0)
				{
					// With moves left, mvLast is the newest one; with none, it is 0.
					mvLast = pos.mvList[pos.moveNum - 1];
				}
				else
				{
					mvLast = 0;
				}

				updateBoard();
				if (callBack != null)
				{
					tempMove.set(this.mvLast);
					callBack.updateBoard(pos.moveNum, pos.isRedTurn(), board, null, tempMove, null);
				}
			}
		}


		public bool requestHint(int hintTimeMillis)
		{
			// hintMillis is stored even when the call is refused because a worker is busy.
			hintMillis = hintTimeMillis;
			if (thinkingBool)
			{
				return false;
			}
			thinkingBool = true;
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.hintThinking), this.matchId);
			return true;
		}

		public void setCallBack(IEngineCallBack engineCallBack)
		{
			this.callBack = engineCallBack;
		}

		public void setDelayForAnimation(bool delay)
		{
			this.delayForAnimation = delay;
		}

		public void setGameMode(int mode)
		{
			// Clamped to GAME_MODE_RED..GAME_MODE_ONLINE_BLACK; the computer may begin thinking at
			// once if it is now its turn.
			this.gameMode = Util.MIN_MAX(EngineConstant.GAME_MODE_RED, mode, EngineConstant.GAME_MODE_ONLINE_BLACK);

			if (isComputerTurn())
			{
				thinking();
			}
		}

		public void setHandicap(int handicap)
		{
			// Clamped to the STARTUP_FEN range; it takes effect only at the next newGame.
			int fenIndex = Util.MIN_MAX(0, handicap, Position.STARTUP_FEN.Length - 1);
			currentFen = Position.STARTUP_FEN[fenIndex];
		}

		public void setLv(int lv)
		{
			// Clamped to 0..9; for example level 4 gives 10 minutes and depth 9, and remainTime is
			// reset to the new matchTime.
			int key = Util.MIN_MAX(0, lv, 9);
			switch (key)
			{
			case 0:
				matchTime = 3 * 60 * 1000;
				searchDepth = 5;
				break;
			case 1:
				matchTime = 4 * 60 * 1000;
				searchDepth = 6;
				break;
			case 2:
				matchTime = 6 * 60 * 1000;
				searchDepth = 7;
				break;
			case 3:
				matchTime = 8 * 60 * 1000;
				searchDepth = 8;
				break;
			case 4:
				matchTime = 10 * 60 * 1000;
				searchDepth = 9;
				break;
			case 5:
				matchTime = 12 * 60 * 1000;
				searchDepth = 10;
				break;
			case 6:
				matchTime = 16 * 60 * 1000;
				searchDepth = 11;
				break;
			case 7:
				matchTime = 20 * 60 * 1000;
				searchDepth = 12;
				break;
			case 8:
				matchTime = 30 * 60 * 1000;
				searchDepth = 13;
				break;
			case 9:
				matchTime = 60 * 60 * 1000;
				searchDepth = 14;
				break;
			}
			currentLv = key;
			remainTime = matchTime;
		}

		/// <summary>
		/// Only asks the search to stop; thinkingBool stays true until the worker returns.
		/// </summary>
		public void stopMove()
		{
			if (search != null)
			{
				this.search.forceStop();
			}
		}

		/**
		 * used internally by computer only
		 */
		private void thinking()
		{
			if (thinkingBool) {
				return;
			}

			thinkingBool = true;

			// matchId is boxed at queue time, so the worker compares against the value from when
			// it was queued.
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.thinkingTask), this.matchId);
		}

		public void undoMove()
		{
			if (thinkingBool || isOnlineMode())
			{
				return;
			}

			// Records that a resignation shown before this undo should be ignored, unless the
			// position is mate.
			if (!pos.isMate())
			{
				if (search.isEngineResign())
				{
					ignoreResign = true;
				}
			}

			undoOneMove();

			// increase time due to undo
			remainTime += (remainTime * 3 / 100);

			if (gameMode != EngineConstant.GAME_MODE_2P && isComputerTurn())
			{
				undoOneMove();
			}
		}

		private void undoOneMove()
		{
			if (!thinkingBool)
			{
				if (!pos.undoAndRecord())
				{
					return;
				}

				// After undoAndRecord, mvList[moveNum] still holds the move just taken back.
				mvLast = pos.mvList[pos.moveNum];
				updateBoard();
				if (callBack != null)
				{
					tempMove.set(this.mvLast);
					callBack.updateBoard(pos.moveNum, pos.isRedTurn(), board, null, null, tempMove);
				}
			}
		}

		/**
		 * Update the board rep for UI based on the engine core.
		 */
		private void updateBoard()
		{
			int k = 0;
			// Rows run from RANK_BOTTOM to RANK_TOP, 9 squares each, so board index k equals x +
			// y*9 with row 0 at RANK_BOTTOM.
			for (int j = Position.RANK_BOTTOM; j >= Position.RANK_TOP; j--)
			{
				for (int i = Position.FILE_LEFT; i <= Position.FILE_RIGHT; i++)
				{
					int mv = Position.COORD_XY(i, j);

					int pc = pos.squares[mv];
					if (isPieceNone(pc))
					{
						board[k++] = EngineConstant.PIECE_NONE;
					}
					else
					{
						board[k++] = pc;
					}
				}
			}
		}

		/**
		 * Perform event loop tasks. Usually you should call this method periodically.
		 */
		public void update()
		{
			// Results are applied only after the worker has cleared thinkingBool, so the stored
			// result and its matchId are complete.
			if (thinkingBool)
			{
				// Thread not finish, leave it alone.
				return;
			}

			if (hasResult)
			{
				hasResult = false;
				// A result tagged with an older matchId is discarded, and its flag is still
				// cleared.
				if (this.resultInMatchId == matchId)
				{
					int tempResult = result;
					thinkingRes(tempResult);
				}
			}

			if (hasHintResult)
			{
				hasHintResult = false;
				if (this.resultInMatchId == matchId)
				{
					int tempResult = result;
					hintThinkingRes(tempResult);
				}
			}
		}

		public string ToString()
		{
			return pos.ToString();
		}

	} /* end of class */
} /* end of package */
