// Stands in for the missing part of the vendored chess engine: the board, move generation, FEN and move text.
using System;
using System.Collections.Generic;
using System.Text;

namespace CuckooEngine
{
    /// <summary>
    /// squares[rank * 8 + file] (a1 = 0, h8 = 63) holds 0 for empty, 1-6 for white K Q R B N P and
    /// 7-12 for black K Q R B N P. Inside the engine a move is an int: from | to &lt;&lt; 6 | promoted
    /// piece code &lt;&lt; 12. Copies handed to the GUI come from a pool and go back with free().
    /// </summary>
    public class Position
    {
        internal const int KING = 1, QUEEN = 2, ROOK = 3, BISHOP = 4, KNIGHT = 5, PAWN = 6;
        internal const string START = "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1";
        private const int W_OO = 1, W_OOO = 2, B_OO = 4, B_OOO = 8;
        private const string LETTERS = "KQRBNP";

        private static readonly Stack<Position> pool = new Stack<Position>();
        private static readonly int[][] knightTo = new int[64][], kingTo = new int[64][];
        private static readonly int[][][] rays = new int[64][][];   // per square: 4 straight, then 4 diagonal
        private static readonly int[] castleKeep = new int[64];     // rights kept when a move touches the square

        public int[] squares = new int[64];
        internal bool whiteMove = true;
        /// <summary>
        /// Unlike the Position of the public CuckooChess engine, this stub keeps no Zobrist hash
        /// key. The game record therefore tells repeated positions apart by comparing FEN strings
        /// without clocks.
        /// </summary>
        internal int castleMask, epSquare = -1, halfMoveClock, fullMoveNumber = 1;
        private int wKing, bKing;

        static Position()
        {
            int[] df = { 1, -1, 0, 0, 1, 1, -1, -1 }, dr = { 0, 0, 1, -1, 1, -1, 1, -1 };
            int[] nf = { 1, 2, 2, 1, -1, -2, -2, -1 }, nr = { 2, 1, -1, -2, -2, -1, 1, 2 };
            for (int sq = 0; sq < 64; sq++)
            {
                List<int> kn = new List<int>(), kg = new List<int>();
                rays[sq] = new int[8][];
                for (int d = 0; d < 8; d++)
                {
                    List<int> ray = new List<int>();
                    for (int f = (sq & 7) + df[d], r = (sq >> 3) + dr[d]; onBoard(f, r); f += df[d], r += dr[d])
                        ray.Add(r * 8 + f);
                    rays[sq][d] = ray.ToArray();
                    if (ray.Count > 0)
                        kg.Add(ray[0]);
                    if (onBoard((sq & 7) + nf[d], (sq >> 3) + nr[d]))
                        kn.Add(sq + nr[d] * 8 + nf[d]);
                }
                knightTo[sq] = kn.ToArray();
                kingTo[sq] = kg.ToArray();
                castleKeep[sq] = 15;
            }
            castleKeep[4] = B_OO | B_OOO;
            castleKeep[7] = 15 & ~W_OO;
            castleKeep[0] = 15 & ~W_OOO;
            castleKeep[60] = W_OO | W_OOO;
            castleKeep[63] = 15 & ~B_OO;
            castleKeep[56] = 15 & ~B_OOO;
        }

        private static bool onBoard(int f, int r) { return f >= 0 && f < 8 && r >= 0 && r < 8; }
        internal static bool isWhite(int p) { return p >= 1 && p <= 6; }
        internal static int type(int p) { return p > 6 ? p - 6 : p; }
        internal static int piece(int type, bool white) { return white ? type : type + 6; }
        internal static int mv(int from, int to, int promo) { return from | to << 6 | promo << 12; }

        internal static Position copyOf(Position p)
        {
            Position c;
            lock (pool)
                c = pool.Count > 0 ? pool.Pop() : new Position();
            c.copyFrom(p);
            return c;
        }

        internal void copyFrom(Position p)
        {
            Array.Copy(p.squares, squares, 64);
            whiteMove = p.whiteMove;
            castleMask = p.castleMask;
            epSquare = p.epSquare;
            halfMoveClock = p.halfMoveClock;
            fullMoveNumber = p.fullMoveNumber;
            wKing = p.wKing;
            bKing = p.bKing;
        }

        public void free()
        {
            lock (pool)
                pool.Push(this);
        }

        internal bool isAttacked(int sq, bool byWhite)
        {
            int pawn = piece(PAWN, byWhite), behind = sq + (byWhite ? -8 : 8);
            if (behind >= 0 && behind < 64)
            {
                if ((sq & 7) > 0 && squares[behind - 1] == pawn) return true;
                if ((sq & 7) < 7 && squares[behind + 1] == pawn) return true;
            }
            foreach (int t in knightTo[sq])
                if (squares[t] == piece(KNIGHT, byWhite)) return true;
            foreach (int t in kingTo[sq])
                if (squares[t] == piece(KING, byWhite)) return true;
            for (int d = 0; d < 8; d++)
            {
                int slider = piece(d < 4 ? ROOK : BISHOP, byWhite);
                foreach (int t in rays[sq][d])
                {
                    int p = squares[t];
                    if (p == 0) continue;
                    if (p == slider || p == piece(QUEEN, byWhite)) return true;
                    break;
                }
            }
            return false;
        }

        internal bool inCheck() { return isAttacked(whiteMove ? wKing : bKing, !whiteMove); }

        /// <summary>After makeMove: true if the side that just moved left its king attacked.</summary>
        internal bool kingExposed() { return isAttacked(whiteMove ? bKing : wKing, whiteMove); }

        /// <summary>Pseudo-legal moves into buf; capturesOnly keeps captures and promotions.</summary>
        internal int genMoves(int[] buf, bool capturesOnly)
        {
            int n = 0;
            for (int sq = 0; sq < 64; sq++)
            {
                int p = squares[sq], t = type(p);
                if (p == 0 || isWhite(p) != whiteMove) continue;
                if (t == PAWN)
                {
                    n = pawnMoves(sq, buf, n, capturesOnly);
                }
                else if (t == KNIGHT || t == KING)
                {
                    foreach (int to in (t == KNIGHT ? knightTo : kingTo)[sq])
                        if (squares[to] == 0 ? !capturesOnly : isWhite(squares[to]) != whiteMove)
                            buf[n++] = mv(sq, to, 0);
                    if (t == KING && !capturesOnly)
                        n = castles(sq, buf, n);
                }
                else
                {
                    for (int d = t == BISHOP ? 4 : 0, end = t == ROOK ? 4 : 8; d < end; d++)
                        foreach (int to in rays[sq][d])
                        {
                            int q = squares[to];
                            if (q == 0)
                            {
                                if (!capturesOnly) buf[n++] = mv(sq, to, 0);
                                continue;
                            }
                            if (isWhite(q) != whiteMove) buf[n++] = mv(sq, to, 0);
                            break;
                        }
                }
            }
            return n;
        }

        private int pawnMoves(int sq, int[] buf, int n, bool capturesOnly)
        {
            int dir = whiteMove ? 8 : -8, to = sq + dir;
            bool promo = to >> 3 == (whiteMove ? 7 : 0);
            if (squares[to] == 0 && (promo || !capturesOnly))
            {
                n = addPawnMove(sq, to, promo, buf, n);
                if (sq >> 3 == (whiteMove ? 1 : 6) && squares[to + dir] == 0 && !capturesOnly)
                    buf[n++] = mv(sq, to + dir, 0);
            }
            for (int side = -1; side <= 1; side += 2)
            {
                int f = (sq & 7) + side, q = f >= 0 && f < 8 ? squares[to + side] : -1;
                if (q > 0 ? isWhite(q) != whiteMove : q == 0 && to + side == epSquare)
                    n = addPawnMove(sq, to + side, promo, buf, n);
            }
            return n;
        }

        private int addPawnMove(int from, int to, bool promo, int[] buf, int n)
        {
            if (!promo)
                buf[n++] = mv(from, to, 0);
            else
                for (int t = QUEEN; t <= KNIGHT; t++)
                    buf[n++] = mv(from, to, piece(t, whiteMove));
            return n;
        }

        private int castles(int k, int[] buf, int n)
        {
            int oo = whiteMove ? W_OO : B_OO, ooo = whiteMove ? W_OOO : B_OOO;
            if ((castleMask & (oo | ooo)) == 0 || isAttacked(k, !whiteMove)) return n;
            if ((castleMask & oo) != 0 && squares[k + 1] == 0 && squares[k + 2] == 0 &&
                !isAttacked(k + 1, !whiteMove) && !isAttacked(k + 2, !whiteMove))
                buf[n++] = mv(k, k + 2, 0);
            if ((castleMask & ooo) != 0 && squares[k - 1] == 0 && squares[k - 2] == 0 && squares[k - 3] == 0 &&
                !isAttacked(k - 1, !whiteMove) && !isAttacked(k - 2, !whiteMove))
                buf[n++] = mv(k, k - 2, 0);
            return n;
        }

        internal int legalMoves(int[] buf)
        {
            int n = genMoves(buf, false), k = 0;
            for (int i = 0; i < n; i++)
            {
                long u = makeMove(buf[i]);
                bool ok = !kingExposed();
                unmakeMove(buf[i], u);
                if (ok) buf[k++] = buf[i];
            }
            return k;
        }

        /// <summary>Plays a pseudo-legal move; the result is what unmakeMove needs to take it back.</summary>
        internal long makeMove(int m)
        {
            // The public CuckooChess makeMove takes a Move object and fills an UndoInfo. This stub
            // takes the packed int instead and returns the undo data packed into a long: the
            // captured piece in bits 0-3, the castle rights in bits 4-7, the en passant square
            // plus one in bits 8-14, and the half-move clock from bit 16.
            int from = m & 63, to = (m >> 6) & 63, promo = m >> 12, p = squares[from], cap = squares[to], t = type(p);
            long undo = (long)halfMoveClock << 16 | (uint)(cap | castleMask << 4 | (epSquare + 1) << 8);
            halfMoveClock = t == PAWN || cap != 0 ? 0 : halfMoveClock + 1;
            if (t == PAWN && to == epSquare)
                squares[to + (whiteMove ? -8 : 8)] = 0;
            squares[to] = promo != 0 ? promo : p;
            squares[from] = 0;
            if (t == KING)
            {
                if (whiteMove) wKing = to; else bKing = to;
                if (to - from == 2) { squares[from + 1] = squares[from + 3]; squares[from + 3] = 0; }
                if (from - to == 2) { squares[from - 1] = squares[from - 4]; squares[from - 4] = 0; }
            }
            castleMask &= castleKeep[from] & castleKeep[to];
            epSquare = t == PAWN && Math.Abs(to - from) == 16 ? (from + to) / 2 : -1;
            if (!whiteMove) fullMoveNumber++;
            whiteMove = !whiteMove;
            return undo;
        }

        internal void unmakeMove(int m, long undo)
        {
            whiteMove = !whiteMove;
            if (!whiteMove) fullMoveNumber--;
            int from = m & 63, to = (m >> 6) & 63, p = m >> 12 != 0 ? piece(PAWN, whiteMove) : squares[to];
            squares[from] = p;
            squares[to] = (int)(undo & 15);
            castleMask = (int)(undo >> 4) & 15;
            epSquare = (int)((undo >> 8) & 127) - 1;
            halfMoveClock = (int)(undo >> 16);
            if (type(p) == PAWN && to == epSquare)
                squares[to + (whiteMove ? -8 : 8)] = piece(PAWN, !whiteMove);
            if (type(p) == KING)
            {
                if (whiteMove) wKing = from; else bKing = from;
                if (to - from == 2) { squares[from + 3] = squares[from + 1]; squares[from + 1] = 0; }
                if (from - to == 2) { squares[from - 4] = squares[from - 1]; squares[from - 1] = 0; }
            }
        }

        /// <summary>No mate is possible: only kings, one minor piece, or bishops all on one square colour.</summary>
        internal bool deadPosition()
        {
            int minors = 0, knights = 0, bishopColours = 0;
            for (int sq = 0; sq < 64; sq++)
            {
                int t = type(squares[sq]);
                if (t == 0 || t == KING) continue;
                if (t != KNIGHT && t != BISHOP) return false;
                minors++;
                if (t == KNIGHT) knights++;
                else bishopColours |= 1 << ((sq + (sq >> 3)) & 1);
            }
            return minors <= 1 || knights == 0 && bishopColours != 3;
        }

        /// <summary>Reads a full six-field FEN; throws FormatException on anything that is not a legal position.</summary>
        internal static Position fromFEN(string fen)
        {
            string[] f = (fen ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] ranks = f.Length == 6 ? f[0].Split('/') : null;
            if (ranks == null || ranks.Length != 8) throw bad(fen);
            Position p = new Position();
            int wKings = 0, bKings = 0;
            for (int r = 0; r < 8; r++)
            {
                int file = 0;
                foreach (char c in ranks[r])
                {
                    if (c >= '1' && c <= '8') { file += c - '0'; continue; }
                    int t = LETTERS.IndexOf(char.ToUpperInvariant(c)) + 1, sq = (7 - r) * 8 + file++;
                    if (t == 0 || file > 8 || t == PAWN && (r == 0 || r == 7)) throw bad(fen);
                    p.squares[sq] = piece(t, char.IsUpper(c));
                    if (p.squares[sq] == 1) { wKings++; p.wKing = sq; }
                    if (p.squares[sq] == 7) { bKings++; p.bKing = sq; }
                }
                if (file != 8) throw bad(fen);
            }
            if (wKings != 1 || bKings != 1 || f[1] != "w" && f[1] != "b") throw bad(fen);
            p.whiteMove = f[1] == "w";
            if (f[2] != "-")
                foreach (char c in f[2])
                {
                    int i = "KQkq".IndexOf(c), k = i < 2 ? 4 : 60, rook = i < 2 ? 3 : 9;
                    if (i < 0 || (p.castleMask & 1 << i) != 0 || p.squares[k] != piece(KING, i < 2) ||
                        p.squares[i % 2 == 0 ? k + 3 : k - 4] != rook) throw bad(fen);
                    p.castleMask |= 1 << i;
                }
            if (f[3] != "-")
            {
                int ep = squareOf(f[3]), dir = p.whiteMove ? -8 : 8;
                if (ep < 0 || ep >> 3 != (p.whiteMove ? 5 : 2) || p.squares[ep] != 0 || p.squares[ep - dir] != 0 ||
                    p.squares[ep + dir] != piece(PAWN, !p.whiteMove)) throw bad(fen);
                p.epSquare = ep;
            }
            if (!int.TryParse(f[4], out p.halfMoveClock) || !int.TryParse(f[5], out p.fullMoveNumber) ||
                p.halfMoveClock < 0 || p.fullMoveNumber < 1 || p.kingExposedFor(!p.whiteMove)) throw bad(fen);
            return p;
        }

        private bool kingExposedFor(bool white) { return isAttacked(white ? wKing : bKing, !white); }

        private static FormatException bad(string fen) { return new FormatException("Bad FEN: " + fen); }

        private static int squareOf(string s)
        {
            if (s.Length != 2 || s[0] < 'a' || s[0] > 'h' || s[1] < '1' || s[1] > '8') return -1;
            return (s[1] - '1') * 8 + s[0] - 'a';
        }

        private static string nameOf(int sq) { return "" + (char)('a' + (sq & 7)) + (char)('1' + (sq >> 3)); }

        /// <summary>FEN; without clocks it is the repetition key. The en passant square is written only when the capture is legal.</summary>
        internal string toFEN(bool clocks)
        {
            StringBuilder sb = new StringBuilder();
            for (int r = 7; r >= 0; r--)
            {
                int empty = 0;
                for (int file = 0; file < 8; file++)
                {
                    int p = squares[r * 8 + file];
                    if (p == 0) { empty++; continue; }
                    if (empty > 0) sb.Append(empty);
                    empty = 0;
                    char c = LETTERS[type(p) - 1];
                    sb.Append(isWhite(p) ? c : char.ToLowerInvariant(c));
                }
                if (empty > 0) sb.Append(empty);
                if (r > 0) sb.Append('/');
            }
            sb.Append(whiteMove ? " w " : " b ");
            for (int i = 0; i < 4; i++)
                if ((castleMask & 1 << i) != 0) sb.Append("KQkq"[i]);
            if (castleMask == 0) sb.Append('-');
            bool ep = false;
            int[] legal = new int[256];
            for (int i = 0, n = epSquare < 0 ? 0 : legalMoves(legal); i < n; i++)
                ep |= (legal[i] >> 6 & 63) == epSquare && type(squares[legal[i] & 63]) == PAWN;
            sb.Append(ep ? " " + nameOf(epSquare) : " -");
            if (clocks) sb.Append(" " + halfMoveClock + " " + fullMoveNumber);
            return sb.ToString();
        }

        /// <summary>
        /// Standard algebraic notation without check marks: "e4", "Nbd2", "exd6", "e8=Q", "O-O", "O-O-O".
        /// Castling is the only text with an O and captures the only text with an x.
        /// </summary>
        internal string toSAN(int m)
        {
            int[] legal = new int[256];
            return toSAN(m, legal, legalMoves(legal));
        }

        private string toSAN(int m, int[] legal, int n)
        {
            int from = m & 63, to = (m >> 6) & 63, promo = m >> 12, p = squares[from], t = type(p);
            if (t == KING && Math.Abs(to - from) == 2)
                return to > from ? "O-O" : "O-O-O";
            StringBuilder sb = new StringBuilder();
            bool capture = squares[to] != 0 || t == PAWN && to == epSquare;
            if (t == PAWN)
            {
                if (capture) sb.Append(nameOf(from)[0]);
            }
            else
            {
                sb.Append(LETTERS[t - 1]);
                bool other = false, sameFile = false, sameRank = false;
                for (int i = 0; i < n; i++)
                {
                    int o = legal[i] & 63;
                    if (o == from || (legal[i] >> 6 & 63) != to || squares[o] != p) continue;
                    other = true;
                    sameFile |= (o & 7) == (from & 7);
                    sameRank |= o >> 3 == from >> 3;
                }
                if (other && (!sameFile || sameRank)) sb.Append(nameOf(from)[0]);
                if (other && sameFile) sb.Append(nameOf(from)[1]);
            }
            if (capture) sb.Append('x');
            sb.Append(nameOf(to));
            if (promo != 0) sb.Append("=" + LETTERS[type(promo) - 1]);
            return sb.ToString();
        }

        /// <summary>The legal move written as toSAN writes it (check marks and 0 for O allowed), or -1.</summary>
        internal int parseSAN(string s)
        {
            s = s.Trim().Replace("+", "").Replace("#", "").Replace('0', 'O');
            int[] legal = new int[256];
            for (int i = 0, n = legalMoves(legal); i < n; i++)
                if (toSAN(legal[i], legal, n) == s) return legal[i];
            return -1;
        }
    }
}
