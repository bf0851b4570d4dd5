/*
 * String constants for command results: acknowledgement, error, no value and end of game.
 */
using System ;
using UnityEngine ;

using Random = System.Random ;

namespace MCommon {
	public class CommandMessage 
	{
		public static readonly string OK = "ok";
		public static readonly string ERROR = "error";
		public static readonly string NONE = string.Empty;
		public static readonly string END_GAME = "end_game";

        public CommandMessage()
        {
        }
    }
}
