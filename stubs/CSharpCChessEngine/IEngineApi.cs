// Stands in for the missing IEngineApi of the vendored Chinese-chess engine: the part of EngineApi its boards call.
using System.Collections.Generic;

namespace CSharpCChessEngine
{
    public interface IEngineApi
    {
        bool init();
        void setGameMode(int mode);
        void setCallBack(IEngineCallBack engineCallBack);
        void newGame();
        void loadGame(string fen);
        bool inCheck();
        bool isValidMove(int move);
        void makeMove(int mv);
        List<int> getPossibleMoves(int src);
        bool requestHint(int hintTimeMillis);
        void update();
        void setLv(int lv);
    }
}
