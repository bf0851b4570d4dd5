/*
 * Runs the pawn promotion choice. Show recolors the four piece buttons for the promoting side and
 * makes Queen the default in currentSelected. PieceClick moves the highlight, and OkClick hides
 * the dialog and reports the chosen type to Board. In bot mode a coroutine waits half a second and
 * reports Queen, whatever is highlighted.
 */
using System.Collections;
using UnityEngine;

using CuckooEngine;

public class DialogPromotePiece : MonoBehaviour {
    public ChessBoard   Board;
    public PromotePiece Queen;
    public PromotePiece Rook;
    public PromotePiece Bishop;
    public PromotePiece Knight;

    /// <summary>
    /// Set only by Show and PieceClick, and PieceClick reads it first, so Show must run before any
    /// piece is clicked.
    /// </summary>
    private PromotePiece currentSelected;

    public void Show(bool white) {
        gameObject.SetActive(true);

        Queen.ChangeColor(white);
        Rook.ChangeColor(white);
        Bishop.ChangeColor(white);
        Knight.ChangeColor(white);

        Queen.SetSelected(true);

        Rook.SetSelected(false);
        Bishop.SetSelected(false);
        Knight.SetSelected(false);

        currentSelected = Queen;

        if (Constants.BOT_MODE) {
            Root.RootStartCoroutine(botChoice());
        }
    }

    private IEnumerator botChoice() {
        yield return new WaitForSeconds(0.5f);

        Hide();
        Board.ReportPromotePiece(PromoteChoice.Queen);
    }


    public void Hide() {
        gameObject.SetActive(false);
    }

    public void OkClick() {
        Hide();
        Board.ReportPromotePiece(currentSelected.Type);
    }

    public void PieceClick(PromotePiece p) {
        currentSelected.SetSelected(false);
        p.SetSelected(true);
        currentSelected = p;
    }
}
