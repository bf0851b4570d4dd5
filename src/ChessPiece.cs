/*
 * Shows one chess piece as a sprite on the board and maps engine piece codes to display types and
 * sprite names. A piece is first bound to its board with Init, then given a type and a square
 * index. Clicks are passed on to the board by index unless the piece is captured or bot mode is
 * on. Sprite depth puts a captured piece below resting pieces and a floated piece above both.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChessPiece : MonoBehaviour {
    public const float START_ANIM_DURATION = 0.5f;
    public const float ANIM_DURATION = 0.25f;
    private const int PIECE_CAPTURED_DEPTH = 4;
    private const int PIECE_DEPTH = 5;
    private const int PIECE_TOP = 10;

    public UISprite Sprite;

    /// <summary>
    /// Stays None until a SetPieceType overload runs; IsWhitePiece and IsBlackPiece both return
    /// false for None.
    /// </summary>
    private ChessPieceType type = ChessPieceType.None;
    [HideInInspector]
    public int Index;
    [HideInInspector]
    public bool Dragging;

    public bool Captured;

    private ChessBoard Board;

    /// <summary>
    /// Must run before any click reaches OnClick, which calls through Board.
    /// </summary>
    public void Init(ChessBoard board) {
        this.Board = board;
    }

    public void SetPieceType(int type) {
        SetPieceType(FromEngineType(type));
    }

    /// <summary>
    /// None clears the sprite name. A value outside the switch leaves the old sprite showing but
    /// still sets type.
    /// </summary>
    public void SetPieceType(ChessPieceType type) {

        switch (type) {
            case ChessPieceType.WhiteKing: Sprite.spriteName = "WhiteKing"; break;
            case ChessPieceType.WhiteQueen: Sprite.spriteName = "WhiteQueen"; break;
            case ChessPieceType.WhiteBishop: Sprite.spriteName = "WhiteBishop"; break;
            case ChessPieceType.WhiteRook: Sprite.spriteName = "WhiteRook"; break;
            case ChessPieceType.WhiteKnight: Sprite.spriteName = "WhiteKnight"; break;
            case ChessPieceType.WhitePawn: Sprite.spriteName = "WhitePawn"; break;
            case ChessPieceType.BlackKing: Sprite.spriteName = "CBlackKing"; break;
            case ChessPieceType.BlackQueen: Sprite.spriteName = "CBlackQueen"; break;
            case ChessPieceType.BlackBishop: Sprite.spriteName = "CBlackBishop"; break;
            case ChessPieceType.BlackRook: Sprite.spriteName = "CBlackRook"; break;
            case ChessPieceType.BlackKnight: Sprite.spriteName = "CBlackKnight"; break;
            case ChessPieceType.BlackPawn: Sprite.spriteName = "CBlackPawn"; break;
            case ChessPieceType.None: Sprite.spriteName = string.Empty; break;
        }

        this.type = type;
    }

    public ChessPieceType GetPieceType() {
        return type;
    }

    /// <summary>
    /// Nothing in this class calls it. Captured pieces and bot mode swallow the click, so the board
    /// only hears about live pieces in normal play.
    /// </summary>
    private void OnClick() {
        if (!Captured && !Constants.BOT_MODE) {
            Board.PieceClicked(Index);
        }
    }

    public enum ChessPieceType {
        None = 0,
        WhiteKing = 1,
        WhiteQueen = 2,
        WhiteBishop = 3,
        WhiteRook = 4,
        WhiteKnight = 5,
        WhitePawn = 6,
        BlackKing = 7,
        BlackQueen = 8,
        BlackBishop = 9,
        BlackRook = 10,
        BlackKnight = 11,
        BlackPawn = 12
    }

    /// <summary>
    /// One shared list is cleared and refilled on every call, so a list returned earlier changes
    /// when the method runs again.
    /// </summary>
    static  List<int> FullBoardPieces = new List<int>();
    /// <summary>
    /// Returns 32 engine codes: 16 in the 7–12 range (two each of 10, 11 and 9, one each of 7 and
    /// 8, eight 12s), then the same pattern in 1–6.
    /// </summary>
    public static List<int> GetFullBoardPiece() {
        FullBoardPieces.Clear();
        FullBoardPieces.Add(10);
        FullBoardPieces.Add(10);

        FullBoardPieces.Add(11);
        FullBoardPieces.Add(11);

        FullBoardPieces.Add(9);
        FullBoardPieces.Add(9);

        FullBoardPieces.Add(7);
        FullBoardPieces.Add(8);

        FullBoardPieces.Add(12);
        FullBoardPieces.Add(12);
        FullBoardPieces.Add(12);
        FullBoardPieces.Add(12);
        FullBoardPieces.Add(12);
        FullBoardPieces.Add(12);
        FullBoardPieces.Add(12);
        FullBoardPieces.Add(12);

        FullBoardPieces.Add(4);
        FullBoardPieces.Add(4);

        FullBoardPieces.Add(5);
        FullBoardPieces.Add(5);

        FullBoardPieces.Add(3);
        FullBoardPieces.Add(3);

        FullBoardPieces.Add(1);
        FullBoardPieces.Add(2);

        FullBoardPieces.Add(6);
        FullBoardPieces.Add(6);
        FullBoardPieces.Add(6);
        FullBoardPieces.Add(6);
        FullBoardPieces.Add(6);
        FullBoardPieces.Add(6);
        FullBoardPieces.Add(6);
        FullBoardPieces.Add(6);

        return FullBoardPieces; ;
    }


    /// <summary>
    /// Engine codes are not the enum values. Engine 3 gives WhiteRook (enum 4) and engine 4 gives
    /// WhiteBishop (enum 3); the black codes 9 and 10 are swapped the same way. Codes outside 0–12
    /// throw.
    /// </summary>
    public static ChessPieceType FromEngineType(int type) {
        switch (type) {
            case 0: return ChessPieceType.None;
            case 1: return ChessPieceType.WhiteKing;
            case 4: return ChessPieceType.WhiteBishop;
            case 5: return ChessPieceType.WhiteKnight;
            case 6: return ChessPieceType.WhitePawn;
            case 2: return ChessPieceType.WhiteQueen;
            case 3: return ChessPieceType.WhiteRook;
            case 7: return ChessPieceType.BlackKing;
            case 10: return ChessPieceType.BlackBishop;
            case 11: return ChessPieceType.BlackKnight;
            case 12: return ChessPieceType.BlackPawn;
            case 8: return ChessPieceType.BlackQueen;
            case 9: return ChessPieceType.BlackRook;
            default: throw new UnityException("Unknown piece type " + type);
        }
    }

    public bool IsWhitePiece() {
        // Relies on enum order: white types are 1–6 and black types 7–12.
        return type >= ChessPieceType.WhiteKing && type <= ChessPieceType.WhitePawn;
    }

    public bool IsBlackPiece() {
        return type >= ChessPieceType.BlackKing && type <= ChessPieceType.BlackPawn;
    }

    public void SetPositionIndex(Vector3 localPos, int index) {
        this.gameObject.transform.localPosition = localPos;
        Index = index;
    }

    /// <summary>
    /// Index changes at once while the tween is still moving the piece, so board logic sees the new
    /// square before the motion ends.
    /// </summary>
    public void AnimatePiecePositionIndex(Vector3 localPos, int index, bool slow = false) {
        TweenPosition.Begin(this.gameObject, slow ? START_ANIM_DURATION : ANIM_DURATION, localPos);
        Index = index;
    }

    /// <summary>
    /// Depth 10 draws the piece above resting pieces at 5 and captured ones at 4. Float and UnFloat
    /// both clear Captured; only CapturedDepth sets it.
    /// </summary>
    public void Float() {      
        Sprite.depth = PIECE_TOP;
        Captured = false;
    }

    public void UnFloat() {       
        Sprite.depth = PIECE_DEPTH;
        Captured = false;
    }

    public void CapturedDepth() {
        Sprite.depth = PIECE_CAPTURED_DEPTH;
        Captured = true;
    }

}
