/*
 * Integer codes for the two sides: RED is 0, BLACK is 1.
 */
using System ;
using UnityEngine ;

using Random = System.Random ;

namespace MCommon {
    public class PieceColor
    {
		public static readonly int RED = 0;
		public static readonly int BLACK = 1;

        public PieceColor()
        {
        }
    }
}
