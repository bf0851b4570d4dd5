// Stand-in game server: the rules of one online game, each run through the game's own engine.
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace GameServer
{
	/// <summary>
	/// One game in progress. Commands are in the notation the boards send through GeneralBoard.DoMove
	/// and replay in OnPlayerMove; State is what their OnMatchStart reads. The first player is white,
	/// red or X.
	/// </summary>
	public interface IGameEngine
	{
		/// <summary>Plays the command for the side to move; false (and no change) when the engine refuses it.</summary>
		bool Move(string command);

		/// <summary>Null while the game goes on.</summary>
		GameEnd End { get; }

		/// <summary>The position in the board's state format.</summary>
		string State { get; }

		/// <summary>The answer to sendCommand, or null for a command the game does not know.</summary>
		string Command(string command);

		/// <summary>The onEnginePush data of the last move for its mover (true) or for the others; null when it shows them nothing.</summary>
		string Revealed(bool mover) => null;
	}

	public class GameEnd
	{
		/// <summary>-1 the first player won, 0 a draw, 1 the second player won.</summary>
		public readonly int Result;
		public readonly GameOverReason Reason;

		public GameEnd(int result, GameOverReason reason)
		{
			Result = result;
			Reason = reason;
		}
	}

	public static class GameEngines
	{
		/// <summary>The games played online, each making a new game at its start from the room setting (and the random that deals hidden pieces).</summary>
		private static readonly Dictionary<GameId, Func<JSONNode, Random, IGameEngine>> games = new Dictionary<GameId, Func<JSONNode, Random, IGameEngine>>
		{
			{ GameId.CHESS, (s, r) => new ChessGame() },
			{ GameId.CHINESE_CHESS, (s, r) => new XiangqiGame() },
			{ GameId.MYSTERIOUS_CHESS, (s, r) => new MysteriousChessGame(s["hideCapturedPiece"].AsInt != 0, r) },
			{ GameId.CARO, (s, r) => new CaroGame(s["caroStrict5"].AsInt != 0, s["caroNoBlock"].AsInt != 0) },
		};

		public static bool Has(GameId game)
		{
			return games.ContainsKey(game);
		}

		public static IGameEngine Create(JSONNode roomSetting, Random random)
		{
			return games[(GameId)roomSetting["gameId"].AsInt](roomSetting, random);
		}
	}
}
