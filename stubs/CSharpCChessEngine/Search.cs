// Stands in for the missing Search of the vendored Chinese-chess engine: a plain alpha-beta searcher.
using System;

namespace CSharpCChessEngine
{
    /**
     * Iterative deepening alpha-beta with a capture search, scored on material and mobility. Each call searches a
     * private copy of the position, so the game's position (and a search a reload left running) is never touched.
     */
    public class Search : IEngineSearch
    {
        private const int MATE = 10000, WIN = MATE - 100, MAX_PLY = 64;
        private static readonly int[] VALUE = { 0, 200, 200, 400, 900, 450, 100 };

        private readonly Position pos;
        private volatile Run current;
        private volatile bool resign;

        /// <summary>hashLevel is unused: this searcher keeps no hash table.</summary>
        public Search(Position pos, int hashLevel)
        {
            this.pos = pos;
        }

        public void init()
        {
            refresh();
        }

        public void refresh()
        {
            forceStop();
            resign = false;
        }

        public void forceStop()
        {
            Run run = current;
            if (run != null)
            {
                run.stop = true;
            }
        }

        /// <summary>This searcher does not think on the opponent's time.</summary>
        public void enablePonder(bool ponder)
        {
        }

        public bool isEngineResign()
        {
            return resign;
        }

        /// <summary>This searcher never offers a draw.</summary>
        public bool hasDrawOffer()
        {
            return false;
        }

        /// <summary>A hint; it leaves the resign flag alone, so a hint can never end a game.</summary>
        public int suggestMove(int millis)
        {
            return start().think(pos, MAX_PLY, millis);
        }

        public int searchMain(int depth, int millis)
        {
            int mv = start().think(pos, Math.Max(1, depth), millis);
            resign = mv == 0;
            return mv;
        }

        private Run start()
        {
            Run run = new Run();
            current = run;
            return run;
        }

        private sealed class Run
        {
            public volatile bool stop;
            private readonly Position p = new Position();
            private readonly int[][] lists = new int[MAX_PLY + 1][];
            private readonly int[] keys = new int[128];
            private readonly int[] history = new int[65536];
            private readonly int[] scratch = new int[128];
            private long deadline;
            private int nodes;

            public Run()
            {
                for (int i = 0; i <= MAX_PLY; i++)
                {
                    lists[i] = new int[128];
                }
            }

            /// <summary>Deepens until maxDepth, a mate score or the deadline; an unfinished iteration counts only
            /// for root moves it searched fully and found better than the previous best, which it searched first.</summary>
            public int think(Position root, int maxDepth, int millis)
            {
                p.copyFrom(root);
                deadline = Util.millis() + millis;
                int[] roots = lists[0];
                int n = rootMoves(roots);
                if (n <= 1)
                {
                    return n == 1 ? roots[0] : 0;
                }
                int best = roots[0];
                for (int depth = 1; depth <= maxDepth && !stop; depth++)
                {
                    int alpha = -MATE, iterBest = 0;
                    for (int i = 0; i < n; i++)
                    {
                        int cap = p.movePiece(roots[i]);
                        int v = -alphaBeta(-MATE, -alpha, depth - 1, 1);
                        p.undoMovePiece(roots[i], cap);
                        if (stop)
                        {
                            break;
                        }
                        if (v > alpha)
                        {
                            alpha = v;
                            iterBest = roots[i];
                        }
                    }
                    if (iterBest != 0)
                    {
                        best = iterBest;
                        int at = Array.IndexOf(roots, best, 0, n);
                        Array.Copy(roots, 0, roots, 1, at);
                        roots[0] = best;
                    }
                    if (!stop && (alpha > WIN || alpha < -WIN))
                    {
                        break;
                    }
                }
                return best;
            }

            /// <summary>The legal moves, captures first; moves giving check are dropped while the house rule forbids
            /// them, unless nothing else is left.</summary>
            private int rootMoves(int[] roots)
            {
                int n = p.genMoves(roots, false), k = 0;
                for (int i = 0; i < n; i++)
                {
                    if (p.tryMove(roots[i]))
                    {
                        roots[k++] = roots[i];
                    }
                }
                if (!p.isAllowToCheck())
                {
                    int quiet = 0;
                    for (int i = 0; i < k; i++)
                    {
                        if (!p.isMoveCheck(roots[i]))
                        {
                            roots[quiet++] = roots[i];
                        }
                    }
                    k = quiet > 0 ? quiet : k;
                }
                sort(roots, k);
                return k;
            }

            private int alphaBeta(int alpha, int beta, int depth, int ply)
            {
                if (timeUp())
                {
                    return 0;
                }
                if (p.isChecked(p.sdPlayer))
                {
                    depth++;
                }
                if (depth <= 0)
                {
                    return quiesce(alpha, beta, ply);
                }
                if (ply >= MAX_PLY)
                {
                    return evaluate();
                }
                int[] mvs = lists[ply];
                int n = p.genMoves(mvs, false), best = -MATE + ply;
                sort(mvs, n);
                for (int i = 0; i < n; i++)
                {
                    int mv = mvs[i], cap = p.movePiece(mv);
                    if (p.isChecked(p.sdPlayer ^ 1))
                    {
                        p.undoMovePiece(mv, cap);
                        continue;
                    }
                    int v = -alphaBeta(-beta, -alpha, depth - 1, ply + 1);
                    p.undoMovePiece(mv, cap);
                    if (stop)
                    {
                        return 0;
                    }
                    if (v > best)
                    {
                        best = v;
                        alpha = Math.Max(alpha, v);
                        if (v >= beta)
                        {
                            if (cap == 0)
                            {
                                history[mv] += depth * depth;
                            }
                            break;
                        }
                    }
                }
                return best;
            }

            private int quiesce(int alpha, int beta, int ply)
            {
                if (timeUp())
                {
                    return 0;
                }
                int best = evaluate();
                if (best >= beta || ply >= MAX_PLY)
                {
                    return best;
                }
                alpha = Math.Max(alpha, best);
                int[] mvs = lists[ply];
                int n = p.genMoves(mvs, true);
                sort(mvs, n);
                for (int i = 0; i < n; i++)
                {
                    int mv = mvs[i], cap = p.movePiece(mv);
                    if (p.isChecked(p.sdPlayer ^ 1))
                    {
                        p.undoMovePiece(mv, cap);
                        continue;
                    }
                    int v = -quiesce(-beta, -alpha, ply + 1);
                    p.undoMovePiece(mv, cap);
                    if (stop)
                    {
                        return 0;
                    }
                    if (v > best)
                    {
                        best = v;
                        alpha = Math.Max(alpha, v);
                        if (v >= beta)
                        {
                            break;
                        }
                    }
                }
                return best;
            }

            private bool timeUp()
            {
                if (!stop && (++nodes & 255) == 0 && Util.millis() >= deadline)
                {
                    stop = true;
                }
                return stop;
            }

            /// <summary>Material, pawns across the river, and the moves of horses, rooks and cannons; for the side to move.</summary>
            private int evaluate()
            {
                int score = 0;
                for (int sq = Position.COORD_XY(Position.FILE_LEFT, Position.RANK_TOP);
                     sq <= Position.COORD_XY(Position.FILE_RIGHT, Position.RANK_BOTTOM); sq++)
                {
                    int pc = p.squares[sq];
                    if (pc == 0)
                    {
                        continue;
                    }
                    int type = pc & 7, sd = pc >> 4, v = VALUE[type];
                    if (type == Position.PAWN && !Position.homeHalf(sq, sd))
                    {
                        v += 80;
                    }
                    else if (type == Position.KNIGHT || type == Position.ROOK || type == Position.CANNON)
                    {
                        v += 3 * p.genFrom(sq, scratch, 0, false);
                    }
                    score += sd == 0 ? v : -v;
                }
                return p.sdPlayer == 0 ? score : -score;
            }

            /// <summary>Captures first, most valuable victim then least valuable attacker, then quiet moves by history.</summary>
            private void sort(int[] mvs, int n)
            {
                for (int i = 0; i < n; i++)
                {
                    int mv = mvs[i], victim = p.squares[Position.DST(mv)];
                    int key = victim != 0 ? (1 << 24) + VALUE[victim & 7] * 64 - VALUE[p.squares[Position.SRC(mv)] & 7] : history[mv];
                    int j = i;
                    for (; j > 0 && keys[j - 1] < key; j--)
                    {
                        keys[j] = keys[j - 1];
                        mvs[j] = mvs[j - 1];
                    }
                    keys[j] = key;
                    mvs[j] = mv;
                }
            }
        }
    }
}
