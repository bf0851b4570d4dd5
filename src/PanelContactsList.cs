/*
 * Keeps a pooled, ordered list of contact rows (system rooms first, then friends, then other
 * recent chats) and keeps it current as chat events arrive. Work that touches the list is queued
 * as coroutines in animQueue, and Update starts one at a time; each coroutine clears currentAnim
 * when it ends, which frees the slot for the next. A reload request runs ahead of the queue and
 * drops it. A reload fetches contacts, and setContactsList queues createList, which rebuilds the
 * rows over several frames. Rows are reused: the active rows always form a prefix of CreatedItems,
 * so the loops stop at the first inactive row.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

public class PanelContactsList : MonoBehaviour
{
	public GameObject ContactItemPrefab;
	public UIGrid Grid;
	public UIScrollView ScrollView;

	/// <summary>
	/// Row pool; only the first currentIndex entries are active, and their order matches the
	/// sibling order under Grid.
	/// </summary>
	private List<ContactItem> CreatedItems = new List<ContactItem>(64);
	private JSONNode contactsListCache;
	public HashSet<string> FriendSet = new HashSet<string>();
	public HashSet<string> FriendNicknameSet = new HashSet<string>();
	public Dictionary<string, SystemRoom> SystemRooms = new Dictionary<string, SystemRoom>();
	private JSONArray usernamesInContact = new JSONArray();

	private int currentIndex;
	/// <summary>Counts the clears of the list, so a profile answer for an older list is dropped.</summary>
	private int listVersion;
	private bool contactsLoaded;
	private Coroutine currentAnim;
	private bool needReload;
	/// <summary>
	/// Above this many queued jobs, OnMessage drops the queue and asks for a full reload.
	/// </summary>
	private int maxTaskQueue = 64;
	private List<IEnumerator> animQueue = new List<IEnumerator>();

	#region meta data methods

	/// <summary>
	/// Cache of friend username to room name; Init clears it.
	/// </summary>
	private static Dictionary<string, string> MyFriendGroupName = new Dictionary<string, string>();

	/// <summary>
	/// Builds the same name for both users by joining them in ordinal order with a space, e.g.
	/// ("bob", "alice") gives "alice bob"; the same user twice gives an empty string.
	/// </summary>
	public static string GetRoomName(string username1, string username2)
	{
		if(username1.Equals(username2))
		{
			return string.Empty;
		}
		return string.CompareOrdinal(username1, username2) < 0? string.Format("{0} {1}", username1, username2) :
			string.Format("{0} {1}", username2, username1);
	}

	/// <summary>
	/// Only non-empty names are cached, so asking for your own name is recomputed each time.
	/// </summary>
	public static string GetMyRoomName(string username)
	{
		if(MyFriendGroupName.ContainsKey(username))
		{
			return MyFriendGroupName[username];
		}
		var my = NetworkService.GetInstance().Username;
		var name = GetRoomName(my, username);
		if(!string.IsNullOrEmpty(name))
		{
			MyFriendGroupName[username] = name;
		}
		return name;
	}

	#endregion

	void OnEnable()
	{
		// Queued rather than run here, so the reposition waits its turn behind any rebuild in
		// progress.
		animQueue.Add(reorderContacts());
	}

	IEnumerator reorderContacts()
	{
		yield return 0;
		Grid.Reposition();
		ScrollView.ResetPosition();
		currentAnim = null;
	}

	public void ReformatTime()
	{
		// Stops at the first inactive row, since active rows form a prefix of the pool.
		for(int i = 0, imax = CreatedItems.Count; i < imax; i++)
		{
			var item = CreatedItems[i];
			if(!item.gameObject.activeSelf)
			{
				break;
			}
			item.ReformatTime();
		}
	}

	/// <summary>
	/// Clear all the data
	/// </summary>
	public void Init()
	{
		MyFriendGroupName.Clear();
		contactsListCache = null;
		FriendSet.Clear();
		FriendNicknameSet.Clear();
		SystemRooms.Clear();
		usernamesInContact.Clear();
		contactsLoaded = false;
		// Bumps listVersion, so profile answers still in flight for the old list are dropped.
		ClearContactsList();
	}

	public void ReloadContactsList()
	{
		// Only sets a flag; Update starts the reload once no coroutine is running.
		needReload = true;
	}

	IEnumerator queueReload(bool showLoading)
	{
		yield return 0;
		contactsLoaded = false;
		if(showLoading)
		{
			PanelLoading.GetInstance().Show();
		}
		// The request is sent but not awaited: currentAnim is cleared at once, and the answer
		// queues createList through setContactsList.
		NetworkService.GetInstance().GetContacts((err, code, data) =>
		{
			if(showLoading)
			{
				PanelLoading.GetInstance().Hide();
			}
			if(err)
			{
				Logger.Error("Get my contacts list error: " + code);
				return;
			}
			this.contactsListCache = data;
			setContactsList(data);
		});
		currentAnim = null;
	}

	/// <summary>
	/// On player received an invitation to join a match
	/// </summary>
	public void OnMatchInvitation(JSONNode message)
	{
		// A full queue drops the invitation; OnMessage would otherwise turn it into a reload.
		if(animQueue.Count >= maxTaskQueue)
		{
			return;
		}
		// Recasts the room setting as a chat message, so the invitation moves its room's row like
		// any message.
		var settInfo = new JSONClass();
		var sett = new RoomSetting(message["roomSetting"].AsObject);
		settInfo["groupName"] = sett.GroupName;
		settInfo["sender"] = sett.Owner;
		settInfo["time"] = sett.TimeCreated.ToString();
		settInfo["message"] = Localization.Get("message_challenge");
		OnMessage(settInfo);
	}

	public void ResetAnim()
	{
		// Does not clear needReload, so a pending reload still runs on the next Update.
		if(currentAnim != null)
		{
			Root.RootStopCoroutine(currentAnim);
		}
		currentAnim = null;
		animQueue.Clear();
	}

	/// <summary>
	/// On player received a chat message
	/// </summary>
	public void OnMessage(JSONNode message)
	{
		// On overflow the queued updates are dropped, and a reload rebuilds the list from the
		// server.
		if(animQueue.Count < maxTaskQueue)
		{
			animQueue.Add(queueOnMessage(message));
		}
		else
		{
			animQueue.Clear();
			ReloadContactsList();
		}
	}

	IEnumerator queueOnMessage(JSONNode message)
	{
		yield return 0;
		var groupName = (string) message["groupName"];
		// Skips empty group names and names that have no space and start with "_chatGame_".
		if(string.IsNullOrEmpty(groupName) || !groupName.Contains(" ") && groupName.StartsWith("_chatGame_"))
		{
			currentAnim = null;
			yield break;
		}
		var firstNonSystemRoomIndex = -1;
		ContactItem found = null;
		for(int i = 0, imax = CreatedItems.Count; i < imax; i++)
		{
			var item = CreatedItems[i];
			if(!item.gameObject.activeSelf)
			{
				Logger.Log("Message is not in contact: \n" + message.ToString());
				break;
			}
			// System rooms are created first, so this finds where the friend rows begin.
			if(firstNonSystemRoomIndex == -1 && !item.IsSystemRoom)
			{
				firstNonSystemRoomIndex = i;
			}
			if(item.GroupName.Equals(groupName))
			{
				item.UpdateNewMessage((string)message["sender"], (string)message["message"], long.Parse((string)message["time"]));
				found = item;
				break;
			}
		}
		if(found != null)
		{
			// System room rows keep their place; only the preview changes.
			if(found.IsSystemRoom)
			{
				yield return 0;
				currentAnim = null;
				yield break;
			}
			var tran = found.transform;
			var currentIndex = tran.GetSiblingIndex();
			// Moves the row to the top of the friend rows, in the hierarchy and in the pool alike,
			// e.g. [sysA, sysB, f1, f2, f3] with a message for f3 becomes [sysA, sysB, f3, f1,
			// f2].
			if(currentIndex != firstNonSystemRoomIndex)
			{
				tran.SetSiblingIndex(firstNonSystemRoomIndex);
				CreatedItems.RemoveAt(currentIndex);
				CreatedItems.Insert(firstNonSystemRoomIndex, found);
				Grid.Reposition();
			}
		}
		else if(contactsLoaded)
		{
			ReloadContactsList();
		}
		yield return 0;
		currentAnim = null;
	}

	public void OnLeaveChatRoom(string groupName)
	{
		for(int i = 0, imax = CreatedItems.Count; i < imax; i++)
		{
			var item = CreatedItems[i];
			if(!item.gameObject.activeSelf)
			{
				break;
			}
			if(item.GroupName.Equals(groupName))
			{
				item.SetLastActiveTimeToNow();
				break;
			}
		}
	}

	#region group events

	/// <summary>
	/// Matches by group name only; username is used just for the log line.
	/// </summary>
	private ContactItem getItem(string username, string groupName)
	{
		for(int i = 0, imax = CreatedItems.Count; i < imax; i++)
		{
			var item = CreatedItems[i];
			if(!item.gameObject.activeSelf)
			{
				Logger.Log("User is not in contacts: \n" + username);
				return null;
			}
			if(item.GroupName.Equals(groupName))
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// On player joined a chat room
	/// </summary>
	public void OnPlayerJoinChat(string username, string groupName, long timeStamp)
	{
		var found = getItem(username, groupName);
		if(found != null)
		{
			found.OnPlayerJoinChat(username, timeStamp);
		}
	}

	/// <summary>
	/// On player left a chat room
	/// </summary>
	public void OnPlayerLeaveChat(string username, string groupName, long timeStamp)
	{
		var found = getItem(username, groupName);
		if(found != null)
		{
			found.OnPlayerLeaveChat(username, timeStamp);
		}
	}

	#endregion

	#region build contact list methods

	private void setContactsList(JSONNode data)
	{
		var systemGroups = data["systemGroups"].AsArray;
		var friends = data["friends"].AsObject["data"].AsArray;
		// createList takes the rooms it shows out of chatRoomsTime, so it gets a copy and the
		// cache keeps them for SortContactList.
		var chatRoomsTime = JSON.Parse(data["chatRoomsTime"].AsObject.ToString()).AsObject;
		contactsLoaded = true;
		animQueue.Add(createList(systemGroups, friends, chatRoomsTime));
	}

	public void ClearContactsList()
	{
		// Rows are only hidden, not destroyed; obtainItem reuses them by index.
		listVersion++;
		currentIndex = 0;
		for(int i = 0, imax = CreatedItems.Count; i < imax; i++)
		{
			CreatedItems[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Reactivates a pooled row at index, or adds a new child to Grid when the index is past the
	/// pool's end.
	/// </summary>
	ContactItem obtainItem(int index)
	{
		if(index < CreatedItems.Count)
		{
			var found = CreatedItems[index];
			found.gameObject.SetActive(true);
			return found;
		}
		else
		{
			var go = NGUITools.AddChild(Grid.gameObject, ContactItemPrefab);
			var contactItem = go.GetComponent<ContactItem>();
			CreatedItems.Add(contactItem);
			return contactItem;
		}
	}

	/// <summary>
	/// Sorts in place: friends that have chat history come first, newest last message first. Those
	/// without history follow, online before offline, then by name. If either room name is empty,
	/// the pair counts as equal.
	/// </summary>
	void sortContactList(JSONArray friends, JSONNode chatRoomsTime)
	{
		friends.Sort((friend1, friend2) =>
		{
			var friend1Name = (string) friend1["user"].AsObject["name"];
			var friend2Name = (string) friend2["user"].AsObject["name"];
			var online1 = friend1["isOnline"].AsInt != 0;
			var online2 = friend2["isOnline"].AsInt != 0;
			var room1 = GetMyRoomName(friend1Name);
			var room2 = GetMyRoomName(friend2Name);
			if(string.IsNullOrEmpty(room1) || string.IsNullOrEmpty(room2))
			{
				return 0;
			}
			var info1 = chatRoomsTime.HasKey(room1)? chatRoomsTime[room1].AsObject : null;
			var info2 = chatRoomsTime.HasKey(room2)? chatRoomsTime[room2].AsObject : null;
			if(info1 == null && info2 == null)
			{
				if(online1 && !online2)
				{
					return -1;
				}
				if(!online1 && online2)
				{
					return 1;
				}
				return string.Compare(friend1Name, friend2Name);
			}
			if(info1 == null) return 1;
			if(info2 == null) return -1;
			var lastMsg1 = info1["lastMessage"].AsObject;
			var lastMsg2 = info2["lastMessage"].AsObject;
			// The times are read crosswise, so the order is descending: last messages at 100 and
			// 200 put the 200 friend first. A missing lastMessage counts as time 0.
			var time1 = lastMsg2 != null? long.Parse((string) lastMsg2["time"]) : 0;
			var time2 = lastMsg1 != null? long.Parse((string) lastMsg1["time"]) : 0;
			return time1.CompareTo(time2);
		});
	}

	/// <summary>
	/// Works on the cached response, so it needs a completed load; the cache's chatRoomsTime still
	/// holds every room.
	/// </summary>
	public void SortContactList()
	{
		var friends = contactsListCache["friends"].AsObject["data"].AsArray;
		var chatRoomsTime = contactsListCache["chatRoomsTime"].AsObject;
		sortContactList(friends, chatRoomsTime);
	}

	/// <summary>
	/// Rebuilds in stages, yielding a frame between them so the UI stays responsive. The stages
	/// are: clear, sort, register friends, load the nicknames of recent senders, add system rooms,
	/// add friends, then add other recent chats. Each room taken from chatRoomsTime is removed, so
	/// the last stage sees only rooms that no row shows yet.
	/// </summary>
	IEnumerator createList(JSONArray systemGroups, JSONArray friends, JSONNode chatRoomsTime)
	{
		PanelLoading.GetInstance().Show();
		var usernameSet = new HashSet<string>();
		yield return 0;
		ClearContactsList();
		FriendSet.Clear();
		FriendNicknameSet.Clear();

		yield return 0;
		sortContactList(friends, chatRoomsTime);
		yield return 0;
		for(int i = 0, imax = friends.Count; i < imax; i++)
		{
			var friend = friends[i].AsObject;
			var bu = new BaasUserData(friend);
			ProfileCaches.AddEntry(bu);
			FriendSet.Add(bu.Username);
			FriendNicknameSet.Add(bu.Nickname);
		}

		yield return 0;
		usernamesInContact.Clear();
		foreach(var roomKey in chatRoomsTime.Keys)
		{
			var chatHistoryData = chatRoomsTime[roomKey];
			var lastMessage = chatHistoryData["lastMessage"].AsObject;
			if(lastMessage == null) continue;
			var usernameInChat = (string) lastMessage["sender"];
			if(string.IsNullOrEmpty(usernameInChat)) continue;
			usernameSet.Add(usernameInChat);
		}
		yield return 0;
		foreach(var username in usernameSet)
		{
			usernamesInContact.Add(username);
		}
		NicknameUtil.LoadNicknamesData(usernamesInContact);
		// Waits for the nickname load, so the rows can show nicknames.
		while(NicknameUtil.IsLoadingData())
		{
			yield return 0;
		}

		for(int i = 0, imax = systemGroups.Count; i < imax; i++)
		{
			var data = systemGroups[i].AsObject;
			var sr = new SystemRoom(data);
			SystemRooms[sr.RoomName] = sr;
			var ci = obtainItem(currentIndex++);
			var roomKey = sr.RoomName;
			if(string.IsNullOrEmpty(roomKey)) continue;
			var chatHistoryData = chatRoomsTime.HasKey(roomKey)? chatRoomsTime[roomKey].AsObject : null;
			chatRoomsTime.Remove(roomKey);
			Constants.GameIdToSystemRoom[sr.GameId] = sr.RoomName;
			ci.SetSystemData(sr.RoomName, sr.GameId,
				chatHistoryData != null? chatHistoryData["lastMessage"].AsObject : null,
				chatHistoryData != null? long.Parse((string) chatHistoryData["lastActiveTime"]) : -1,
				sr.AllowReply);
		}
		yield return 0;
		Grid.Reposition();
		ScrollView.ResetPosition();
		for(int i = 0, imax = friends.Count; i < imax; i++)
		{
			var friend = friends[i].AsObject;
			var ci = obtainItem(currentIndex++);
			var friendUsername = friend["user"].AsObject["name"];
			var roomKey = GetMyRoomName(friendUsername);
			if(string.IsNullOrEmpty(roomKey)) continue;
			var chatHistoryData = chatRoomsTime.HasKey(roomKey)? chatRoomsTime[roomKey].AsObject : null;
			chatRoomsTime.Remove(roomKey);
			ci.SetData(friend,
				chatHistoryData != null? chatHistoryData["lastMessage"].AsObject : null,
				chatHistoryData != null? long.Parse((string) chatHistoryData["lastActiveTime"]) : -1);
			// Refreshes the layout after the first friend and every tenth after it, e.g. i = 0,
			// 10, 20.
			if(i % 10 == 0)
			{
				yield return 0;
				Grid.Reposition();
				ScrollView.ResetPosition();
			}
		}
		yield return 0;
		Grid.Reposition();
		ScrollView.ResetPosition();
		yield return 0;
		var followCount = 0;
		// The rooms left are chats with people outside the friend list; they get rows once their
		// profiles arrive.
		foreach(var roomKey in chatRoomsTime.Keys)
		{
			if(!roomKey.Contains(" ") && roomKey.StartsWith("_chatGame_")) continue;
			var chatHistoryData = chatRoomsTime[roomKey];
			var lastMessage = chatHistoryData["lastMessage"].AsObject;
			if(lastMessage == null) continue;
			var sender = lastMessage["sender"];
			var thisGroupName = lastMessage["groupName"].Value;
			var thisUsernames = thisGroupName.Split(' ');
			// For a name like "alice bob", takes the other user; a single-name group keeps its
			// only name.
			var targetUsername = thisUsernames[0];
			if(targetUsername.Equals(NetworkService.GetInstance().Username) && thisUsernames.Length > 1)
			{
				targetUsername = thisUsernames[1];
			}
			getUserProfileCb(sender, targetUsername, lastMessage, chatHistoryData);
			followCount++;
			// At most 50 profile requests per rebuild.
			if(followCount >= 50) break;
		}
		yield return 0;
		Grid.Reposition();
		// The slot stays held for a second, so the late profile rows can arrive before the next
		// job runs.
		yield return new WaitForSeconds(1);
		currentAnim = null;
		PanelLoading.GetInstance().Hide();
	}

	void getUserProfileCb(string sender, string targetUsername, JSONNode lastMessage, JSONNode chatHistoryData)
	{
		int version = listVersion;
		ProfileCaches.GetUserProfile(targetUsername, user =>
		{
			// An answer from before the list was cleared again has no row in the new list.
			if(user != null && version == listVersion)
			{
				// Runs in a callback, after the rows of this rebuild, so it takes the next index.
				var ci = obtainItem(currentIndex++);
				ci.SetData(false, user.AvatarId, targetUsername, user.Nickname, 
					sender, lastMessage["message"], long.Parse(lastMessage["time"]), null,
					long.Parse((string)chatHistoryData["lastActiveTime"]));
				Grid.Reposition();
			}
		}, true);
	}
		
	#endregion

	public int GetNumberOfContacts()
	{
		// Includes rows added later by profile callbacks.
		return currentIndex;
	}

	public bool IsFriend(string usernameOrNickname)
	{
		// Matches either a username or a nickname.
		return FriendSet.Contains(usernameOrNickname) || FriendNicknameSet.Contains(usernameOrNickname);
	}

	void Update()
	{
		if(currentAnim != null) return;
		if(needReload)
		{
			needReload = false;
			animQueue.Clear();
			currentAnim = Root.RootStartCoroutine(queueReload(true));
			return;
		}
		if(animQueue.Count > 0)
		{
			currentAnim = Root.RootStartCoroutine(animQueue[0]);
			animQueue.RemoveAt(0);
		}
	}

	/// <summary>
	/// Compares each row's timestamp with ChatHistoryManager's last message for its room, and sends
	/// changed rooms through OnMessage.
	/// </summary>
	IEnumerator refreshChatHistory()
	{
		yield return 0;
		for(int i = 0, imax = CreatedItems.Count; i < imax; i++)
		{
			var item = CreatedItems[i];
			if(!item.gameObject.activeSelf)
			{
				break;
			}
			var lastMessage = ChatHistoryManager.GetLastMessageFrom(item.GroupName);
			if(lastMessage != null && lastMessage.HasKey("time"))
			{
				var timeStamp = long.Parse((string) lastMessage["time"]);
				if(item.TimeStamp != timeStamp)
				{
					OnMessage(lastMessage);
				}
			}
		}
		currentAnim = null;
	}
}

public class SystemRoom
{
	public string RoomName;
	public GameId GameId;
	public bool AllowReply;
	
	public SystemRoom(JSONNode data)
	{
	    // A nonzero allowReply means replies are allowed.
	    AllowReply = data["allowReply"].AsInt != 0;
        RoomName = (string)data["name"];
        GameId = (GameId) data["gameId"].AsInt;
    }
}
