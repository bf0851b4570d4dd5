// Stands in for the missing part of the vendored chess engine: the game record and the controller the board drives.
using System;
using System.Collections.Generic;
using System.Threading;

namespace CuckooEngine
{
    /// <summary>The live position, the text of the last move and the result, with the draw rules.</summary>
    public class Game
    {
        internal readonly Position pos;
        internal int plies;
        private readonly List<string> keys = new List<string>();   // positions since the last pawn move or capture
        private string lastMoveStr;
        private GameState state;

        internal Game(Position pos)
        {
            this.pos = pos;
            keys.Add(pos.toFEN(false));
            state = findState();
        }

        public string getLastMoveStr() { return lastMoveStr; }

        public GameState getGameState() { return state; }

        /// <summary>The position as FEN, the state startGame reads back (repetitions before it are not kept).</summary>
        public string getFen() { return pos.toFEN(true); }

        internal void makeMove(int m, string moveStr)
        {
            pos.makeMove(m);
            plies++;
            lastMoveStr = moveStr;
            if (pos.halfMoveClock == 0) keys.Clear();
            keys.Add(pos.toFEN(false));
            state = findState();
        }

        private GameState findState()
        {
            if (pos.legalMoves(new int[256]) == 0)
            {
                if (pos.inCheck()) return pos.whiteMove ? GameState.BLACK_MATE : GameState.WHITE_MATE;
                return pos.whiteMove ? GameState.WHITE_STALEMATE : GameState.BLACK_STALEMATE;
            }
            if (pos.deadPosition()) return GameState.DRAW_NO_MATE;
            if (pos.halfMoveClock >= 100) return GameState.DRAW_50;
            string now = keys[keys.Count - 1];
            return keys.FindAll(k => k == now).Count >= 3 ? GameState.DRAW_REP : GameState.ALIVE;
        }
    }

    /// <summary>
    /// Plays moves for both sides as they are reported (it never moves by itself) and reports
    /// each one to the GUI at once, on the caller's thread. requestHint searches on a worker
    /// thread and hands the move back through gui.runOnUIThread.
    /// </summary>
    public class ChessController
    {
        private static readonly int[] depthByDifficulty = { 1, 3, 4, 5 };

        private readonly GUIInterface gui;
        private GameMode mode = GameMode.P2P;
        private bool active, thinking;
        private int pendingFrom = -1, pendingTo;
        private volatile int generation;   // bumped whenever a running hint search becomes stale

        public Game game;
        public bool reportGameStatus = true;
        public int Difficulty { get; set; }

        public ChessController(GUIInterface gui)
        {
            this.gui = gui;
            game = new Game(Position.fromFEN(Position.START));
        }

        /// <summary>Sets up the start position; nothing can be played until startGame.</summary>
        public void newGame(GameMode mode, int ttLogSize, bool verbose)
        {
            stop();
            this.mode = mode;
            game = new Game(Position.fromFEN(Position.START));
            active = false;
        }

        /// <summary>null or "" starts from the initial position, otherwise from a FEN (Game.getFen); throws FormatException on a bad one.</summary>
        public void startGame(string state)
        {
            Position pos = Position.fromFEN(string.IsNullOrEmpty(state) ? Position.START : state);
            stop();
            game = new Game(pos);
            active = true;
            gui.newGame(Position.copyOf(pos));
            status();
        }

        public void endGame()
        {
            stop();
            active = false;
        }

        public GameMode getGameMode() { return mode; }

        public bool inCheck() { return game.pos.inCheck(); }

        public bool isWhiteMove() { return game.pos.whiteMove; }

        private bool canMove() { return active && game.getGameState() == GameState.ALIVE; }

        /// <summary>The legal moves from sq, one per target square (a promotion is listed once, as a queen).</summary>
        public MoveList getPossibleMoves(int sq)
        {
            MoveList list = MoveList.obtain();
            if (!canMove()) return list;
            int[] legal = new int[256];
            for (int i = 0, n = game.pos.legalMoves(legal); i < n; i++)
            {
                int m = legal[i], promo = m >> 12;
                if ((m & 63) == sq && (promo == 0 || Position.type(promo) == Position.QUEEN))
                    list.add(sq, m >> 6 & 63, promo);
            }
            return list;
        }

        /// <summary>
        /// Plays a tapped move. A pawn reaching the last rank with promoteTo 0 is kept pending, the
        /// GUI is asked for the piece and false is returned; reportPromotePiece finishes it.
        /// </summary>
        public bool humanMove(Move m)
        {
            if (!canMove()) return false;
            int[] legal = new int[256];
            bool promotion = false;
            for (int i = 0, n = game.pos.legalMoves(legal); i < n; i++)
            {
                int l = legal[i];
                if ((l & 63) != m.from || (l >> 6 & 63) != m.to) continue;
                if (l >> 12 == m.promoteTo)
                {
                    doMove(l);
                    return true;
                }
                promotion |= m.promoteTo == 0;
            }
            if (promotion)
            {
                pendingFrom = m.from;
                pendingTo = m.to;
                gui.requestPromotePiece(game.pos.whiteMove);
                return false;
            }
            gui.reportInvalidMove(m);
            return false;
        }

        /// <summary>Plays a move given as getLastMoveStr or the hint writes it (see Position.toSAN).</summary>
        public bool humanMove(string move)
        {
            int m = canMove() && move != null ? game.pos.parseSAN(move) : -1;
            if (m < 0) return false;
            doMove(m);
            return true;
        }

        /// <summary>Finishes the pending promotion with the chosen piece; null if none is pending or it is no longer legal.</summary>
        public Move reportPromotePiece(PromoteChoice choice)
        {
            if (pendingFrom < 0 || !canMove()) return null;
            Move m = new Move(pendingFrom, pendingTo, Position.piece(Position.QUEEN + (int)choice, game.pos.whiteMove));
            pendingFrom = -1;
            return humanMove(m) ? m : null;
        }

        private void doMove(int m)
        {
            string moveStr = game.pos.toSAN(m);
            stop();
            game.makeMove(m, moveStr);
            gui.setPosition(game.plies, new Move(m & 63, m >> 6 & 63, m >> 12), moveStr, Position.copyOf(game.pos), false);
            status();
        }

        private void status()
        {
            if (reportGameStatus)
                gui.setStatusString(game.getGameState().ToString());
        }

        /// <summary>Drops a pending promotion and makes a running hint search stop and never report.</summary>
        private void stop()
        {
            generation++;
            thinking = false;
            pendingFrom = -1;
        }

        /// <summary>
        /// Starts a search on a worker thread, depth 1, 3, 4, 5 for Difficulty 0 to 3. Its move comes back
        /// once through gui.runOnUIThread to gui.onHintMove, unless the position changed or the
        /// game ended first. False if the game is not running or a search is already on.
        /// </summary>
        public bool requestHint()
        {
            if (!canMove() || thinking) return false;
            thinking = true;
            int token = generation, depth = depthByDifficulty[Math.Max(0, Math.Min(3, Difficulty))];
            Position pos = new Position();
            pos.copyFrom(game.pos);
            Func<bool> stale = () => token != generation;
            Thread worker = new Thread(() =>
            {
                int m = Search.bestMove(pos, depth, stale);
                if (stale()) return;
                string moveStr = pos.toSAN(m);
                Move hint = new Move(m & 63, m >> 6 & 63, m >> 12);
                gui.runOnUIThread(() =>
                {
                    if (stale()) return;
                    thinking = false;
                    gui.onHintMove(hint, moveStr);
                });
            });
            worker.IsBackground = true;
            worker.Start();
            return true;
        }
    }
}
