/*
 * Holds the integer codes shared by the engine and its callers: the response codes passed to
 * reportResponse, the game modes, the claim values and the piece codes.
 */
namespace CSharpCChessEngine {

	/**
	 * A list of constants shared by the engine and its callers.
	 */
	public class EngineConstant {
		
		/*
		 * Response constant
		 */

	    public const int RESP_ILLEGAL = 1;

	    /// <summary>
	    /// The plain codes (MOVE, CAPTURE, CHECK) follow a human move in makeMove; the forms ending
	    /// in 2 follow a computer move in thinkingRes.
	    /// </summary>
	    public const int RESP_MOVE = 2;

	    public const int RESP_MOVE2 = 3;

	    public const int RESP_CAPTURE = 4;

	    public const int RESP_CAPTURE2 = 5;

	    public const int RESP_CHECK = 6;

	    public const int RESP_CHECK2 = 7;

	    public const int RESP_WIN = 8;

	    public const int RESP_DRAW = 9;

	    public const int RESP_DRAW_100 = 10;
	    
	    public const int RESP_DRAW_OFFER = 11;

	    public const int RESP_LOSS = 12;
	    
	    public const int RESP_TOO_MANY_MOVES = 13;
	    
	    public const int RESP_ENGINE_RESIGN = 14;

		
		/*
		 * Game mode constant
		 */

	    public const int GAME_MODE_RED = 0;
	    
	    public const int GAME_MODE_BLACK = 1;
	    
	    public const int GAME_MODE_2P = 2;

	    public const int GAME_MODE_ONLINE_RED = 3;
	    
	    /// <summary>
	    /// setGameMode clamps modes to GAME_MODE_RED..GAME_MODE_ONLINE_BLACK, so these values must
	    /// stay contiguous from 0 to 4.
	    /// </summary>
	    public const int GAME_MODE_ONLINE_BLACK = 4;
		
		
		/// <summary>
		/// Maps a claim to a text key; CLAIM_NONE and any unknown value give an empty string.
		/// </summary>
		public static string ClaimToString(int claim)
		{
			switch (claim) {
				
				case CLAIM_NONE: {
					return string.Empty;
				}
				
				case CLAIM_WIN:
				{
					return "winLc";
				}
				
				case CLAIM_DRAW:
				{
					return "drawLc";
				}
				
				case CLAIM_LOSE:
				{
					return "loseLc";
				}
			}
			
			return string.Empty;
		}
		
		public const int CLAIM_NONE = 0;
		
		public const int CLAIM_WIN = 1;
		
		public const int CLAIM_DRAW = 2;
		
		public const int CLAIM_LOSE = 3;

		public const int PIECE_NONE = 0;
		/// <summary>
		/// Red codes are 8..14 and black codes are 16..22. EngineApi's range checks rely on these
		/// blocks being contiguous, and code 15 counts as no piece.
		/// </summary>
		public const int	PIECE_RED_KING = 8;
		public const int	PIECE_RED_ADVISOR = 9;
		public const int	PIECE_RED_BISHOP = 10;
		public const int	PIECE_RED_KNIGHT = 11;
		public const int	PIECE_RED_ROOK = 12;
		public const int	PIECE_RED_CANNON = 13;
		public const int	PIECE_RED_PAWN = 14;

		public const int	PIECE_BLACK_KING = 16;
		public const int	PIECE_BLACK_ADVISOR = 17;
		public const int	PIECE_BLACK_BISHOP = 18;
		public const int	PIECE_BLACK_KNIGHT = 19;
		public const int	PIECE_BLACK_ROOK = 20;
		public const int	PIECE_BLACK_CANNON = 21;
		public const int	PIECE_BLACK_PAWN = 22;

	} /* end of class */
}
