/*
 * Displays one pooled xiangqi piece: it shows the sprite for its type, tracks the board index it
 * sits on, and forwards clicks to its CChessBoard. Engine integer codes reach it through
 * FromEngineType. Sprite depth doubles as state, since Float, UnFloat and CapturedDepth also set
 * or clear Captured. The board either places it instantly or tweens it, and Index is updated at
 * once in both cases.
 */
using System.Collections.Generic;
using UnityEngine;

public class CChessPiece : MonoBehaviour
{
    public const float START_ANIM_DURATION = 0.5f;
    public const float ANIM_DURATION = 0.25f;
    /// <summary>
    /// Draw order: captured pieces (4) sit below normal pieces (5), which sit below a moving piece
    /// (10).
    /// </summary>
    private const int PIECE_CAPTURED_DEPTH = 4;
    private const int PIECE_DEPTH = 5;
    private const int PIECE_TOP = 10;
    public enum CChessPieceType
    {
        None,
        RedKing,
        RedAdvisor,
        RedBishop,
        RedRook,
        RedKnight,
        RedCannon,
        RedPawn,
        BlackKing,
        BlackAdvisor,
        BlackBishop,
        BlackRook,
        BlackKnight,
        BlackCannon,
        BlackPawn,
    }

    /// <summary>
    /// A single static list that every call to GetFullBoardPiece clears and refills.
    /// </summary>
    private static List<int> FullBoardPieces = new List<int>();

    public UISprite Sprite;

    /// <summary>
    /// Board index as row * 9 + column, set by SetPositionIndex and AnimatePiecePositionIndex.
    /// </summary>
    [HideInInspector]
    public int Index;
    [HideInInspector]
    public bool Dragging;
    /// <summary>
    /// Set only by CapturedDepth, and cleared by Float and UnFloat.
    /// </summary>
    public bool Captured = false;
    private CChessPieceType type;
    private CChessBoard Board;

    /// <summary>
    /// Must be called before any click, because OnClick goes through Board.
    /// </summary>
    public void Init(CChessBoard board)
    {
        Board = board;
    }

    public void SetPieceType(int type) {
		// An unknown code throws inside FromEngineType before the sprite changes.
		SetPieceType(FromEngineType(type));
	}
		
    public void SetPieceType(CChessPieceType type)
    {
        // Each sprite name is the enum member's name; None empties the sprite.
        switch (type)
        {
            case CChessPieceType.RedKing:
                Sprite.spriteName = "RedKing";
                break;
            case CChessPieceType.RedAdvisor:
                Sprite.spriteName = "RedAdvisor";
                break;
            case CChessPieceType.RedBishop:
                Sprite.spriteName = "RedBishop";
                break;
            case CChessPieceType.RedRook:
                Sprite.spriteName = "RedRook";
                break;
            case CChessPieceType.RedKnight:
                Sprite.spriteName = "RedKnight";
                break;
            case CChessPieceType.RedCannon:
                Sprite.spriteName = "RedCannon";
                break;
            case CChessPieceType.RedPawn:
                Sprite.spriteName = "RedPawn";
                break;
            case CChessPieceType.BlackKing:
                Sprite.spriteName = "BlackKing";
                break;
            case CChessPieceType.BlackAdvisor:
                Sprite.spriteName = "BlackAdvisor";
                break;
            case CChessPieceType.BlackBishop:
                Sprite.spriteName = "BlackBishop";
                break;
            case CChessPieceType.BlackRook:
                Sprite.spriteName = "BlackRook";
                break;
            case CChessPieceType.BlackKnight:
                Sprite.spriteName = "BlackKnight";
                break;
            case CChessPieceType.BlackCannon:
                Sprite.spriteName = "BlackCannon";
                break;
            case CChessPieceType.BlackPawn:
                Sprite.spriteName = "BlackPawn";
                break;
            case CChessPieceType.None:
                Sprite.spriteName = string.Empty;
                break;
        }
        this.type = type;
    }

    public CChessPieceType GetPieceType()
    {
        return type;
    }

    private void OnClick()
    {
        // Captured pieces and bot mode ignore clicks.
        if (!Captured && !Constants.BOT_MODE)
        {
            Board.PieceClicked(Index);
        }
    }

    public static List<int> GetFullBoardPiece()
    {
        // Returns the same shared instance, so a list returned earlier is reset by the next call.
        // Through FromEngineType the 32 codes give each side one king, two each of advisor,
        // bishop, knight, rook and cannon, and five pawns. Example: a board holding only four red
        // pawns (14) leaves one 14 in the list after AnimateStart removes its codes.
        FullBoardPieces.Clear();
        FullBoardPieces.Add(17);        
        FullBoardPieces.Add(17);        
        FullBoardPieces.Add(18);        
        FullBoardPieces.Add(18);        
        FullBoardPieces.Add(21);        
        FullBoardPieces.Add(21);        
        FullBoardPieces.Add(16);        
        FullBoardPieces.Add(19);        
        FullBoardPieces.Add(19);        
        FullBoardPieces.Add(22);        
        FullBoardPieces.Add(22);        
        FullBoardPieces.Add(22);        
        FullBoardPieces.Add(22);        
        FullBoardPieces.Add(22);        
        FullBoardPieces.Add(20);        
        FullBoardPieces.Add(20);
        FullBoardPieces.Add(9);
        FullBoardPieces.Add(9);
        FullBoardPieces.Add(10);
        FullBoardPieces.Add(10);
        FullBoardPieces.Add(13);
        FullBoardPieces.Add(13);
        FullBoardPieces.Add(8);
        FullBoardPieces.Add(11);
        FullBoardPieces.Add(11);
        FullBoardPieces.Add(14);
        FullBoardPieces.Add(14);
        FullBoardPieces.Add(14);
        FullBoardPieces.Add(14);
        FullBoardPieces.Add(14);
        FullBoardPieces.Add(12);
        FullBoardPieces.Add(12);
        return FullBoardPieces;
    }
    public static CChessPieceType FromEngineType(int type)
    {
        // Accepts codes 0, 8–14 and 16–22; any other code, such as 15, throws a UnityException.
        switch (type)
        {
            case 0:
                return CChessPieceType.None;
            case 8:
                return CChessPieceType.RedKing;
            case 9:
                return CChessPieceType.RedAdvisor;
            case 10:
                return CChessPieceType.RedBishop;
            case 11:
                return CChessPieceType.RedKnight;
            case 12:
                return CChessPieceType.RedRook;
            case 13:
                return CChessPieceType.RedCannon;
            case 14:
                return CChessPieceType.RedPawn;
            case 16:
                return CChessPieceType.BlackKing;
            case 17:
                return CChessPieceType.BlackAdvisor;
            case 18:
                return CChessPieceType.BlackBishop;
            case 19:
                return CChessPieceType.BlackKnight;
            case 20:
                return CChessPieceType.BlackRook;
            case 21:
                return CChessPieceType.BlackCannon;
            case 22:
                return CChessPieceType.BlackPawn;
        }
        throw new UnityException("Unknown piece type " + type);
    }

    public bool IsRedPiece()
    {
        // Relies on the enum order, where the red members run contiguously from RedKing to RedPawn
        // and None falls outside.
        return type >= CChessPieceType.RedKing && type <= CChessPieceType.RedPawn;
    }

    public bool IsBlackPiece()
    {
        return type >= CChessPieceType.BlackKing && type <= CChessPieceType.BlackPawn;
    }

    public void SetPositionIndex(Vector3 localPos, int index)
    {
        gameObject.transform.localPosition = localPos;
        Index = index;
    }

    public void AnimatePiecePositionIndex(Vector3 localPos, int index, bool slow = false)
    {
        // Index changes right away while the tween keeps running; slow uses 0.5 s instead of 0.25
        // s.
        TweenPosition.Begin(gameObject, slow ? START_ANIM_DURATION : ANIM_DURATION, localPos);
        Index = index;
    }

    public void Float()
    {
        Sprite.depth = PIECE_TOP;
        Captured = false;
    }

    public void UnFloat()
    {
        Sprite.depth = PIECE_DEPTH;
        Captured = false;
    }

    public void CapturedDepth()
    {
        Sprite.depth = PIECE_CAPTURED_DEPTH;
        Captured = true;
    }
}
