/*
 * One selectable piece in the promotion dialog; its Type picks the sprite shown and is what the
 * dialog reports once this piece is confirmed. Clicks are forwarded to Dialog, which calls
 * SetSelected on the old and new pieces.
 */
using CuckooEngine;
using UnityEngine;

public class PromotePiece : MonoBehaviour {
    public DialogPromotePiece Dialog;
    public UISprite           Sprite;
    public PromoteChoice      Type;

    private bool selected;

    /// <summary>
    /// The sprite name depends on both Type and color; a Type outside the four handled cases leaves
    /// the current sprite as it was.
    /// </summary>
    public void ChangeColor(bool white) {
        if (white) {
            if (Type == PromoteChoice.Queen) {
                Sprite.spriteName = "WhiteQueen";
            } else if (Type == PromoteChoice.Rook) {
                Sprite.spriteName = "WhiteRook";
            } else if (Type == PromoteChoice.Bishop) {
                Sprite.spriteName = "WhiteBishop";
            } else if (Type == PromoteChoice.Knight) {
                Sprite.spriteName = "WhiteKnight";
            }
        } else {
            if (Type == PromoteChoice.Queen) {
                Sprite.spriteName = "CBlackQueen";
            } else if (Type == PromoteChoice.Rook) {
                Sprite.spriteName = "CBlackRook";
            } else if (Type == PromoteChoice.Bishop) {
                Sprite.spriteName = "CBlackBishop";
            } else if (Type == PromoteChoice.Knight) {
                Sprite.spriteName = "CBlackKnight";
            }
        }
    }

    void OnClick() {
        Dialog.PieceClick(this);
    }

    public void SetSelected(bool selected) {
        this.selected = selected;
        // Unselected pieces are drawn at 35% opacity, so the selected one stands out at full
        // opacity.
        if (selected) {
            Sprite.alpha = 1.0f;
        } else {
            Sprite.alpha = 0.35f;
        }
    }
}
