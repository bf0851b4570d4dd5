/*
 * Marker on a target square; a tap on it goes to ChessBoard.
 */
using UnityEngine;

public class ChessPossibleMove : MonoBehaviour
{
	public ChessBoard Board;
    public int Index;

	void OnClick()
	{
		Board.PossibleMoveClicked(Index);
	}
}
