// Stands in for the missing part of the vendored chess engine: its small enums.
namespace CuckooEngine
{
    /// <summary>The controller never moves by itself in any mode; P2P (2) is the one the board uses.</summary>
    public enum GameMode { White = 0, Black = 1, P2P = 2, ComOnly = 3, EasyAI = 4 }

    /// <summary>
    /// WHITE_MATE: white has mated black. WHITE_STALEMATE: white, to move, is stalemated.
    /// DRAW_AGREE and RESIGN_* are never produced here (nothing offers a draw or resigns).
    /// </summary>
    public enum GameState
    {
        ALIVE, WHITE_MATE, BLACK_MATE, WHITE_STALEMATE, BLACK_STALEMATE,
        DRAW_REP, DRAW_50, DRAW_NO_MATE, DRAW_AGREE, RESIGN_WHITE, RESIGN_BLACK
    }

    public enum PromoteChoice { Queen = 0, Rook = 1, Bishop = 2, Knight = 3 }

    public class ParamBase
    {
        public enum Type { CHECK, COMBO }
        public string name;
        public Type type;
        public bool visible;
    }
}
