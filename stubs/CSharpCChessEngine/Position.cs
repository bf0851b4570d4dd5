// Stands in for the missing Position of the vendored Chinese-chess engine: board, rules, FEN and move list.
using System;
using System.Collections.Generic;
using System.Text;

namespace CSharpCChessEngine
{
    /**
     * The board is 16x16: files FILE_LEFT..FILE_RIGHT, ranks RANK_TOP (black's home) to RANK_BOTTOM (red's home).
     * A piece is its type (K A B N R C P = 0..6) plus the side tag, 8 for red and 16 for black. A move is
     * src + (dst << 8). mvList[i] is ply i since the position was set; after an undo mvList[moveNum] still
     * holds the undone move.
     */
    public class Position
    {
        public const int RANK_TOP = 3, RANK_BOTTOM = 12, FILE_LEFT = 3, FILE_RIGHT = 11;
        public const int KING = 0, ADVISOR = 1, BISHOP = 2, KNIGHT = 3, ROOK = 4, CANNON = 5, PAWN = 6;
        public const int MAX_MOVE_NUM = 512;

        /// <summary>House rule, as MCommon.Controller.MAX_CHECK: after this many checks in a row a side may not check again.</summary>
        public const int MAX_CHECK = 5;

        /// <summary>[0] is the standard start; the others have red give a horse, then both horses.</summary>
        public static string[] STARTUP_FEN = {
            "rnbakabnr/9/1c5c1/p1p1p1p1p/9/9/P1P1P1P1P/1C5C1/9/RNBAKABNR w - - 0 1",
            "rnbakabnr/9/1c5c1/p1p1p1p1p/9/9/P1P1P1P1P/1C5C1/9/R1BAKABNR w - - 0 1",
            "rnbakabnr/9/1c5c1/p1p1p1p1p/9/9/P1P1P1P1P/1C5C1/9/R1BAKAB1R w - - 0 1",
        };

        private const string PIECE_CHARS = "KABNRCP";
        private static readonly int[] LINE_DELTA = { -16, -1, 1, 16 };
        private static readonly int[] DIAG_DELTA = { -17, -15, 15, 17 };
        // A horse steps one square orthogonally (its leg, which must be empty), then one diagonally outward.
        private static readonly int[] KNIGHT_DELTA = { -33, -31, -18, 14, -14, 18, 31, 33 };
        private static readonly int[] KNIGHT_LEG = { -16, -16, -1, -1, 1, 1, 16, 16 };
        private static bool[] inBoard, inFort;

        public int[] squares = new int[256];
        /// <summary>0 = red to move.</summary>
        public int sdPlayer;
        public int moveNum;
        public int[] mvList = new int[MAX_MOVE_NUM];
        private int[] pcList = new int[MAX_MOVE_NUM];      // piece captured by each ply
        private bool[] chkList = new bool[MAX_MOVE_NUM];   // whether each ply gave check
        private int[] genBuf = new int[128];
        /// <summary>Held while the position changes, so a search thread copying it sees a whole position.</summary>
        private readonly object sync = new object();

        static Position()
        {
            init();
        }

        /// <summary>Builds the board and palace masks; later calls do nothing.</summary>
        public static void init()
        {
            if (inBoard != null)
            {
                return;
            }
            bool[] b = new bool[256], f = new bool[256];
            for (int sq = 0; sq < 256; sq++)
            {
                int x = FILE_X(sq), y = RANK_Y(sq);
                b[sq] = x >= FILE_LEFT && x <= FILE_RIGHT && y >= RANK_TOP && y <= RANK_BOTTOM;
                f[sq] = b[sq] && x >= 6 && x <= 8 && (y <= RANK_TOP + 2 || y >= RANK_BOTTOM - 2);
            }
            inFort = f;
            inBoard = b;
        }

        public static int COORD_XY(int x, int y) { return x + (y << 4); }
        public static int FILE_X(int sq) { return sq & 15; }
        public static int RANK_Y(int sq) { return sq >> 4; }
        public static int SRC(int mv) { return mv & 255; }
        public static int DST(int mv) { return mv >> 8; }
        public static int MOVE(int src, int dst) { return src + (dst << 8); }

        /// <summary>Ranks 8..12 (bit 0x80) are red's half of the river, 3..7 black's.</summary>
        internal static bool homeHalf(int sq, int sd) { return ((sq & 0x80) != 0) == (sd == 0); }

        public bool isRedTurn() { return sdPlayer == 0; }

        public bool inCheck() { return isChecked(sdPlayer); }

        public bool captured() { return moveNum > 0 && pcList[moveNum - 1] != 0; }

        /// <summary>Pseudo-legal: a piece of the side to move that can reach dst; own-king safety is makeMove's test.</summary>
        public bool legalMove(int mv)
        {
            if (mv < 0 || mv > 0xFFFF || (squares[SRC(mv)] & (8 << sdPlayer)) == 0)
            {
                return false;
            }
            int n = genFrom(SRC(mv), genBuf, 0, false);
            for (int i = 0; i < n; i++)
            {
                if (genBuf[i] == mv)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Plays a pseudo-legal move; false, with the position unchanged, when it leaves its own general attacked.</summary>
        public bool makeMove(int mv)
        {
            lock (sync)
            {
                if (moveNum >= MAX_MOVE_NUM)
                {
                    return false;
                }
                int cap = movePiece(mv);
                if (isChecked(sdPlayer ^ 1))
                {
                    undoMovePiece(mv, cap);
                    return false;
                }
                mvList[moveNum] = mv;
                pcList[moveNum] = cap;
                chkList[moveNum] = isChecked(sdPlayer);
                moveNum++;
                return true;
            }
        }

        public bool undoMakeMove()
        {
            lock (sync)
            {
                if (moveNum == 0)
                {
                    return false;
                }
                moveNum--;
                undoMovePiece(mvList[moveNum], pcList[moveNum]);
                return true;
            }
        }

        /// <summary>No legal move for the side to move; in Chinese chess that loses, in check or not.</summary>
        public bool isMate()
        {
            lock (sync)
            {
                int n = genMoves(genBuf, false);
                for (int i = 0; i < n; i++)
                {
                    if (tryMove(genBuf[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>Destination squares (not moves) of the piece on sq, if it belongs to the side to move.</summary>
        public List<int> getPossibleMove(int sq)
        {
            List<int> dsts = new List<int>();
            if (sq >= 0 && sq < 256 && (squares[sq] & (8 << sdPlayer)) != 0)
            {
                int n = genFrom(sq, genBuf, 0, false);
                for (int i = 0; i < n; i++)
                {
                    dsts.Add(DST(genBuf[i]));
                }
            }
            return dsts;
        }

        public bool tryMoveIfValid(int mv)
        {
            lock (sync)
            {
                return legalMove(mv) && tryMove(mv);
            }
        }

        /// <summary>Whether the move puts the opponent in check.</summary>
        public bool isMoveCheck(int mv)
        {
            lock (sync)
            {
                int cap = movePiece(mv);
                bool chk = isChecked(sdPlayer);
                undoMovePiece(mv, cap);
                return chk;
            }
        }

        /// <summary>False once the side to move gave check with each of its last MAX_CHECK moves.</summary>
        public bool isAllowToCheck()
        {
            int run = 0;
            for (int i = moveNum - 2; i >= 0 && chkList[i]; i -= 2)
            {
                run++;
            }
            return run < MAX_CHECK;
        }

        /// <summary>Ranks from black's home down, red in capitals, "w"/"b" for the side to move. Throws FormatException.</summary>
        public void fromFen(string fen)
        {
            string[] parts = fen.Trim().Split(' ');
            string[] rows = parts[0].Split('/');
            if (rows.Length != 10)
            {
                throw new FormatException("FEN needs 10 ranks: " + fen);
            }
            int[] board = new int[256];
            for (int r = 0; r < 10; r++)
            {
                int x = FILE_LEFT;
                foreach (char c in rows[r])
                {
                    int type = PIECE_CHARS.IndexOf(char.ToUpperInvariant(c));
                    if (c >= '1' && c <= '9')
                    {
                        x += c - '0';
                    }
                    else if (type >= 0 && x <= FILE_RIGHT)
                    {
                        board[COORD_XY(x++, RANK_TOP + r)] = type + (char.IsUpper(c) ? 8 : 16);
                    }
                    else
                    {
                        x = -1;
                        break;
                    }
                }
                if (x != FILE_RIGHT + 1)
                {
                    throw new FormatException("Bad FEN rank " + rows[r] + ": " + fen);
                }
            }
            lock (sync)
            {
                Array.Copy(board, squares, 256);
                sdPlayer = parts.Length > 1 && parts[1] == "b" ? 1 : 0;
                moveNum = 0;
            }
        }

        public string toFen()
        {
            StringBuilder sb = new StringBuilder();
            for (int y = RANK_TOP; y <= RANK_BOTTOM; y++)
            {
                int empty = 0;
                for (int x = FILE_LEFT; x <= FILE_RIGHT; x++)
                {
                    int pc = squares[COORD_XY(x, y)];
                    if (pc == 0)
                    {
                        empty++;
                        continue;
                    }
                    if (empty > 0)
                    {
                        sb.Append(empty);
                        empty = 0;
                    }
                    char c = PIECE_CHARS[pc & 7];
                    sb.Append(pc < 16 ? c : char.ToLowerInvariant(c));
                }
                if (empty > 0)
                {
                    sb.Append(empty);
                }
                if (y < RANK_BOTTOM)
                {
                    sb.Append('/');
                }
            }
            sb.Append(sdPlayer == 0 ? " w - - 0 1" : " b - - 0 1");
            return sb.ToString();
        }

        /// <summary>The plies in ICCS coordinates (file a-i from red's left, rank 0 = red's home), numbered by pairs.</summary>
        public string getMovesList()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < moveNum; i++)
            {
                if (i % 2 == 0)
                {
                    sb.Append(i / 2 + 1).Append(". ");
                }
                sb.Append(iccs(mvList[i])).Append(i % 2 == 0 ? " " : "\n");
            }
            return sb.ToString();
        }

        /// <summary>The move integers, as sent on the wire, separated by spaces.</summary>
        public string getRawMovesSeq()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < moveNum; i++)
            {
                sb.Append(i > 0 ? " " : "").Append(mvList[i]);
            }
            return sb.ToString();
        }

        /// <summary>Reads the [Fen "..."] tag (else the standard start) and plays the ICCS moves after the tags
        /// up to the first one that is not legal.</summary>
        public void fromPgn(string pgn)
        {
            string fen = STARTUP_FEN[0];
            int at = pgn.IndexOf("[Fen \"");
            if (at >= 0)
            {
                at += 6;
                fen = pgn.Substring(at, pgn.IndexOf('"', at) - at);
            }
            fromFen(fen);
            foreach (string line in pgn.Split('\n'))
            {
                if (line.StartsWith("["))
                {
                    continue;
                }
                foreach (string token in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    int mv = parseIccs(token);
                    if (mv >= 0 && !(legalMove(mv) && makeMove(mv)))
                    {
                        return;
                    }
                }
            }
        }

        private static string iccs(int mv)
        {
            int src = SRC(mv), dst = DST(mv);
            return new string(new char[] {
                (char)('a' + FILE_X(src) - FILE_LEFT), (char)('0' + RANK_BOTTOM - RANK_Y(src)),
                (char)('a' + FILE_X(dst) - FILE_LEFT), (char)('0' + RANK_BOTTOM - RANK_Y(dst)) });
        }

        private static int parseIccs(string s)
        {
            if (s.Length != 4 || s[0] < 'a' || s[0] > 'i' || s[2] < 'a' || s[2] > 'i' || !char.IsDigit(s[1]) || !char.IsDigit(s[3]))
            {
                return -1;
            }
            return MOVE(COORD_XY(FILE_LEFT + s[0] - 'a', RANK_BOTTOM - (s[1] - '0')),
                COORD_XY(FILE_LEFT + s[2] - 'a', RANK_BOTTOM - (s[3] - '0')));
        }

        internal void copyFrom(Position p)
        {
            lock (p.sync)
            {
                Array.Copy(p.squares, squares, 256);
                Array.Copy(p.mvList, mvList, MAX_MOVE_NUM);
                Array.Copy(p.pcList, pcList, MAX_MOVE_NUM);
                Array.Copy(p.chkList, chkList, MAX_MOVE_NUM);
                sdPlayer = p.sdPlayer;
                moveNum = p.moveNum;
            }
        }

        /// <summary>Moves a piece and passes the turn without recording; returns the captured piece.</summary>
        internal int movePiece(int mv)
        {
            int src = SRC(mv), dst = DST(mv), cap = squares[dst];
            squares[dst] = squares[src];
            squares[src] = 0;
            sdPlayer ^= 1;
            return cap;
        }

        internal void undoMovePiece(int mv, int cap)
        {
            int src = SRC(mv), dst = DST(mv);
            squares[src] = squares[dst];
            squares[dst] = cap;
            sdPlayer ^= 1;
        }

        /// <summary>Whether a pseudo-legal move keeps the mover's general safe.</summary>
        internal bool tryMove(int mv)
        {
            int cap = movePiece(mv);
            bool ok = !isChecked(sdPlayer ^ 1);
            undoMovePiece(mv, cap);
            return ok;
        }

        /// <summary>The general of side sd is attacked, counting the two generals facing on an open file.</summary>
        internal bool isChecked(int sd)
        {
            int self = 8 << sd, opp = 16 >> sd, k = 0;
            int top = sd == 0 ? RANK_BOTTOM - 2 : RANK_TOP;
            for (int y = top; y < top + 3 && k == 0; y++)
            {
                for (int x = 6; x <= 8; x++)
                {
                    if (squares[COORD_XY(x, y)] == self + KING)
                    {
                        k = COORD_XY(x, y);
                        break;
                    }
                }
            }
            if (k == 0)
            {
                return false;
            }
            // An enemy pawn ahead of the general or beside it (it has crossed the river to get there) attacks it.
            if (squares[k + (sd == 0 ? -16 : 16)] == opp + PAWN || squares[k - 1] == opp + PAWN || squares[k + 1] == opp + PAWN)
            {
                return true;
            }
            for (int i = 0; i < 8; i++)
            {
                int n = k - KNIGHT_DELTA[i];
                if (squares[n] == opp + KNIGHT && squares[n + KNIGHT_LEG[i]] == 0)
                {
                    return true;
                }
            }
            foreach (int dir in LINE_DELTA)
            {
                int sq = k + dir;
                while (inBoard[sq] && squares[sq] == 0)
                {
                    sq += dir;
                }
                if (!inBoard[sq])
                {
                    continue;
                }
                if (squares[sq] == opp + ROOK || squares[sq] == opp + KING)
                {
                    return true;
                }
                sq += dir;
                while (inBoard[sq] && squares[sq] == 0)
                {
                    sq += dir;
                }
                if (inBoard[sq] && squares[sq] == opp + CANNON)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Appends the pseudo-legal moves of the side to move to mvs; returns the count.</summary>
        internal int genMoves(int[] mvs, bool capturesOnly)
        {
            int n = 0, self = 8 << sdPlayer;
            for (int sq = COORD_XY(FILE_LEFT, RANK_TOP); sq <= COORD_XY(FILE_RIGHT, RANK_BOTTOM); sq++)
            {
                if ((squares[sq] & self) != 0)
                {
                    n = genFrom(sq, mvs, n, capturesOnly);
                }
            }
            return n;
        }

        /// <summary>Appends the pseudo-legal moves of the piece on src, whichever side it is, from index n.</summary>
        internal int genFrom(int src, int[] mvs, int n, bool capturesOnly)
        {
            int pc = squares[src], sd = pc >> 4, self = 8 << sd, opp = 16 >> sd;
            switch (pc & 7)
            {
                case KING:
                case ADVISOR:
                    int[] steps = (pc & 7) == KING ? LINE_DELTA : DIAG_DELTA;
                    for (int i = 0; i < 4; i++)
                    {
                        if (inFort[src + steps[i]])
                        {
                            n = add(src, src + steps[i], self, capturesOnly, mvs, n);
                        }
                    }
                    break;
                case BISHOP:
                    for (int i = 0; i < 4; i++)
                    {
                        int dst = src + 2 * DIAG_DELTA[i];
                        // The elephant stays on its side of the river and needs its eye (the midpoint) empty.
                        if (inBoard[dst] && homeHalf(dst, sd) && squares[src + DIAG_DELTA[i]] == 0)
                        {
                            n = add(src, dst, self, capturesOnly, mvs, n);
                        }
                    }
                    break;
                case KNIGHT:
                    for (int i = 0; i < 8; i++)
                    {
                        if (inBoard[src + KNIGHT_DELTA[i]] && squares[src + KNIGHT_LEG[i]] == 0)
                        {
                            n = add(src, src + KNIGHT_DELTA[i], self, capturesOnly, mvs, n);
                        }
                    }
                    break;
                case ROOK:
                case CANNON:
                    foreach (int dir in LINE_DELTA)
                    {
                        int dst = src + dir;
                        while (inBoard[dst] && squares[dst] == 0)
                        {
                            if (!capturesOnly)
                            {
                                mvs[n++] = MOVE(src, dst);
                            }
                            dst += dir;
                        }
                        if (!inBoard[dst])
                        {
                            continue;
                        }
                        if ((pc & 7) == CANNON)
                        {
                            // The cannon captures only by jumping exactly one piece, its screen.
                            dst += dir;
                            while (inBoard[dst] && squares[dst] == 0)
                            {
                                dst += dir;
                            }
                        }
                        if (inBoard[dst] && (squares[dst] & opp) != 0)
                        {
                            mvs[n++] = MOVE(src, dst);
                        }
                    }
                    break;
                case PAWN:
                    int ahead = src + (sd == 0 ? -16 : 16);
                    if (inBoard[ahead])
                    {
                        n = add(src, ahead, self, capturesOnly, mvs, n);
                    }
                    // Across the river a pawn also steps sideways.
                    if (!homeHalf(src, sd))
                    {
                        if (inBoard[src - 1])
                        {
                            n = add(src, src - 1, self, capturesOnly, mvs, n);
                        }
                        if (inBoard[src + 1])
                        {
                            n = add(src, src + 1, self, capturesOnly, mvs, n);
                        }
                    }
                    break;
            }
            return n;
        }

        private int add(int src, int dst, int self, bool capturesOnly, int[] mvs, int n)
        {
            int pc = squares[dst];
            if ((pc & self) == 0 && (!capturesOnly || pc != 0))
            {
                mvs[n++] = MOVE(src, dst);
            }
            return n;
        }
    }
}
