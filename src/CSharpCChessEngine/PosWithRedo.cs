using System.Collections.Generic;

namespace CSharpCChessEngine
{

    /**
     * This is a Position that support redo. How ever redo is NOT the opposite of undo in the general sense.
     * For example, makeMove(m1), undoMove(), makeMove(m1) then redoMove(), will cause an inconsistency.
     */
    public class PosWithRedo : Position
    {

        private List<int> undoMoveList = new List<int>(64);

        public PosWithRedo()
        {

        }

        public bool makeMoveAndRecord(int mv)
        {
            if (makeMove(mv))
            {
                // A new move drops the redo history, so redo only replays undone moves while no
                // fresh move was made in between.
                undoMoveList.Clear();
                return true;
            }
            return false;
        }

        public bool redoAndRecord()
        {
            if (undoMoveList.Count > 0)
            {
                int mv = undoMoveList[undoMoveList.Count - 1];
                undoMoveList.RemoveAt(undoMoveList.Count - 1);

                // The stored move is checked against the current position again before it is
                // replayed.
                if (Move.isValid(mv)
                        && legalMove(mv)
                        && makeMove(mv))
                {
                    return true;
                }
            }
            return false;
        }


        public bool undoAndRecord()
        {
            if (undoMakeMove())
            {
                // After undo, moveNum points at the undone move in mvList.
                undoMoveList.Add(mvList[moveNum]);
                return true;
            }
            return false;
        }


    } /* end of class */
}
