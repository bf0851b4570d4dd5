/*
 * Converts an NGUI click into Pointer's local position and passes it to the board, ignoring clicks
 * in bot mode.
 */
using UnityEngine;

public class BoardClick : MonoBehaviour
{
	public CaroBoard Board;
	public Camera _camera;
	public Transform Pointer;

	void OnClick()
	{
        if (!Constants.BOT_MODE)
        {
            Pointer.position = _camera.ScreenToWorldPoint(UICamera.currentTouch.pos);

            Vector3 p = Pointer.localPosition;
            Board.ReportBoardClick(p);
        }
	}
}
