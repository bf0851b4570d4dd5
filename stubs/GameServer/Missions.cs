// Stand-in game server: the daily missions, counted from what each player does today (UTC) and paid once.
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace GameServer
{
	/// <summary>
	/// The targets and rewards are the config's, by the DailyMission int. A visit mission is counted
	/// by the client's own claim while it is unfinished. Error codes: 400 no such mission, 401 not
	/// logged in, 403 not finished, 409 already claimed.
	/// </summary>
	public class Missions
	{
		private const string PREFIX = "connector.connectorHandler.";
		private static readonly int COUNT = Enum.GetValues(typeof(DailyMission)).Length;

		private class Progress
		{
			public readonly int[] Done = new int[COUNT];
			public readonly bool[] Claimed = new bool[COUNT];
		}

		private readonly Server server;
		private DateTime day;
		private readonly Dictionary<string, Progress> today = new Dictionary<string, Progress>();

		public Missions(Server server)
		{
			this.server = server;
			server.Route(PREFIX + "getDailyMission", getDailyMission);
			server.Route(PREFIX + "claimDailyMission", claimDailyMission);
		}

		private Progress progress(string username)
		{
			if (day != DateTime.UtcNow.Date)
			{
				day = DateTime.UtcNow.Date;
				today.Clear();
			}
			Progress progress;
			if (!today.TryGetValue(username, out progress)) today[username] = progress = new Progress();
			return progress;
		}

		public void Count(string username, DailyMission mission)
		{
			progress(username).Done[(int)mission]++;
		}

		private int target(int mission)
		{
			int[] counts = server.State.Config.MissionCount;
			return mission < counts.Length ? counts[mission] : 0;
		}

		/// <summary>What the client shows: the count still to do, 0 when done and unclaimed, -1 when claimed or not offered.</summary>
		private int remaining(Progress progress, int mission)
		{
			if (target(mission) <= 0 || progress.Claimed[mission]) return -1;
			return Math.Max(0, target(mission) - progress.Done[mission]);
		}

		private JSONNode getDailyMission(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			Progress progress = this.progress(me.Username);
			var missions = new JSONArray();
			for (int i = 0; i < COUNT; i++) missions.Add(remaining(progress, i));
			var data = new JSONClass();
			data.Add("missions", missions);
			data.Add("remainTime", (int)(day.AddDays(1) - DateTime.UtcNow).TotalMilliseconds);
			return Server.Reply(200, data);
		}

		private JSONNode claimDailyMission(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			int mission = body["actionId"].AsInt;
			if (mission < 0 || mission >= COUNT || target(mission) <= 0) return Server.Reply(400);
			Progress progress = this.progress(me.Username);
			if (progress.Claimed[mission]) return Server.Reply(409);
			if (remaining(progress, mission) > 0)
			{
				if (mission < (int)DailyMission.VisitFanpage) return Server.Reply(403);
				progress.Done[mission]++;
				return Server.Reply(200);
			}
			progress.Claimed[mission] = true;
			int[] rewards = server.State.Config.MissionReward;
			me.Gold += mission < rewards.Length ? rewards[mission] : 0;
			server.PushMoney(me.Username);
			return Server.Reply(200);
		}
	}
}
