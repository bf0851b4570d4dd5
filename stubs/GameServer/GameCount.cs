// Stand-in game server: what a finished game and a gold change tell the rest of the server.
using SimpleJSON;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>
		/// Counts one player's finished game in their per-game stats. (The leaderboard and daily
		/// missions part comes with that area of the server.)
		/// </summary>
		public void CountGame(GameId game, string username, GameResult result)
		{
			User user = State.FindUser(username);
			string prefix = game == GameId.CHESS ? "chess" : game == GameId.CHINESE_CHESS ? "cChess"
				: game == GameId.MYSTERIOUS_CHESS ? "mChess" : game == GameId.CARO ? "caro" : null;
			if (user == null || prefix == null) return;
			user.Stats[prefix + (result == GameResult.WIN ? "Win" : result == GameResult.DRAW ? "Draw" : "Lose")]++;
		}

		/// <summary>Pushes onUpdateMoney {username, gold} to the user.</summary>
		public void PushMoney(string username)
		{
			User user = State.FindUser(username);
			if (user == null) return;
			var body = new JSONClass();
			body.Add("username", user.Username);
			body.Add("gold", user.Gold);
			Pomelo.Push(user.Username, "onUpdateMoney", body);
		}
	}
}
