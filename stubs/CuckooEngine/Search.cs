// Stands in for the missing part of the vendored chess engine: the search behind hints.
using System;
using System.Diagnostics;

namespace CuckooEngine
{
    /// <summary>
    /// Iterative-deepening alpha-beta with check extension and a capture search, scored by material
    /// plus a little position (centre, pawn advance, king kept back or, in the endgame, brought forward).
    /// Works on its own copy of the position; stops when the time is up or the caller cancels.
    /// </summary>
    internal class Search
    {
        private const int MATE = 100000, MAX_PLY = 64, MILLIS = 2500;
        private static readonly int[] value = { 0, 0, 900, 500, 330, 320, 100 };   // by piece type
        private static readonly int[] centre = new int[64];

        private readonly Position pos;
        private readonly Func<bool> cancelled;
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly int[][] moves = new int[MAX_PLY + 1][];
        private int nodes;
        private bool aborted;

        static Search()
        {
            for (int sq = 0; sq < 64; sq++)
                centre[sq] = Math.Min(sq & 7, 7 - (sq & 7)) + Math.Min(sq >> 3, 7 - (sq >> 3));
        }

        private Search(Position pos, Func<bool> cancelled)
        {
            this.pos = pos;
            this.cancelled = cancelled;
            for (int i = 0; i <= MAX_PLY; i++)
                moves[i] = new int[256];
        }

        /// <summary>Best legal move found within depth plies (random among equals), or -1 if there is none.</summary>
        internal static int bestMove(Position pos, int depth, Func<bool> cancelled)
        {
            return new Search(pos, cancelled).root(depth);
        }

        private int root(int maxDepth)
        {
            int[] list = new int[256];
            int n = pos.legalMoves(list);
            if (n == 0) return -1;
            Random rnd = new Random();
            for (int i = n - 1; i > 0; i--)
            {
                int j = rnd.Next(i + 1), t = list[i];
                list[i] = list[j];
                list[j] = t;
            }
            for (int depth = 1; depth <= maxDepth; depth++)
            {
                int alpha = -MATE - 1, best = -1;
                for (int i = 0; i < n && !aborted; i++)
                {
                    long u = pos.makeMove(list[i]);
                    int score = -alphaBeta(depth - 1, -MATE - 1, -alpha, 1);
                    pos.unmakeMove(list[i], u);
                    if (!aborted && score > alpha)
                    {
                        alpha = score;
                        best = i;
                    }
                }
                // The best move goes first, so the next depth searches it first.
                if (best > 0)
                {
                    int m = list[best];
                    Array.Copy(list, 0, list, 1, best);
                    list[0] = m;
                }
                if (aborted || alpha >= MATE - MAX_PLY) break;
            }
            return list[0];
        }

        private bool tick()
        {
            if ((++nodes & 1023) == 0 && (clock.ElapsedMilliseconds > MILLIS || cancelled()))
                aborted = true;
            return aborted;
        }

        private int alphaBeta(int depth, int alpha, int beta, int ply)
        {
            bool check = pos.inCheck();
            if (check) depth++;
            if (depth <= 0 || ply >= MAX_PLY) return quiesce(alpha, beta, ply);
            int[] list = moves[ply];
            int n = order(list, pos.genMoves(list, false)), legal = 0;
            for (int i = 0; i < n; i++)
            {
                long u = pos.makeMove(list[i]);
                if (pos.kingExposed())
                {
                    pos.unmakeMove(list[i], u);
                    continue;
                }
                legal++;
                int score = -alphaBeta(depth - 1, -beta, -alpha, ply + 1);
                pos.unmakeMove(list[i], u);
                if (tick()) return 0;
                if (score >= beta) return beta;
                if (score > alpha) alpha = score;
            }
            if (legal == 0) return check ? -MATE + ply : 0;
            return alpha;
        }

        private int quiesce(int alpha, int beta, int ply)
        {
            int stand = evaluate();
            if (stand >= beta || ply >= MAX_PLY) return stand;
            if (stand > alpha) alpha = stand;
            int[] list = moves[ply];
            int n = order(list, pos.genMoves(list, true));
            for (int i = 0; i < n; i++)
            {
                long u = pos.makeMove(list[i]);
                if (pos.kingExposed())
                {
                    pos.unmakeMove(list[i], u);
                    continue;
                }
                int score = -quiesce(-beta, -alpha, ply + 1);
                pos.unmakeMove(list[i], u);
                if (tick()) return 0;
                if (score >= beta) return beta;
                if (score > alpha) alpha = score;
            }
            return alpha;
        }

        /// <summary>Captures first, most valuable victim and least valuable attacker first, then promotions.</summary>
        private int order(int[] list, int n)
        {
            for (int i = 0; i < n; i++)
            {
                int m = list[i], victim = pos.squares[m >> 6 & 63], key = m >> 12 != 0 ? value[Position.type(m >> 12)] : 0;
                if (victim != 0)
                    key += 1000 + value[Position.type(victim)] - value[Position.type(pos.squares[m & 63])] / 10;
                list[i] = key << 16 | m;
            }
            Array.Sort(list, 0, n);
            Array.Reverse(list, 0, n);
            for (int i = 0; i < n; i++)
                list[i] &= 0xFFFF;
            return n;
        }

        /// <summary>Score for the side to move, in centipawns.</summary>
        private int evaluate()
        {
            int score = 0, material = 0, kings = 0;
            for (int sq = 0; sq < 64; sq++)
            {
                int p = pos.squares[sq], t = Position.type(p), v = value[t], c = centre[sq];
                if (p == 0) continue;
                bool white = Position.isWhite(p);
                switch (t)
                {
                    case Position.PAWN:
                        v += 6 * (white ? (sq >> 3) - 1 : 6 - (sq >> 3)) + ((sq & 7) == 3 || (sq & 7) == 4 ? 2 * c : 0);
                        break;
                    case Position.KNIGHT: v += 4 * c; break;
                    case Position.BISHOP: v += 2 * c; break;
                    case Position.QUEEN: v += c; break;
                    case Position.KING: kings += white ? c : -c; break;
                }
                if (t != Position.PAWN) material += value[t];
                score += white ? v : -v;
            }
            score += kings * (material <= 1700 ? 6 : -4);
            return pos.whiteMove ? score : -score;
        }
    }
}
