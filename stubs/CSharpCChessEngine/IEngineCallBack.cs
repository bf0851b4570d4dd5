// Stands in for the missing IEngineCallBack of the vendored Chinese-chess engine: what EngineApi reports to its board.
namespace CSharpCChessEngine
{
    public interface IEngineCallBack
    {
        /// <summary>-1 red wins, 0 draw, 1 black wins.</summary>
        void reportGameOver(int gameState);

        /// <summary>Screen coordinates of the suggested move, delivered from EngineApi.update().</summary>
        void reportHintMove(int fx, int fy, int tx, int ty);

        /// <summary>One of EngineConstant.RESP_*.</summary>
        void reportResponse(int resp);

        void updateBoard(int moveNum, bool redMove, int[] board, Move lastMove, Move redoMove, Move undoMove);
    }
}
