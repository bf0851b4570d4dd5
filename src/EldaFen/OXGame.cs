/*
 * Keeps the state of a five-in-a-row game on a square board of up to 19 by 19 cells, and gives an
 * abstract base for computer players. OXGame holds the cells, the move history and whose turn it
 * is. start resets it, move places a piece and checks for a line through that piece, and undo
 * takes back the latest move from the history. OXTypes supplies the four scan directions and the
 * switch between players, and OXPoint is a plain coordinate pair. OXMain calls an AIWrapper
 * repeatedly until it reports finished, then passes its game code back to it.
 */
using System;
namespace EldaFen
{
	//============================================================================
	// OXGame
	//============================================================================
	public class OXGame
	{
		private OXPiece _player;
		private int _moveCount;
		private int _boardSize;
		private int _boardVolume;
		private bool _finished;
		private OXPiece _winner;
		
		/// <summary>
		/// Sized for the largest board, but only the top-left boardSize by boardSize block is used;
		/// cell() treats anything beyond it as off-board.
		/// </summary>
		private OXPiece[,] _cell = new OXPiece[OXTypes.MAX_BOARD_WIDTH, OXTypes.MAX_BOARD_HEIGHT]; // # of cell = [0..(boardSize-1)][0..(boardSize-1)]
		                                // store piece type (X or O) of each cell
		private OXPoint[] _move = new OXPoint[OXTypes.MAX_CELLS]; // store history of move
		/// <summary>
		/// Filled by is5inRow when it finds a line; isWinPoint reads it only while a winner is set.
		/// </summary>
		private OXPoint[] _winPoint = new OXPoint[5];

		/// <summary>
		/// caroStrict5 makes a line of six or more not count. caroNoBlock rejects a line whose two
		/// end cells are both non-empty, and a board edge counts as non-empty there.
		/// </summary>
		public Boolean caroStrict5 = false;
		public Boolean caroNoBlock = false;

		public OXGame()
		{
			_moveCount = 0;
			_boardSize = 0;
			_boardVolume = 0;
			_winner = OXPiece.EMPTY;
			// Starts finished, so move() does nothing and returns true until start() is called.
			_finished = true;
		}

		public OXPiece[,] getCells()
		{
			return _cell;
		}

		public OXPiece cell(int x, int y)
		{
			// Returning WRONG off the board also stops the scans in is5inRow, since WRONG never
			// equals a player's piece.
			if (x < 0 || x >= _boardSize || y < 0 || y >= _boardSize) {
				return OXPiece.WRONG;
			}
			return _cell[x, y];
		}

		public void start(int bsize)
		{
			_moveCount = 0;
			// Only the new board region is cleared; X always moves first.
			_boardSize = bsize;
			_boardVolume = bsize * bsize;
			_winner = OXPiece.EMPTY;
			_finished = false;
			
			for (int x = 0; x < bsize; x++) {
				for (int y = 0; y < bsize; y++) {
					_cell[x, y] = OXPiece.EMPTY;
				}
			}
			_player = OXPiece.X_Player;
		}

		// Add a piece to an empty cell. Returns true if the game is over.
		// The caller must check if the cell of (x, y) is empty in advance.
		public bool move(int x, int y)
		{
			if (_finished)
				return true;
			_cell[x, y] = _player;
			// The history index equals the number of moves made, so undo can pop entries in
			// reverse order.
			_move[_moveCount].x = x;
			_move[_moveCount].y = y;
			_moveCount++;
			if (is5inRow(x, y)) {
				_winner = _player;
				_finished = true;
			}
			else if (_moveCount == _boardVolume) {
				_winner = OXPiece.EMPTY;
				_finished = true;
			}
			// The turn passes even on the finishing move, so after a win player() returns the side
			// that did not win.
			_player = OXTypes.OPPONENT(_player);
			return _finished;
		}

		// Undo a move
		public void undo()
		{
			// Reverses move() in the opposite order, and assumes at least one move has been made.
			_player = OXTypes.OPPONENT(_player);
			_moveCount--;
			int x = _move[_moveCount].x;
			int y = _move[_moveCount].y;
			_cell[x, y] = OXPiece.EMPTY;
			_winner = OXPiece.EMPTY;
			_finished = false;
		}

		// Marks if the last move put a piece and finished the game.
		public bool is5inRow(int x, int y)
		{
			OXPiece player = _cell[x, y];
			// The four directions are each scanned forwards and backwards, which covers all eight
			// neighbours.
			for (int dir = 0; dir < 4; dir++) {
				int len1of5, len2of5;  // directions 1 and 2 - forward and backward with same color
				len1of5 = len2of5 = 0;
				int x1 = x + OXTypes.DX[dir];
				int y1 = y + OXTypes.DY[dir];
				while (cell(x1, y1) == player) {
					len1of5++;
					x1 += OXTypes.DX[dir];
					y1 += OXTypes.DY[dir];
				}
				OXPiece block1of5 = cell(x1, y1);
				x1 = x - OXTypes.DX[dir];
				y1 = y - OXTypes.DY[dir];
				while (cell(x1, y1) == player) {
					len2of5++;
					x1 -= OXTypes.DX[dir];
					y1 -= OXTypes.DY[dir];
				}
				OXPiece block2of5 = cell(x1, y1);

				// The count leaves out the placed piece, so 4 means five in a row. With pieces at
				// x=3 to 7 and the new piece at 5, both counts are 2, giving 4.
				int len_of5 = len1of5 + len2of5;
				if ((caroStrict5 && len_of5 == 4) || (!caroStrict5 && len_of5 >= 4)) {
					// not complete if double blocked
					if (!caroNoBlock || block1of5 == OXPiece.EMPTY || block2of5 == OXPiece.EMPTY) {
						// Steps back to the farthest piece and records five cells from there; in a
						// longer line only the first five are stored.
						x1 = x - len2of5 * OXTypes.DX[dir];
						y1 = y - len2of5 * OXTypes.DY[dir];
						for (int i = 0; i < 5; i++) {
							_winPoint[i] = new OXPoint(x1, y1);
							x1 += OXTypes.DX[dir];
							y1 += OXTypes.DY[dir];
						}
						return true;
					}
				}
			}
			return false;
		}

		public bool isWinPoint(int x, int y)
		{
			if (_winner != OXPiece.EMPTY) {
				OXPoint p = new OXPoint(x, y);
				for (int i = 0; i < 5; i++) {
					if (p.IsEqual(_winPoint[i])) {
						return true;
					}
				}
			}
			return false;
		}

		public OXPoint[] GetWinPoints()
		{ return _winPoint;}

		public int moveCount()
		{return _moveCount;}

		public int boardSize()
		{return _boardSize;}

		public OXPoint lastMove()
		{
			// Returns (-1, -1) when no move has been made.
			if (_moveCount > 0 && _moveCount <= _move.Length) {
				return _move[_moveCount - 1];
			}
			var tmp =  new OXPoint();
			tmp.x = -1;
			tmp.y = -1;
			return tmp;
		}

		public OXPoint[] getMoves()
		{ return _move;}

		public OXPiece player()
		{
			return _player;
		}

		public bool finished()
		{
			return _finished;
		}

		public OXPiece winner()
		{
			return _winner;
		}
	}

	//============================================================================
	// OXMain
	//============================================================================
	public class OXMain
	{
		public OXMain() {
		}

		public static void DoTest()
		{
			AIWrapper game = new AIWrapper(19, 19);
			
			game.init();
			const int maxmove = 19 * 19;
			for (int i = 0; i < maxmove; i++) {
				game.forceBrainMove(5, 30);
				if (game.isFinish()) {
					String code = game.getGameCode();
					game.setGameCode(code);
					break;
				}
			}
		}
	}

	//============================================================================
	// OXPlayer (Artificial Intelligence Player)
	//============================================================================
	public abstract class OXPlayer
	{
		//==========================================================================
		// Data members

		// Info fields.
		// - The derived class can raise its own info flags
		//   to explain its decision to the human user.
		public int info_exact5 = 0;
		public int info_renju = 0;
		/// <summary>
		/// Static, so it is shared by every player instance.
		/// </summary>
		public static int info_max_memory = 10000000;
		public int info_timeout_turn = 1000;
		public int info_time_left = 1000000000;

		// Tell the AI player to terminate a thinking (or not).
		public bool terminateAI = false;

		protected System.Random random = new System.Random();
		
		//==========================================================================
		// Functions

		protected OXPlayer() {
		}


		public static void WriteLog(int points, int nSearched, int speed, int depth,
		                     bool debug)
		{
		}
		
		public void think()
		{
		}
		
		public static long getTime()
		{
			// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds.
			return DateTime.UtcNow.Ticks / 10000;
		}
		
		public abstract void start(int size);

		public abstract void move(int x, int y);

		public abstract void yourTurn(out int x, out int y, int depth = 0, int time = 0);

		public abstract void undo();

		public abstract String name();
	}
	
	//============================================================================
	// OXTypes
	//============================================================================
	public class OXTypes
	{
		public const int MAX_BOARD_WIDTH = 19;
		public const int MAX_BOARD_HEIGHT = 19;
		public const int MAX_CELLS = MAX_BOARD_WIDTH * MAX_BOARD_HEIGHT;

		public OXTypes() {
		}
		
		/// <summary>
		/// Horizontal, vertical, down-right diagonal and up-right diagonal.
		/// </summary>
		public static readonly int[] DX = new [] {1, 0, 1, 1};        // direction 1/2 - forward/backward
		public static readonly int[] DY = new [] {0, 1, 1, -1};

		public static OXPiece OPPONENT(OXPiece x)
		{
			// Any input other than X, EMPTY included, maps to X.
			return (x == OXPiece.X_Player ? OXPiece.O_Player : OXPiece.X_Player);
		}
	}
	public struct OXPoint {
		public int x;
		public int y;
		public OXPoint(int _x = 0, int _y = 0)
		{
			x = _x;
			y = _y;
		}
		public bool IsEqual(OXPoint other)
		{
			return (x == other.x && y == other.y);
		}

	};
}
