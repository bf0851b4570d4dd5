// Stand-in game server: the shop's orders, the rewarded ads and the store receipts (the stand-in store answers unpaid).
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace GameServer
{
	/// <summary>
	/// An order (transactionStart) is used once, by adsEnd or a receipt check. Error codes: 400 no
	/// such product, 401 not logged in, 402 unpaid, 404 no such open order of the user.
	/// </summary>
	public class Purchases
	{
		private const string PREFIX = "connector.connectorHandler.";
		private readonly Server server;
		private int lastOrder;
		/// <summary>Open order ids to their user name.</summary>
		private readonly Dictionary<string, string> orders = new Dictionary<string, string>();

		/// <summary>The store's answer to a receipt: the product id it paid for, or null when unpaid. The stand-in store never pays.</summary>
		public Func<string, string> Store = receipt => null;

		public Purchases(Server server)
		{
			this.server = server;
			server.Route(PREFIX + "transactionStart", transactionStart);
			server.Route(PREFIX + "adsEnd", adsEnd);
			server.Route(PREFIX + "verifyGoogleBilling", verifyBilling);
			server.Route(PREFIX + "verifyAppleBilling", verifyBilling);
		}

		private JSONNode transactionStart(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			string oid = "order" + ++lastOrder;
			orders[oid] = me.Username;
			var data = new JSONClass();
			data.Add("oid", oid);
			return Server.Reply(200, data);
		}

		/// <summary>Closes the user's order; false when it is not an open order of theirs.</summary>
		private bool close(User me, string oid)
		{
			string owner;
			return oid != null && orders.TryGetValue(oid, out owner) && owner == me.Username && orders.Remove(oid);
		}

		private JSONNode pay(User me, JSONClass items, string productId, DailyMission mission)
		{
			me.Gold += items[productId]["value"].AsInt;
			server.Missions.Count(me.Username, mission);
			server.PushMoney(me.Username);
			return Server.Reply(200);
		}

		private JSONNode adsEnd(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			string productId = body["productId"];
			if (productId == null || !server.State.Config.AdsReward.HasKey(productId)) return Server.Reply(400);
			if (!close(me, body["oid"])) return Server.Reply(404);
			return pay(me, server.State.Config.AdsReward, productId, DailyMission.ViewAds);
		}

		private JSONNode verifyBilling(Session session, JSONNode body)
		{
			User me = server.Accounts.Me(session);
			if (me == null) return Server.Reply(401);
			if (!close(me, body["oid"])) return Server.Reply(404);
			string productId = Store(body["receipt"]);
			if (productId == null || !server.State.Config.IapItems.HasKey(productId)) return Server.Reply(402);
			return pay(me, server.State.Config.IapItems, productId, DailyMission.PurchaseGold);
		}
	}
}
