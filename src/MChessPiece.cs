/*
 * Drives one pooled piece sprite for MChessBoard. It maps the engine's one-letter piece codes to a
 * type and sprite name, keeps the board index the board uses to find it, and marks whether it lies
 * in a captured grid. Sprite depth separates normal, raised and captured pieces. A click on an
 * uncaptured piece goes back to the board as PieceClicked with the stored index.
 */
using System.Collections.Generic;
using UnityEngine;

public class MChessPiece : MonoBehaviour {
	public const float START_ANIM_DURATION = 0.5f;
	public const float ANIM_DURATION = 0.25f;
	/// <summary>
	/// Sprite depths: captured pieces sit lowest, board pieces above them, and a moving piece on
	/// top.
	/// </summary>
	const int PIECE_CAPTURED_DEPTH = 4;
	const int PIECE_DEPTH = 5;
	const int PIECE_TOP = 10;

	public UISprite Sprite;

	private MChessPieceType type;
	[HideInInspector]
	public int Index;
	[HideInInspector]
	public bool Dragging = false;
	/// <summary>
	/// True only after CapturedDepth; Float and UnFloat clear it, which is how a reused pooled
	/// piece becomes clickable again.
	/// </summary>
	public bool Captured = false;
	private MChessBoard Board;

	private static Dictionary<string, int> lw;

	/// <summary>
	/// Shared list refilled by every GetFullBoardPiece call, so all callers get the same instance.
	/// </summary>
	private static List<string> FullBoardPieces = new List<string>();

	public void Init(MChessBoard board) {
		this.Board = board;
	}

	/// <summary>
	/// Throws UnityException through FromEngineType on an unknown code.
	/// </summary>
	public void SetPieceType(string type) {
		SetPieceType(FromEngineType(type));
	}

	/// <summary>
	/// A value outside the listed cases leaves the sprite name unchanged but is still stored as the
	/// type.
	/// </summary>
	public void SetPieceType(MChessPieceType type) {
		switch (type) {
		case MChessPieceType.RedKing:
			Sprite.spriteName = "RedKing";
			break;
		case MChessPieceType.RedAdvisor:
			Sprite.spriteName = "RedAdvisor";
			break;
		case MChessPieceType.RedBishop:
			Sprite.spriteName = "RedBishop";
			break;
		case MChessPieceType.RedRook:
			Sprite.spriteName = "RedRook";
			break;
		case MChessPieceType.RedKnight:
			Sprite.spriteName = "RedKnight";
			break;
		case MChessPieceType.RedCannon:
			Sprite.spriteName = "RedCannon";
			break;
		case MChessPieceType.RedPawn:
			Sprite.spriteName = "RedPawn";
			break;
		case MChessPieceType.BlackKing:
			Sprite.spriteName = "BlackKing";
			break;
		case MChessPieceType.BlackAdvisor:
			Sprite.spriteName = "BlackAdvisor";
			break;
		case MChessPieceType.BlackBishop:
			Sprite.spriteName = "BlackBishop";
			break;
		case MChessPieceType.BlackRook:
			Sprite.spriteName = "BlackRook";
			break;
		case MChessPieceType.BlackKnight:
			Sprite.spriteName = "BlackKnight";
			break;
		case MChessPieceType.BlackCannon:
			Sprite.spriteName = "BlackCannon";
			break;
		case MChessPieceType.BlackPawn:
			Sprite.spriteName = "BlackPawn";
			break;
		case MChessPieceType.Empty:
			Sprite.spriteName = "Empty";
			break;
		case MChessPieceType.EmptyRed:
			Sprite.spriteName = "EmptyRed";
			break;
		}
		this.type = type;
	}

	public MChessPieceType GetPieceType() {
		return type;
	}

	void OnClick() {
		if (!Captured) {
			Board.PieceClicked(Index);
		}
	}

	/// <summary>
	/// The numeric order matters: IsRedPiece and IsBlackPiece test the ranges 1-7 and 8-14.
	/// </summary>
	public enum MChessPieceType {
		EmptyRed = -1,
		Empty = 0,
		RedKing = 1,
		RedAdvisor = 2,
		RedBishop = 3,
		RedRook = 4,
		RedKnight = 5,
		RedCannon = 6,
		RedPawn = 7,
		BlackKing = 8,
		BlackAdvisor = 9,
		BlackBishop = 10,
		BlackRook = 11,
		BlackKnight = 12,
		BlackCannon = 13,
		BlackPawn = 14,
	}

	/// <summary>
	/// Returns the 32 codes of a full set, 16 upper case then 16 lower case, in the shared list.
	/// </summary>
	public static List<string> GetFullBoardPiece() {
		FullBoardPieces.Clear();
		FullBoardPieces.Add("R");
		FullBoardPieces.Add("R");
		FullBoardPieces.Add("H");
		FullBoardPieces.Add("H");
		FullBoardPieces.Add("C");
		FullBoardPieces.Add("C");
		FullBoardPieces.Add("E");
		FullBoardPieces.Add("E");
		FullBoardPieces.Add("A");
		FullBoardPieces.Add("A");
		FullBoardPieces.Add("K");
		FullBoardPieces.Add("P");
		FullBoardPieces.Add("P");
		FullBoardPieces.Add("P");
		FullBoardPieces.Add("P");
		FullBoardPieces.Add("P");
		FullBoardPieces.Add("r");
		FullBoardPieces.Add("r");
		FullBoardPieces.Add("h");
		FullBoardPieces.Add("h");
		FullBoardPieces.Add("c");
		FullBoardPieces.Add("c");
		FullBoardPieces.Add("e");
		FullBoardPieces.Add("e");
		FullBoardPieces.Add("a");
		FullBoardPieces.Add("a");
		FullBoardPieces.Add("k");
		FullBoardPieces.Add("p");
		FullBoardPieces.Add("p");
		FullBoardPieces.Add("p");
		FullBoardPieces.Add("p");
		FullBoardPieces.Add("p");
		return FullBoardPieces;
	}

	/// <summary>
	/// Upper-case letters give red types and lower-case letters give black types. Q, I, D, F, B and
	/// M map to EmptyRed, and their lower-case forms map to Empty; IsEmptyPiece reports both.
	/// </summary>
	public static MChessPieceType FromEngineType(string type) {
		switch (type) {
		case "R":
			return MChessPieceType.RedRook;
		case "Q":
			return MChessPieceType.EmptyRed;
		case "r":
			return MChessPieceType.BlackRook;
		case "q":
			return MChessPieceType.Empty;
		case "H":
			return MChessPieceType.RedKnight;
		case "I":
			return MChessPieceType.EmptyRed;
		case "h":
			return MChessPieceType.BlackKnight;
		case "i":
			return MChessPieceType.Empty;
		case "C":
			return MChessPieceType.RedCannon;
		case "D":
			return MChessPieceType.EmptyRed;
		case "c":
			return MChessPieceType.BlackCannon;
		case "d":
			return MChessPieceType.Empty;
		case "E":
			return MChessPieceType.RedBishop;
		case "F":
			return MChessPieceType.EmptyRed;
		case "e":
			return MChessPieceType.BlackBishop;
		case "f":
			return MChessPieceType.Empty;
		case "A":
			return MChessPieceType.RedAdvisor;
		case "B":
			return MChessPieceType.EmptyRed;
		case "a":
			return MChessPieceType.BlackAdvisor;
		case "b":
			return MChessPieceType.Empty;
		case "K":
			return MChessPieceType.RedKing;
		case "k":
			return MChessPieceType.BlackKing;
		case "P":
			return MChessPieceType.RedPawn;
		case "M":
			return MChessPieceType.EmptyRed;
		case "p":
			return MChessPieceType.BlackPawn;
		case "m":
			return MChessPieceType.Empty;
		}
		throw new UnityException("Unknown piece type " + type);
	}

	/// <summary>
	/// EmptyRed counts as red and Empty as black, so a piece of unknown identity still goes to the
	/// right captured grid.
	/// </summary>
	public bool IsRedPiece() {
		return type == MChessPieceType.EmptyRed || (type >= MChessPieceType.RedKing && type <= MChessPieceType.RedPawn);
	}

	public bool IsBlackPiece() {
		return type == MChessPieceType.Empty || (type >= MChessPieceType.BlackKing && type <= MChessPieceType.BlackPawn);
	}

	public bool IsEmptyPiece() {
		return type == MChessPieceType.Empty || type == MChessPieceType.EmptyRed;
	}

	public void SetPositionIndex(Vector3 localPos, int index) {
		this.gameObject.transform.localPosition = localPos;
		this.Index = index;
	}

	/// <summary>
	/// Index changes at once while the tween runs, so lookups by Index already see the destination.
	/// </summary>
	public void AnimatePiecePositionIndex(Vector3 localPos, int index, bool slow = false) {
		TweenPosition.Begin(this.gameObject, slow ? START_ANIM_DURATION : ANIM_DURATION, localPos);
		this.Index = index;
	}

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
