namespace CSharpCChessEngine
{

	/**
	 * Represent all information of a game. The object can be used to save and resume a match to continue playing.
	 */
	public class GameState
	{
		public int movePlayed;

		/// <summary>
		/// Holds the first movePlayed entries of the position's move list, in the order played.
		/// </summary>
		public int[] moveSequence;
	} /* end of class */
}
