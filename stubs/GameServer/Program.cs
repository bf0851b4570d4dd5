// Stand-in game server: the console start, with its settings from the command line or the environment.
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		/// <summary>
		/// --port N (GAME_SERVER_PORT, default 6010), --http-port N (GAME_SERVER_HTTP_PORT, 6011),
		/// --maintenance MS (GAME_SERVER_MAINTENANCE_MS, 0 = off), --heartbeat S (GAME_SERVER_HEARTBEAT, 10).
		/// </summary>
		public static void Main(string[] args)
		{
			int port = setting(args, "--port", "GAME_SERVER_PORT", 6010);
			int httpPort = setting(args, "--http-port", "GAME_SERVER_HTTP_PORT", 6011);
			int maintenance = setting(args, "--maintenance", "GAME_SERVER_MAINTENANCE_MS", 0);
			int heartbeat = setting(args, "--heartbeat", "GAME_SERVER_HEARTBEAT", 10);
			Server server = Server.Start(port, httpPort, maintenance, heartbeat);
			Console.WriteLine("Game server on 127.0.0.1 and ::1 port " + server.Port + "; server list at http://127.0.0.1:" + server.HttpPort + "/list-ip");
			Thread.Sleep(Timeout.Infinite);
		}

		private static int setting(string[] args, string flag, string env, int fallback)
		{
			int i = Array.IndexOf(args, flag);
			string value = i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(env);
			return string.IsNullOrEmpty(value) ? fallback : int.Parse(value);
		}
	}
}
