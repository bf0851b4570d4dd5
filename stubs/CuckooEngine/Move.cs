// Stands in for the missing part of the vendored chess engine: a move and the pooled move list.
using System.Collections.Generic;

namespace CuckooEngine
{
    /// <summary>Squares are rank * 8 + file, a1 = 0, h8 = 63. promoteTo is the coloured piece code, 0 = none.</summary>
    public class Move
    {
        public int from, to, promoteTo, score;

        public Move(int from, int to, int promoteTo)
        {
            setMove(from, to, promoteTo, 0);
        }

        public int fx { get { return from & 7; } }
        public int fy { get { return from >> 3; } }
        public int tx { get { return to & 7; } }
        public int ty { get { return to >> 3; } }

        public void setMove(int from, int to, int promoteTo, int score)
        {
            this.from = from;
            this.to = to;
            this.promoteTo = promoteTo;
            this.score = score;
        }

        public string toStringParams()
        {
            return "from=" + from + " to=" + to + " promoteTo=" + promoteTo + " score=" + score;
        }
    }

    public class MoveList
    {
        private static readonly Stack<MoveList> pool = new Stack<MoveList>();

        public Move[] m = new Move[256];
        public int size;

        internal static MoveList obtain()
        {
            lock (pool)
            {
                MoveList l = pool.Count > 0 ? pool.Pop() : new MoveList();
                l.size = 0;
                return l;
            }
        }

        internal void add(int from, int to, int promoteTo)
        {
            if (m[size] == null)
                m[size] = new Move(from, to, promoteTo);
            else
                m[size].setMove(from, to, promoteTo, 0);
            size++;
        }

        /// <summary>Hands the list back to the pool; its Move objects are reused.</summary>
        public void free()
        {
            lock (pool)
            {
                pool.Push(this);
            }
        }
    }
}
