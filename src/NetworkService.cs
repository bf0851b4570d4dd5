/*
 * Wraps one Pomelo client connection for a game client. It connects by trying each resolved server
 * address in turn, then offers request methods that each send a JSON message to a named route and
 * turn the reply's code into a typed callback. Every request stores its caller's callback in
 * callbacksMap under an id from obtainRequestId, and the reply handler takes it back out with
 * getCallBack, so a callback runs at most once. ConnectToConnector must report success before any
 * request method is used, because they all call Pomelo.request directly. Server pushes are routed
 * by path to handlers from SetPushHandler, or else to PublicPushHandler. Disconnect disposes the
 * client, drops pending callbacks and push handlers, and clears the shared instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pomelo.DotNetClient;
using SimpleJSON;

public class NetworkService
{
	/// <summary>
	/// Set to the lowercased name by SignUp, LogIn and LogInBySessionId before the reply arrives,
	/// so it holds the name even when the login fails; GetScore, GetRank and IsPlayerInTour fall
	/// back to it.
	/// </summary>
	public string Username;
	/// <summary>
	/// Invoked by Disconnect only when a client existed, then set to null, so it must be assigned
	/// again for each new connection.
	/// </summary>
	public System.Action OnDisconnected;
	/// <summary>
	/// Becomes true only when a signup or login reply has a 2xx code; Disconnect, a Logout reply
	/// and a successful ChangePassword set it back to false.
	/// </summary>
	public bool IsLogin = false;
	/// <summary>
	/// Pending callbacks keyed by request id and stored as object; each reply handler casts the
	/// entry back, so the cast must match the delegate type the request method stored.
	/// </summary>
	private Dictionary<int, object> callbacksMap;
	/// <summary>
	/// Static, so ids keep counting up across instances and reconnects rather than restarting at
	/// zero.
	/// </summary>
	private static int requestId;
	/// <summary>
	/// Index into the address list of the connection attempt in progress; reset to 0 when a new
	/// connect starts and once a handshake has a result.
	/// </summary>
	private int currentIpIndex = 0;

	//Public push
	public System.Action<string, JSONNode> PublicPushHandler;
	/// <summary>
	/// One shared JSONClass sent as the message by every request that takes no arguments; adding
	/// fields to it would change all of those requests.
	/// </summary>
	private JSONNode empty = new JSONClass();

	public NetworkService()
	{
		// Starts with no pending callbacks; push handlers and the lock are created by their field
		// initializers.
		callbacksMap = new Dictionary<int, object>();
	}

	/// <summary>
	/// Created lazily by GetInstance and cleared by Disconnect, so the first GetInstance after a
	/// disconnect returns a fresh object with no login state, callbacks or push handlers.
	/// </summary>
	static NetworkService instance = null;

	/// <summary>
	/// Lazy creation without locking; the shared instance is made on the first call.
	/// </summary>
	public static NetworkService GetInstance()
	{
		if (instance == null)
		{
			instance = new NetworkService();
		}
		return instance;
	}

	/// <summary>
	/// Makes an object that is not stored in the shared field, but its Disconnect still clears the
	/// shared field.
	/// </summary>
	public static NetworkService CreateInstance()
	{
		return new NetworkService();
	}

	/// <summary>
	/// Hashes the UTF-8 bytes of the input with MD5 and returns the 16-byte digest as Base64, which
	/// is always 24 characters ending in "=="; LogInByDeviceId uses it to derive a password from
	/// the device id.
	/// </summary>
	public static string CalculateMD5Hash(string input)
	{
		// step 1, calculate MD5 hash from input
		System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
		byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
		byte[] hash = md5.ComputeHash(inputBytes);
		return Convert.ToBase64String(hash);
	}

	/// <summary>
	/// Null until DoConnect creates a client, and set back to null by Disconnect or by a new
	/// ConnectToConnector call.
	/// </summary>
	public PomeloClient Pomelo { get; private set; }

	/// <summary>
	/// Forwards to the client's own Update when a client exists and does nothing otherwise.
	/// </summary>
	public void Update()
	{
		if (Pomelo != null)
		{
			Pomelo.Update();
		}
	}

	/// <summary>
	/// False both when no client exists and when the client reports it is not connected.
	/// </summary>
	public bool IsConnected()
	{
		return Pomelo != null && Pomelo.IsConnected();
	}

	/// <summary>
	/// IsLogin and the shared instance are cleared even with no client; the rest of the teardown
	/// runs only if a client exists, and pending callbacks are dropped without being called.
	/// </summary>
	public void Disconnect()
	{
		IsLogin = false;
		if (Pomelo != null)
		{
			Pomelo.Dispose();
			Pomelo = null;
			ClearPushCallback();
			callbacksMap.Clear();
			if (OnDisconnected != null)
			{
				OnDisconnected();
				OnDisconnected = null;
			}
		}
		instance = null;
	}

	/// <summary>
	/// Disposes any existing client without calling Disconnect, so pending callbacks and push
	/// handlers survive. The callback gets (false, 200) on an accepted handshake, (true, code) when
	/// the handshake reply code is not 200, and (true, 0) when no address works or connect refuses
	/// to start. Name resolution runs on a thread-pool thread rather than on the caller's thread.
	/// </summary>
	public void ConnectToConnector(System.Action<bool, int> callback, bool preferV6 = false)
	{
		if (Pomelo != null)
		{
			Pomelo.Dispose();
			Pomelo = null;
		}
		currentIpIndex = 0;
		int rid = obtainRequestId(callback);
		System.Threading.ThreadPool.QueueUserWorkItem(o =>
		{
			// Addresses of the preferred host family come first; with preferV6 false, the HOST
			// addresses are tried before the HOST_V6 ones.
			List<System.Net.IPAddress> ipes = PomeloClient.GetIpAddresses(preferV6 ? HostInfo.HOST_V6 : HostInfo.HOST);
			ipes.AddRange(PomeloClient.GetIpAddresses(preferV6 ? HostInfo.HOST : HostInfo.HOST_V6));
			DoConnect(ipes, rid);
		});
	}

	/// <summary>
	/// Tries the address at currentIpIndex with a new client; a failure event moves to the next
	/// address and queues this method again. The callback is fetched with getCallBack, which
	/// removes it, so only the first outcome reaches the caller and later lookups find null.
	/// </summary>
	private void DoConnect(List<System.Net.IPAddress> ipes, int rid)
	{
		// Covers an empty address list, for example when both lookups return nothing: the caller
		// gets (true, 0) and everything is torn down.
		if (currentIpIndex >= ipes.Count)
		{
			object cb = getCallBack(rid);
			if (cb != null) ((System.Action<bool, int>)cb)(true, 0);
			Disconnect();
			return;
		}
		Pomelo = new PomeloClient();
		// The handler stays attached for this client's whole life, so it also fires when a working
		// connection drops later.
		Pomelo.NetWorkStateChangedEvent += (state) =>
		{
			if (state == NetWorkState.DISCONNECTED || state == NetWorkState.CLOSED || state == NetWorkState.ERROR || state == NetWorkState.TIMEOUT)
			{
				Logger.Log("Disconnected: NetWorkStateChangedEvent " + state.ToString());
				// CURRENT_IP is set once a handshake reply arrives, so a non-null value sends a
				// later failure down the disconnect path instead of trying another address.
				if (Constants.CURRENT_IP != null)
				{
					Constants.CURRENT_IP = null;
					Disconnect();
					return;
				}
				// With three addresses, failures at index 0 and 1 lead to tries at 1 and 2; a
				// failure at 2 makes the index 3, which is not below the count of 3, so the caller
				// gets (true, 0).
				currentIpIndex++;
				if (currentIpIndex >= ipes.Count)
				{
					Logger.Log("Disconnected: No ip work");
					object cb = getCallBack(rid);
					if (cb != null) ((System.Action<bool, int>)cb)(true, 0);
					Disconnect();
				}
				else
				{
					Logger.Log("Disconnected: try next ip " + currentIpIndex);
					// The next attempt is queued on the thread pool rather than run inside the
					// client's event handler.
					System.Threading.ThreadPool.QueueUserWorkItem(o =>
					{
						DoConnect(ipes, rid);
					});
				}
			}
		};
		// The callback passed here builds the handshake and starts the connect on the chosen
		// address and the fixed port.
		Pomelo.initClient(ipes[currentIpIndex], HostInfo.PORT, () =>
		{
			// The handshake carries the client version, version code, a secret, a timestamp cast
			// to float and a fixed platform name.
			JSONNode handShakeData = new JSONClass();
			handShakeData.Add("version", "0.0.1");
			handShakeData.Add("versionCode", ClientConfig.VERSION_CODE);
			handShakeData.Add("secret", "YOUR_HANDSHAKE_SECRET");
			handShakeData.Add("time", (float)ClientConfig.GetTimeStamp());
			handShakeData.Add("platform", "android");

			// If connect returns false, the index is reset and (true, 0) is reported without
			// trying the next address.
			if (!Pomelo.connect(handShakeData, (data) =>
			{
				object cb = getCallBack(rid);
				// Unlike processCallback, the handshake counts only exactly 200 as success, so 201
				// is reported as an error.
				int code = data["code"].AsInt;
				bool hasErr = code != 200;
				if (cb != null) ((System.Action<bool, int>)cb)(hasErr, code);
				// The address is recorded even when the code is an error, and push routes are
				// hooked only on success. The caller's callback runs first, which is fine because
				// handlers are looked up when a push arrives.
				Constants.CURRENT_IP = ipes[currentIpIndex];
				if (!hasErr) registerOnPush(Pomelo);
				currentIpIndex = 0;
			}))
			{
				currentIpIndex = 0;
				object cb = getCallBack(rid);
				if (cb != null) ((System.Action<bool, int>)cb)(true, 0);
			}
		});
	}

	/// <summary>
	/// Reads the reply's numeric code field, which every response handler below branches on.
	/// </summary>
	int GetCode(JSONNode msg)
	{
		return msg.GetInt("code");
	}

	/// <summary>
	/// The id is stored before the post-increment, so the first call files the callback under 0 and
	/// returns 0. Null callbacks are stored too, so every request holds an entry until its reply
	/// comes.
	/// </summary>
	int obtainRequestId(object cb)
	{
		callbacksMap.Add(requestId, cb);
		return requestId++;
	}

	/// <summary>
	/// TryGetValue leaves null when the id is missing, and the entry is removed, so a second lookup
	/// for the same id gives null.
	/// </summary>
	object getCallBack(int requestId)
	{
		object cb = null;
		callbacksMap.TryGetValue(requestId, out cb);
		callbacksMap.Remove(requestId);
		return cb;
	}

	/// <summary>
	/// Codes 200 to 299 count as success: the callback gets (false, code) and the method returns
	/// false; any other code, such as 302, gives (true, code) and returns true. The return value
	/// means "had an error" even when the callback is null, which is why callers negate it for
	/// IsLogin.
	/// </summary>
	bool processCallback(System.Action<bool, int> cb, JSONNode data)
	{
		int code = GetCode(data);
		if (code >= 200 && code < 300)
		{
			if (cb != null) cb(false, code);
			return false;
		}
		else
		{
			if (cb != null) cb(true, code);
			return true;
		}
	}

	/// <summary>
	/// Passes the whole reply, not its data field, in both the success and the error case.
	/// </summary>
	bool processCallback(System.Action<bool, JSONNode> cb, JSONNode data)
	{
		int code = GetCode(data);
		if (code >= 200 && code < 300)
		{
			if (cb != null) cb(false, data);
			return false;
		}
		else
		{
			if (cb != null) cb(true, data);
			return true;
		}
	}

	/// <summary>
	/// On success passes the reply's data field as an array; on error the array argument is null.
	/// </summary>
	bool processCallback(System.Action<bool, int, JSONArray> cb, JSONNode data)
	{
		int code = GetCode(data);
		if (code >= 200 && code < 300)
		{
			if (cb != null) cb(false, code, data["data"].AsArray);
			return false;
		}
		else
		{
			if (cb != null) cb(true, code, null);
			return true;
		}
	}

	/// <summary>
	/// On success passes the reply's data field as an object; on error that argument is null. The
	/// login methods receive their data through this overload.
	/// </summary>
	bool processCallback(System.Action<bool, int, JSONNode> cb, JSONNode data)
	{
		int code = GetCode(data);
		if (code >= 200 && code < 300)
		{
			if (cb != null) cb(false, code, data["data"].AsObject);
			return false;
		}
		else
		{
			if (cb != null) cb(true, code, null);
			return true;
		}
	}

	//PUSH
	public void ClearPushCallback()
	{
		// Routes hooked with pomelo.on stay in place, so after this call pushes still arrive but
		// find no handler and are dropped.
		lock (_lock)
		{
			pushHandlers.Clear();
			PublicPushHandler = null;
		}
	}

	/// <summary>
	/// Guards pushHandlers and PublicPushHandler between push delivery and SetPushHandler or
	/// ClearPushCallback; PublicPushHandler is a public field, so it can also be assigned without
	/// taking the lock.
	/// </summary>
	private object _lock = new object();
	/// <summary>
	/// At most one handler per push path.
	/// </summary>
	private Dictionary<string, System.Action<JSONNode>> pushHandlers = new Dictionary<string, System.Action<JSONNode>>();

	/// <summary>
	/// Hooks every path in NetworkRoute.PUSH_PATHS. A handler set for a path wins; otherwise
	/// PublicPushHandler gets the path and the data, and null data is ignored. Each closure
	/// captures its own path because a foreach variable is new on each pass. Handlers run while
	/// holding _lock; Monitor locks are reentrant, so a handler can call SetPushHandler on the same
	/// thread.
	/// </summary>
	void registerOnPush(PomeloClient pomelo)
	{
		foreach (string path in NetworkRoute.PUSH_PATHS)
		{
			pomelo.on(path, (data) =>
			{
				if (data != null)
				{
					lock (_lock)
					{
						if (pushHandlers.ContainsKey(path)) pushHandlers[path](data);
						else if (PublicPushHandler != null) PublicPushHandler(path, data);
					}
				}
			});
		}
	}

	/// <summary>
	/// Dictionary.Add throws ArgumentException if the path already has a handler, so a path can be
	/// set only once until ClearPushCallback runs; paths missing from PUSH_PATHS never get data.
	/// </summary>
	public void SetPushHandler(string path, System.Action<JSONNode> cb)
	{
		lock (_lock)
		{
			pushHandlers.Add(path, cb);
		}
	}

	/// <summary>
	/// The email may be empty; LogInByDeviceId passes string.Empty.
	/// </summary>
	public void SignUp(string username, string password, string email, System.Action<bool, int, JSONNode> callback)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		// Lowercasing makes "Alice" and "alice" the same account name, both in the request and in
		// Username.
		username = username.ToLower();
		msg.Add("username", username);
		msg.Add("password", password);
		msg.Add("email", email);
		Username = username;
		Pomelo.request("connector.connectorHandler.signup", msg, (data) =>
		{
			// The cast matches the delegate type stored by obtainRequestId a few lines up; every
			// request method below repeats this pairing with its own type.
			System.Action<bool, int, JSONNode> cb = (System.Action<bool, int, JSONNode>)getCallBack(rid);
			// IsLogin becomes true only for a 2xx reply.
			IsLogin = !processCallback(cb, data);
		});
	}

	/// <summary>
	/// Same flow as SignUp without an email; IsLogin follows the reply's 2xx check.
	/// </summary>
	public void LogIn(string username, string password, System.Action<bool, int, JSONNode> callback)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		username = username.ToLower();
		msg.Add("username", username);
		msg.Add("password", password);
		Username = username;
		Pomelo.request("connector.connectorHandler.login", msg, (data) =>
		{
			System.Action<bool, int, JSONNode> cb = (System.Action<bool, int, JSONNode>)getCallBack(rid);
			IsLogin = !processCallback(cb, data);
		});
	}

	/// <summary>
	/// The password is the MD5 Base64 of the lowercased device id, so the same device always sends
	/// the same credentials. Login errors 302 and 499 are reported unchanged. Any other login error
	/// starts a SignUp with the same credentials and an empty email, and that result is reported
	/// with the third argument set to true. For example, a login failing with 404 triggers a
	/// signup. A successful login reports false there.
	/// </summary>
	public void LogInByDeviceId(string deviceId, System.Action<bool, int, bool, JSONNode> callback)
	{
		string username = deviceId.ToLower();
		string password = CalculateMD5Hash(username);
		LogIn(username, password, (err, code, data) =>
		{
			if (err)
			{
				if (code == 302)
				{
					callback(err, code, false, data);
				}
				else if (code == 499)
				{
					callback(err, code, false, data);
				}
				else
				{
					SignUp(username, password, string.Empty, (err2, code2, data2) =>
					{
						callback(err2, code2, true, data2);
					});
				}
			}
			else
			{
				callback(err, code, false, data);
			}
		});
	}

	/// <summary>
	/// Sends a session key in place of a password; Username and IsLogin are updated as in LogIn.
	/// </summary>
	public void LogInBySessionId(string username, string session, System.Action<bool, int, JSONNode> callback)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		username = username.ToLower();
		msg.Add("username", username);
		msg.Add("sessionKey", session);
		Username = username;
		Pomelo.request("connector.connectorHandler.loginBySession", msg, (data) =>
		{
			System.Action<bool, int, JSONNode> cb = (System.Action<bool, int, JSONNode>)getCallBack(rid);
			IsLogin = !processCallback(cb, data);
		});
	}

	/// <summary>
	/// On any reply code, IsLogin is cleared and push handlers are removed; the connection itself
	/// stays open.
	/// </summary>
	public void Logout(System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("connector.connectorHandler.logout", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			IsLogin = false;
			ClearPushCallback();
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Sends the token unchanged; the callback gets only the error flag and code.
	/// </summary>
	public void RegisterFireBasePushToken(string token, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("token", token);
		Pomelo.request("connector.connectorHandler.registerFireBasePushToken", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Unlike most methods here, the target username is not lowercased before sending.
	/// </summary>
	public void PushNotification(string username, string title, string body, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("username", username);
		msg.Add("title", title);
		msg.Add("body", body);
		Pomelo.request("connector.connectorHandler.pushNotification", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Takes no arguments; on success the callback gets the reply's data object.
	/// </summary>
	public void TransactionStart(System.Action<bool, int, JSONNode> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("connector.connectorHandler.transactionStart", msg, (data) =>
		{
			System.Action<bool, int, JSONNode> cb = (System.Action<bool, int, JSONNode>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Both ids are sent as given; only the error flag and code come back.
	/// </summary>
	public void AdsEnd(string oid, string productId, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("oid", oid);
		msg.Add("productId", productId);
		Pomelo.request("connector.connectorHandler.adsEnd", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// The receipt node is serialized to a JSON string and sent as a string field, whereas
	/// verifyAppleBilling takes the receipt already as a string.
	/// </summary>
	public void VerifyGoogleBilling(string oid, JSONNode receipt, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("oid", oid);
		msg.Add("receipt", receipt.ToString());
		Pomelo.request("connector.connectorHandler.verifyGoogleBilling", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	public void verifyAppleBilling(string oid, string receipt, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("oid", oid);
		msg.Add("receipt", receipt);
		Pomelo.request("connector.connectorHandler.verifyAppleBilling", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// The DailyMission enum is sent as its integer value.
	/// </summary>
	public void ClaimDailyMission(DailyMission actionId, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("actionId", (int)actionId);
		Pomelo.request("connector.connectorHandler.claimDailyMission", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// On success the callback gets the reply's data object.
	/// </summary>
	public void GetDailyMission(System.Action<bool, int, JSONNode> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("connector.connectorHandler.getDailyMission", msg, (data) =>
		{
			System.Action<bool, int, JSONNode> cb = (System.Action<bool, int, JSONNode>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Same shape as GetDailyMission on its own route.
	/// </summary>
	public void GetTournamentInfo(System.Action<bool, int, JSONNode> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("connector.connectorHandler.getTournamentInfo", msg, (data) =>
		{
			System.Action<bool, int, JSONNode> cb = (System.Action<bool, int, JSONNode>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// An empty or null username falls back to Username, which is sent without lowercasing here.
	/// The callback gets true only for a 2xx reply whose inTour field is non-zero, so an error and
	/// "not in a tour" both give false.
	/// </summary>
	public void IsPlayerInTour(string username = null, System.Action<bool> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		if (string.IsNullOrEmpty(username)) username = Username;
		msg.Add("username", username);
		Pomelo.request("connector.connectorHandler.isPlayerInTour", msg, (data) =>
		{
			System.Action<bool> cb = (System.Action<bool>)getCallBack(rid);
			int code = GetCode(data);
			if (code >= 200 && code < 300)
			{
				if (cb != null) cb(data["inTour"].AsInt != 0);
			}
			else
			{
				if (cb != null) cb(false);
			}
		});
	}

	/// <summary>
	/// Sends the shared empty message; the result comes through the error flag and code.
	/// </summary>
	public void BuyTournamentTicket(System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("connector.connectorHandler.buyTournamentTicket", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// A successful change clears IsLogin, so the caller has to log in again before IsLogin is
	/// true; an error leaves it as it was.
	/// </summary>
	public void ChangePassword(string username, string oldPassword, string password, System.Action<bool, int> callback)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		username = username.ToLower();
		msg.Add("username", username);
		msg.Add("oldPassword", oldPassword);
		msg.Add("password", password);
		Pomelo.request("connector.connectorHandler.changePassword", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			if (!processCallback(cb, data)) IsLogin = false;
		});
	}

	/// <summary>
	/// The looked-up username is lowercased; on success the callback gets the data object.
	/// </summary>
	public void GetProfile(string username, System.Action<bool, int, JSONNode> callback)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		username = username.ToLower();
		msg.Add("username", username);
		Pomelo.request("connector.connectorHandler.getProfile", msg, (data) =>
		{
			System.Action<bool, int, JSONNode> cb = (System.Action<bool, int, JSONNode>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	public void UpdateReferer(string referer, System.Action<bool, int> callback)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		// The referer name is lowercased like other usernames before sending.
		referer = referer.ToLower();
		msg.Add("referer", referer);
		Pomelo.request("connector.connectorHandler.updateReferer", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Same as the full overload with blockChat set to false.
	/// </summary>
	public void UpdateProfile(string nickname, string email, string avatarId, string nationality, Gender gender, Language language, string status, System.Action<bool, int> callback)
	{
		UpdateProfile(nickname, email, avatarId, nationality, gender, language, status, false, callback);
	}

	/// <summary>
	/// Every field is sent on each call; enums go as their integer values and blockChat as 1 or 0.
	/// </summary>
	public void UpdateProfile(string nickname, string email, string avatarId, string nationality, Gender gender, Language language, string status, bool blockChat, System.Action<bool, int> callback)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("nickname", nickname);
		msg.Add("email", email);
		msg.Add("avatarId", avatarId);
		msg.Add("nationality", nationality);
		msg.Add("gender", (int)gender);
		msg.Add("language", (int)language);
		msg.Add("status", status);
		msg.Add("blockChat", blockChat ? 1 : 0);
		Pomelo.request("connector.connectorHandler.updateProfile", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// On success the callback gets the reply's data field as an array.
	/// </summary>
	public void GetFollowing(System.Action<bool, int, JSONArray> callback)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("connector.connectorHandler.getFollowing", msg, (data) =>
		{
			System.Action<bool, int, JSONArray> cb = (System.Action<bool, int, JSONArray>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Same shape as GetFollowing on its own route.
	/// </summary>
	public void GetFollowers(System.Action<bool, int, JSONArray> callback)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("connector.connectorHandler.getFollowers", msg, (data) =>
		{
			System.Action<bool, int, JSONArray> cb = (System.Action<bool, int, JSONArray>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// The target name is lowercased before sending.
	/// </summary>
	public void Follow(string username, System.Action<bool, int> callback)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		username = username.ToLower();
		msg.Add("username", username);
		Pomelo.request("connector.connectorHandler.follow", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Mirrors Follow on the unfollow route.
	/// </summary>
	public void Unfollow(string username, System.Action<bool, int> callback)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		username = username.ToLower();
		msg.Add("username", username);
		Pomelo.request("connector.connectorHandler.unfollow", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Goes to the chat server's joinChatRoom route; the group name is not lowercased.
	/// </summary>
	public void JoinChatGroup(string groupName, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("groupName", groupName);
		Pomelo.request("chat.chatHandler.joinChatRoom", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Only the target name is lowercased; the message text goes as given.
	/// </summary>
	public void DirectMessage(string usernameTarget, string message, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		usernameTarget = usernameTarget.ToLower();
		msg.Add("username", usernameTarget);
		msg.Add("message", message);
		Pomelo.request("chat.chatHandler.directMessage", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// On success the callback gets the history as the data array.
	/// </summary>
	public void GetDirectMessageHistory(string usernameTarget, System.Action<bool, int, JSONArray> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		usernameTarget = usernameTarget.ToLower();
		msg.Add("username", usernameTarget);
		Pomelo.request("chat.chatHandler.getDirectMessageHistory", msg, (data) =>
		{
			System.Action<bool, int, JSONArray> cb = (System.Action<bool, int, JSONArray>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// The group name and message are sent as given.
	/// </summary>
	public void ChatGroup(string groupName, string message, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("groupName", groupName);
		msg.Add("message", message);
		Pomelo.request("chat.chatHandler.chatGroup", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// On success the callback gets the reply's data array.
	/// </summary>
	public void GetGroupMessageHistory(string groupName, System.Action<bool, int, JSONArray> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("groupName", groupName);
		Pomelo.request("chat.chatHandler.getGroupMessageHistory", msg, (data) =>
		{
			System.Action<bool, int, JSONArray> cb = (System.Action<bool, int, JSONArray>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Takes no arguments; on success the callback gets the data object.
	/// </summary>
	public void GetContacts(System.Action<bool, int, JSONNode> callback)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("chat.chatHandler.getContacts", msg, (data) =>
		{
			System.Action<bool, int, JSONNode> cb = (System.Action<bool, int, JSONNode>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// On success the callback gets the reply's data array.
	/// </summary>
	public void GetUsersInRoom(string groupName, System.Action<bool, int, JSONArray> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("groupName", groupName);
		Pomelo.request("chat.chatHandler.getUsersInRoom", msg, (data) =>
		{
			System.Action<bool, int, JSONArray> cb = (System.Action<bool, int, JSONArray>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// The first callback argument is true on a 2xx reply, the opposite of the error-flag
	/// convention used elsewhere; it comes with the reply's username field converted to string, and
	/// with false and null otherwise.
	/// </summary>
	public void HasUser(string nickname, System.Action<bool, string> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("nickname", nickname);
		Pomelo.request("chat.chatHandler.hasUser", msg, (data) =>
		{
			System.Action<bool, string> cb = (System.Action<bool, string>)getCallBack(rid);
			int code = GetCode(data);
			if (code >= 200 && code < 300)
			{
				if (cb != null) cb(true, data["username"]);
			}
			else
			{
				if (cb != null) cb(false, null);
			}
		});
	}

	public void UsernamesToNicknames(JSONArray usernames, System.Action<bool, int, JSONArray> callback = null)
	{
		int rid = obtainRequestId(callback);
		// Lowercases the caller's array in place, so the passed array is changed too; each element
		// is converted to string first.
		for (int i = 0, cnt = usernames.Count; i < cnt; ++i) usernames[i] = ((string)usernames[i]).ToLower();
		JSONNode msg = new JSONClass();
		msg.Add("usernames", usernames);
		Pomelo.request("connector.connectorHandler.usernamesToNicknames", msg, (data) =>
		{
			System.Action<bool, int, JSONArray> cb = (System.Action<bool, int, JSONArray>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	public void UsernamesToProfiles(JSONArray usernames, System.Action<bool, int, JSONArray> callback = null)
	{
		int rid = obtainRequestId(callback);
		// Same in-place lowercasing of the caller's array as UsernamesToNicknames.
		for (int i = 0, cnt = usernames.Count; i < cnt; ++i) usernames[i] = ((string)usernames[i]).ToLower();
		JSONNode msg = new JSONClass();
		msg.Add("usernames", usernames);
		Pomelo.request("connector.connectorHandler.usernamesToProfiles", msg, (data) =>
		{
			System.Action<bool, int, JSONArray> cb = (System.Action<bool, int, JSONArray>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Nicknames are sent without lowercasing.
	/// </summary>
	public void NicknamesToUsernames(JSONArray nicknames, System.Action<bool, int, JSONArray> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("nicknames", nicknames);
		Pomelo.request("connector.connectorHandler.nicknamesToUsernames", msg, (data) =>
		{
			System.Action<bool, int, JSONArray> cb = (System.Action<bool, int, JSONArray>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Uses Username, so it needs a prior signup or login; the other overload calls ToLower on it.
	/// </summary>
	public void GetScore(GameId gameId, LeaderboardMode mode, System.Action<bool, JSONNode> callback = null)
	{
		GetScore(Username, gameId, mode, callback);
	}

	/// <summary>
	/// GameId and LeaderboardMode go as integers; the callback gets the whole reply via the
	/// two-argument processCallback.
	/// </summary>
	public void GetScore(string username, GameId gameId, LeaderboardMode mode, System.Action<bool, JSONNode> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		username = username.ToLower();
		msg.Add("username", username);
		msg.Add("gameId", (int)gameId);
		msg.Add("mode", (int)mode);
		Pomelo.request("connector.connectorHandler.getScore", msg, (data) =>
		{
			System.Action<bool, JSONNode> cb = (System.Action<bool, JSONNode>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Uses Username, with the same need for a prior signup or login as GetScore.
	/// </summary>
	public void GetRank(GameId gameId, LeaderboardMode mode, System.Action<bool, JSONNode> callback = null)
	{
		GetRank(Username, gameId, mode, callback);
	}

	/// <summary>
	/// Same message shape as GetScore on the rank route; the callback gets the whole reply.
	/// </summary>
	public void GetRank(string username, GameId gameId, LeaderboardMode mode, System.Action<bool, JSONNode> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		username = username.ToLower();
		msg.Add("username", username);
		msg.Add("gameId", (int)gameId);
		msg.Add("mode", (int)mode);
		Pomelo.request("connector.connectorHandler.getRank", msg, (data) =>
		{
			System.Action<bool, JSONNode> cb = (System.Action<bool, JSONNode>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Not tied to a user; on success the callback gets the data array.
	/// </summary>
	public void GetLeaderboard(GameId gameId, LeaderboardMode mode, System.Action<bool, int, JSONArray> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("gameId", (int)gameId);
		msg.Add("mode", (int)mode);
		Pomelo.request("connector.connectorHandler.getLeaderboard", msg, (data) =>
		{
			System.Action<bool, int, JSONArray> cb = (System.Action<bool, int, JSONArray>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// On success the callback gets the reply's data object.
	/// </summary>
	public void GetConfig(System.Action<bool, int, JSONNode> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("connector.connectorHandler.getConfig", msg, (data) =>
		{
			System.Action<bool, int, JSONNode> cb = (System.Action<bool, int, JSONNode>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Sends the shared empty message; only the error flag and code come back.
	/// </summary>
	public void ReloadConfig(System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("connector.connectorHandler.reloadConfig", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Sends adUser and adPass as given with the lowercased target username.
	/// </summary>
	public void ReloadProfile(string adUser, string adPass, string username, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		username = username.ToLower();
		msg.Add("adUser", adUser);
		msg.Add("adPass", adPass);
		msg.Add("username", username);
		Pomelo.request("connector.connectorHandler.reloadProfile", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Sends any route and arguments and hands over the raw reply with no code check, so error
	/// replies reach the callback as well.
	/// </summary>
	public void RPC(string path, JSONNode args, System.Action<JSONNode> callback = null)
	{
		int rid = obtainRequestId(callback);
		Pomelo.request(path, args, (data) =>
		{
			System.Action<JSONNode> cb = (System.Action<JSONNode>)getCallBack(rid);
			if (cb != null) cb(data);
		});
	}

	/// <summary>
	/// Reports the ccu field only when the code is exactly 200 and -1 otherwise, so a 201 gives -1.
	/// </summary>
	public void GetCCU(System.Action<int> callback)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("connector.connectorHandler.getCCU", msg, (data) =>
		{
			System.Action<int> cb = (System.Action<int>)getCallBack(rid);
			if (cb != null)
			{
				int code = GetCode(data);
				cb(code == 200 ? data["ccu"].AsInt : -1);
			}
		});
	}

	/// <summary>
	/// The caller's node is sent as the whole message.
	/// </summary>
	public void ServerLog(JSONNode logData, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = logData;
		Pomelo.request("connector.connectorHandler.serverLog", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// joinTournament is sent as 1 or 0.
	/// </summary>
	public void FindOpponent(string groupName, bool joinTournament, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("groupName", groupName);
		msg.Add("joinTournament", joinTournament ? 1 : 0);
		Pomelo.request("chat.chatHandler.findOpponent", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	public void CancelFindOpponent(System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("chat.chatHandler.cancelFindOpponent", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Both time values are multiplied by 1000, so a timePerRound of 30 is sent as 30000. The three
	/// optional flags are added only when true, so a false flag leaves the key out rather than
	/// sending 0. Success means a code of exactly 200, and the callback then gets the roomId field
	/// as a string.
	/// </summary>
	public void CreateRoom(string groupName, GameId gameId, long bet, int timePerRound, int totalTime, bool moveFirst, bool caroStrict5,
		bool caroNoBlock, bool hidePiece,
		System.Action<bool, int, string> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("groupName", groupName);
		msg.Add("gameId", (int)gameId);
		msg.Add("bet", bet);
		msg.Add("timePerRound", timePerRound * 1000);
		msg.Add("totalTime", totalTime * 1000);
		msg.Add("moveFirst", moveFirst ? 1 : 0);
		if (hidePiece) msg.Add("hideCapturedPiece", hidePiece ? 1 : 0);
		if (caroStrict5) msg.Add("caroStrict5", caroStrict5 ? 1 : 0);
		if (caroNoBlock) msg.Add("caroNoBlock", caroNoBlock ? 1 : 0);
		Pomelo.request("chat.chatHandler.createRoom", msg, (data) =>
		{
			System.Action<bool, int, string> cb = (System.Action<bool, int, string>)getCallBack(rid);
			int code = GetCode(data);
			if (code == 200)
			{
				if (cb != null) cb(false, code, data["roomId"]);
			}
			else
			{
				if (cb != null) cb(true, code, null);
			}
		});
	}

	/// <summary>
	/// On success the callback gets the reply's data array.
	/// </summary>
	public void GetCreatedRooms(string groupName, System.Action<bool, int, JSONArray> callback)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("groupName", groupName);
		Pomelo.request("chat.chatHandler.getCreatedRooms", msg, (data) =>
		{
			System.Action<bool, int, JSONArray> cb = (System.Action<bool, int, JSONArray>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Takes no room id; only the error flag and code come back.
	/// </summary>
	public void DeleteRoom(System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("chat.chatHandler.deleteRoom", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Sends the group name and room id as given.
	/// </summary>
	public void JoinRoom(string groupName, string roomId, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("groupName", groupName);
		msg.Add("roomId", roomId);
		Pomelo.request("chat.chatHandler.joinRoom", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// The RoomSetting is attached as whatever rs.ToJson returns.
	/// </summary>
	public void InviteToJoinRoom(string groupName, string roomId, RoomSetting rs, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("groupName", groupName);
		msg.Add("roomId", roomId);
		msg.Add("roomSetting", rs.ToJson());
		Pomelo.request("chat.chatHandler.inviteToJoinRoom", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// On success the callback gets the reply's data object.
	/// </summary>
	public void GetMatchMakingState(System.Action<bool, int, JSONNode> callback)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("chat.chatHandler.getMatchMakingState", msg, (data) =>
		{
			System.Action<bool, int, JSONNode> cb = (System.Action<bool, int, JSONNode>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Goes to the match server; the GameId is sent as an integer.
	/// </summary>
	public void GetListOfMatches(GameId gameId, System.Action<bool, int, JSONArray> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("gameId", (int)gameId);
		Pomelo.request("match.matchHandler.getListOfMatches", msg, (data) =>
		{
			System.Action<bool, int, JSONArray> cb = (System.Action<bool, int, JSONArray>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Sends the shared empty message to the match server.
	/// </summary>
	public void ClientReady(System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("match.matchHandler.clientReady", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// The move command string is sent as given; only the error flag and code come back.
	/// </summary>
	public void DoMove(string command, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("command", command);
		Pomelo.request("match.matchHandler.doMove", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Like DoMove on the sendCommand route, but on success the callback also gets the data object.
	/// </summary>
	public void SendCommand(string command, System.Action<bool, int, JSONNode> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("command", command);
		Pomelo.request("match.matchHandler.sendCommand", msg, (data) =>
		{
			System.Action<bool, int, JSONNode> cb = (System.Action<bool, int, JSONNode>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Uses the getState route; on success the callback gets the data object.
	/// </summary>
	public void GetMatchState(string matchId, System.Action<bool, int, JSONNode> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("matchId", matchId);
		Pomelo.request("match.matchHandler.getState", msg, (data) =>
		{
			System.Action<bool, int, JSONNode> cb = (System.Action<bool, int, JSONNode>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Sends the shared empty message.
	/// </summary>
	public void LeaveMatch(System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("match.matchHandler.leaveMatch", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Sends the shared empty message.
	/// </summary>
	public void ReMatch(System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("match.matchHandler.reMatch", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// The answer comes only as the error flag and code; no data is passed on.
	/// </summary>
	public void HasMatch(string matchId, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("matchId", matchId);
		Pomelo.request("match.matchHandler.hasMatch", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Uses the joinToViewMatch route; on success the callback gets the data object.
	/// </summary>
	public void JoinToView(string matchId, System.Action<bool, int, JSONNode> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("matchId", matchId);
		Pomelo.request("match.matchHandler.joinToViewMatch", msg, (data) =>
		{
			System.Action<bool, int, JSONNode> cb = (System.Action<bool, int, JSONNode>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Sends the shared empty message; on success the callback gets the data object.
	/// </summary>
	public void ReJoin(System.Action<bool, int, JSONNode> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("match.matchHandler.reJoin", msg, (data) =>
		{
			System.Action<bool, int, JSONNode> cb = (System.Action<bool, int, JSONNode>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Sends the shared empty message.
	/// </summary>
	public void StandUp(System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("match.matchHandler.standUp", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// moveFirst defaults to true and is sent as 1 or 0.
	/// </summary>
	public void SitDown(bool moveFirst = true, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = new JSONClass();
		msg.Add("moveFirst", moveFirst ? 1 : 0);
		Pomelo.request("match.matchHandler.sitDown", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// The route defaults to claimWin; CLAIM_DRAW and CLAIM_LOSE pick their own routes, and any
	/// other Claim value uses claimWin.
	/// </summary>
	public void DoClaim(Claim claim, System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		string api = "match.matchHandler.claimWin";
		if (claim == Claim.CLAIM_DRAW) api = "match.matchHandler.claimDraw";
		else if (claim == Claim.CLAIM_LOSE) api = "match.matchHandler.claimLose";
		Pomelo.request(api, msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}

	/// <summary>
	/// Sends the shared empty message.
	/// </summary>
	public void RefuseClaim(System.Action<bool, int> callback = null)
	{
		int rid = obtainRequestId(callback);
		JSONNode msg = empty;
		Pomelo.request("match.matchHandler.refuseClaim", msg, (data) =>
		{
			System.Action<bool, int> cb = (System.Action<bool, int>)getCallBack(rid);
			processCallback(cb, data);
		});
	}
}
