/*
 * Clickable move marker that reports its stored index to CChessBoard.
 */
using UnityEngine;

public class CChessPossibleMove : MonoBehaviour
{
    public CChessBoard Board;
    public int Index;

    private void OnClick()
    {
        Board.PossibleMoveClicked(Index);
    }
}
