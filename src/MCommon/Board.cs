using System.Collections.Generic;
using System.Linq;

namespace MCommon
{
    /// <summary>
    /// The 9 x 10 board: cells[x][y] holds the piece on that square or null, with x 0..8 and
    /// y 0..9. pieces lists the pieces on the board, eaten the captured ones in capture order.
    /// </summary>
    public class Board
    {
        public const int WIDTH = 9;
        public const int HEIGHT = 10;

        public Piece[][] cells;
        public List<Piece> pieces = new List<Piece>();
        private List<Piece> eaten = new List<Piece>();
        private Piece lastMoved;

        public void Init()
        {
            cells = new Piece[WIDTH][];
            for (int x = 0; x < WIDTH; x++)
            {
                cells[x] = new Piece[HEIGHT];
            }
            pieces = new List<Piece>();
            eaten.Clear();
            lastMoved = null;
        }

        public void UpdatePieceInCell(Piece piece)
        {
            cells[piece.GetPosX()][piece.GetPosY()] = piece;
        }

        public bool IsInside(int x, int y)
        {
            return x >= 0 && x < WIDTH && y >= 0 && y < HEIGHT;
        }

        public bool IsInsideXY(int[] xy)
        {
            return IsInside(xy[0], xy[1]);
        }

        /// <summary>
        /// False for a square off the board, so a ray stops there.
        /// </summary>
        public bool IsEmptyXY(int[] xy)
        {
            return IsInsideXY(xy) && cells[xy[0]][xy[1]] == null;
        }

        public Piece GetPiece(int x, int y)
        {
            return IsInside(x, y) ? cells[x][y] : null;
        }

        public Piece GetPieceXY(int[] xy)
        {
            return GetPiece(xy[0], xy[1]);
        }

        /// <summary>
        /// Looks in pieces, so a king taken by a virtual move is not found.
        /// </summary>
        public Piece GetPieceBossFromPieceId(string id)
        {
            return pieces.FirstOrDefault(p => p.GetPieceId() == id);
        }

        /// <summary>
        /// The real move: a piece on the target square is captured into the eaten list.
        /// </summary>
        public void UpdatePiece(EngineCoUp engine, Piece piece, int newX, int newY, bool flag)
        {
            var target = cells[newX][newY];
            if (target != null)
            {
                pieces.Remove(target);
                eaten.Add(target);
            }
            cells[piece.GetPosX()][piece.GetPosY()] = null;
            cells[newX][newY] = piece;
            piece.SetPos(newX, newY);
            lastMoved = piece;
        }

        /// <summary>
        /// Trial move, undone by BoardBeforeVirtualMove with the same arguments. target is the
        /// piece on (toX, toY) or null.
        /// </summary>
        public void BoardAfterVirtualMove(Piece piece, Piece target, int fromX, int fromY, int toX, int toY)
        {
            cells[fromX][fromY] = null;
            cells[toX][toY] = piece;
            piece.SetPos(toX, toY);
            if (target != null)
            {
                pieces.Remove(target);
            }
        }

        public void BoardBeforeVirtualMove(Piece piece, Piece target, int fromX, int fromY, int toX, int toY)
        {
            cells[toX][toY] = target;
            cells[fromX][fromY] = piece;
            piece.SetPos(fromX, fromY);
            if (target != null)
            {
                pieces.Add(target);
            }
        }

        /// <summary>
        /// True when the piece on (x, y) is still face down (Q I F B D M, either case).
        /// </summary>
        public bool isInvisiblePiece(int x, int y)
        {
            var piece = GetPiece(x, y);
            return piece != null && "QIFBDM".Contains(piece.GetPieceId().ToUpper());
        }

        public List<string> GetEatenPieceIds()
        {
            return eaten.Select(p => p.GetPieceId()).ToList();
        }

        /// <summary>
        /// Takes the piece captured on (x, y) off the board. The server reports it after the
        /// capturing move, which has already put it in the eaten list; the capturer now standing
        /// there stays.
        /// </summary>
        public void RemovePieceAtXY(int x, int y)
        {
            var piece = GetPiece(x, y);
            if (piece != null && piece != lastMoved)
            {
                cells[x][y] = null;
                pieces.Remove(piece);
                eaten.Add(piece);
            }
        }

        /// <summary>
        /// The piece on (x, y) becomes id, e.g. a face-down piece the server revealed.
        /// </summary>
        public void UpdatePieceById(string id, int x, int y)
        {
            var piece = GetPiece(x, y);
            if (piece != null)
            {
                piece.SetPieceId(id);
            }
        }
    }
}
