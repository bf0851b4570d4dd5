// Stand-in for the gomoku engine's piece type: what a cell of OXGame holds.
namespace EldaFen
{
	// O and X are 0 and 1, so the computer player can index by piece and take the opponent as 1 - p.
	public enum OXPiece { O_Player = 0, X_Player = 1, EMPTY = 2, WRONG = 3 }
}
