/*
 * Relays a click on a move marker to the board, passing its index.
 */
using UnityEngine;

public class MChessPossibleMove : MonoBehaviour {
	public MChessBoard Board;
	public int Index;

	void OnClick() {
		Board.PossibleMoveClicked(Index);
	}
}
