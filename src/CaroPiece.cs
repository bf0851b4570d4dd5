/*
 * A pooled board piece: setting IsXPiece swaps the sprite and tint between X and O,
 * SetPositionIndex places the piece and records its cell, and SetPending draws it at half opacity
 * for an unconfirmed tap.
 */
using UnityEngine;

public class CaroPiece : MonoBehaviour {
  public UISprite PieceSprite;

  private bool isXPiece;

  public static Color xColor = new Color(29 / 255f, 143 / 255f, 0);
  public static Color oColor = new Color(238 / 255f, 39 / 255f, 39 / 255f);

  public bool IsXPiece {
    get { return isXPiece; }
    set {
      isXPiece = value;
      if (isXPiece) {
        PieceSprite.spriteName = "caro_x";
        PieceSprite.color = xColor;
      } else {
        PieceSprite.spriteName = "caro_o";
        PieceSprite.color = oColor;
      }
    }
  }

  /// <summary>
  /// The cell index from CaroBoard.GetIndex, y * 19 + x, e.g. 41 for column 3, row 2.
  /// </summary>
  public int Index { get; private set; }
  public bool Pending { get; private set; }

  CaroBoard Board;

  public void Init(CaroBoard caroBoard) {
    this.Board = caroBoard;
  }

  public void SetPositionIndex(Vector3 localPos, int index) {
    gameObject.transform.localPosition = localPos;
    Index = index;
  }

  public void SetPending(bool pending) {
    this.Pending = pending;
    PieceSprite.alpha = pending ? 0.5f : 1f;
  }
}
