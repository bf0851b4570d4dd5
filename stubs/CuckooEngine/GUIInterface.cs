// Stands in for the missing part of the vendored chess engine: what the controller calls on its GUI.
using System;

namespace CuckooEngine
{
    /// <summary>
    /// Every call but runOnUIThread is made on the caller's (UI) thread; the hint search reaches
    /// the GUI only through runOnUIThread. Each Position handed over is a pooled copy the GUI frees.
    /// </summary>
    public interface GUIInterface
    {
        void newGame(Position pos);
        void setPosition(int moveNum, Move lastMove, string lastMoveStr, Position pos, bool undo);
        void setSelection(int sq);
        void setStatusString(string str);
        void setMoveListString(string str);
        void setThinkingString(string str);
        bool showThinking();
        void requestPromotePiece(bool white);
        void runOnUIThread(Action runnable);
        void reportInvalidMove(Move m);
        void onHintMove(Move m, string moveStr);
    }
}
