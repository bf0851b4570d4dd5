/*
 * Holds a move as screen columns 0..8 and rows 0..9 and converts it to and from the engine's
 * packed move integer with Position's helpers. The packed form is cached and recomputed only after
 * the coordinates change.
 */
namespace CSharpCChessEngine
{
    /**
     * Represent a move in term of (source_x, source_y, ddist_x and ddist_y)
     */
    public class Move
    {

        public int fx;

        public int fy;

        public int tx;

        public int ty;

        /// <summary>
        /// Packed move valid while change is false; set(fx, fy, tx, ty) sets change to true so
        /// getMove re-encodes.
        /// </summary>
        private int cacheMove = -1;

        private bool change = true;

        public Move()
        {
            set(0, 0, 0, 0);
        }

        public Move(int mv)
        {
            set(mv);
        }

        /// <summary>
        /// Leaves change at its initial true value, so the first getMove encodes these coordinates.
        /// </summary>
        public Move(int fx, int fy, int tx, int ty)
        {
            this.fx = fx;
            this.fy = fy;
            this.tx = tx;
            this.ty = ty;
        }

        /// <summary>
        /// Shared scratch object: fromMove returns this same instance, so each call overwrites the
        /// Move an earlier call returned.
        /// </summary>
        private static Move tempMove = new Move();

        public static bool isValid(int mv)
        {
            int src = Position.SRC(mv);

            int fx = Position.FILE_X(src) - Position.FILE_LEFT;
            // The rank is flipped, so the screen row comes from 9 - rank + RANK_TOP.
            int fy = 9 - Position.RANK_Y(src) + Position.RANK_TOP;

            int dst = Position.DST(mv);
            int tx = Position.FILE_X(dst) - Position.FILE_LEFT;
            int ty = 9 - Position.RANK_Y(dst) + Position.RANK_TOP;

            if (fx < 0 || fx > 8 || fy < 0 || fy > 9 || tx < 0 || tx > 8 || ty < 0 || ty > 9)
            {
                return false;
            }
            // A move from a square to itself is rejected even inside the board.
            return fx != tx || fy != ty;
        }

        public static bool isValid(int fx, int fy, int tx, int ty)
        {
            if (fx < 0 || fx > 8 || fy < 0 || fy > 9 || tx < 0 || tx > 8 || ty < 0 || ty > 9)
            {
                return false;
            }
            return fx != tx || fy != ty;
        }

        public static Move fromMove(int mv)
        {
            Move move = tempMove;
            move.set(mv);
            return move;
        }

        public static Move fromMove(int fx, int fy, int tx, int ty)
        {
            Move move = tempMove;
            move.set(fx, fy, tx, ty);
            return move;
        }

        public static int getMoveInt(int fx, int fy, int tx, int ty)
        {
            Move move = tempMove;
            move.set(fx, fy, tx, ty);
            return move.getMove();
        }

        public int getMove()
        {
            // Encodes each square back to board coordinates with the same row flip used in
            // set(int).
            if (change)
            {
                int src = Position.COORD_XY(fx + Position.FILE_LEFT, 9 - fy + Position.RANK_TOP);
                int dst = Position.COORD_XY(tx + Position.FILE_LEFT, 9 - ty + Position.RANK_TOP);
                cacheMove = Position.MOVE(src, dst);
                change = false;
            }
            return cacheMove;
        }

        public bool isValid()
        {
            if (fx < 0 || fx > 8 || fy < 0 || fy > 9 || tx < 0 || tx > 8 || ty < 0 || ty > 9)
            {
                return false;
            }
            return fx != tx || fy != ty;
        }

        public void set(int mv)
        {
            int src = Position.SRC(mv);
            fx = Position.FILE_X(src) - Position.FILE_LEFT;
            fy = 9 - Position.RANK_Y(src) + Position.RANK_TOP;

            int dst = Position.DST(mv);
            tx = Position.FILE_X(dst) - Position.FILE_LEFT;
            ty = 9 - Position.RANK_Y(dst) + Position.RANK_TOP;

            // The given mv becomes the cache directly, so getMove returns it unchanged without
            // re-encoding.
            change = false;
            cacheMove = mv;
        }

        public void set(int fx, int fy, int tx, int ty)
        {
            this.fx = fx;
            this.fy = fy;
            this.tx = tx;
            this.ty = ty;
            change = true;
        }

        public string toString()
        {
            return "From " + fx + " " + fy + " to " + tx + " " + ty;
        }

    } /* end of class */
}
