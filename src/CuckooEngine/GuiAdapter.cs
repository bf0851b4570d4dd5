/*
 * Implements GUIInterface with empty bodies, so board updates, status text, selections and hints
 * are all discarded. The only work is calling free on positions passed to setPosition and newGame.
 */
using System;

namespace CuckooEngine
{
    public class GuiAdapter : GUIInterface
    {
        public GuiAdapter()
        {
        }

        public void setPosition(int moveNum, Move lastM, string lastMoveStr, Position pos, bool undo)
        {
            pos.free();
        }

        public void newGame(Position pos)
        {
            pos.free();
        }

        public void setSelection(int sq)
        {
        }

        public void setStatusString(String str)
        {
        }

        public void setMoveListString(String str)
        {
        }

        public void setThinkingString(String str)
        {
        }

        public bool showThinking()
        {
            // Reports that thinking output is not shown.
            return false;
        }

        public void requestPromotePiece(bool white)
        {
        }

        /// <summary>
        /// The action passed here is neither run nor stored.
        /// </summary>
        public void runOnUIThread(Action runnable)
        {
        }

        public void reportInvalidMove(Move m)
        {
        }

        public void onHintMove(Move m, String moveStr)
        {
        }

        public void executeRunnables()
        {
        }
    }
}
