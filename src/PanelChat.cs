/*
 * Drives a chat panel with two tabs, a message list for one group and a list of open and playing
 * matches, on a pool of reused ChatItem rows. Network and history callbacks never build rows
 * directly: they queue coroutines in animQueue, and Update starts them one at a time. Each
 * coroutine clears currentAnim when it ends, which frees the slot for the next. Show, then
 * LoadChatList or LoadListOfMatches, sets currentGroupName and historyLoaded, and incoming
 * messages and invitations are dropped until historyLoaded is true. Hide stops the running
 * coroutine and empties the queue.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;
using System.Collections.Generic;
using System;

public class PanelChat : MonoBehaviour
{
	public const int NORMAL_CHAT_DEPTH = 12;
	public const int ON_GAME_CHAT_DEPTH = 22;
	public GameObject ChatActions;
	public GameObject ChatActionsUpper;

	public UIButton BtnFollow;
	public UIButton BtnUnfollow;
	public UIInput TfContent;

	public PanelChatProfile ChatProfile;
	public PanelProfile MainProfile;
	public PanelContactsList ContactList;

	public UIPanel ChatPanel;
	public UIPanel ChatItemPanel;
	public UIPanel EmoUIPanel;
	public UISprite ChatBg;
	public UISprite ProfileBg;
	public UIButton ChatTab;
	public UIButton MatchTab;
	public UIButton ReloadBtn;

	[HideInInspector]
	public bool GameMode = false;

	public float GameModeTransparency = 0.85f;

	public UIScrollBar ScrollBar;
	public GameObject ChatItemPrefab;
	public UIGrid GridChat;
	public UITable TableChat;
	public UIScrollView ScrollView;
	public string AvatarId;

	/// <summary>
	/// Row pool in display order: active rows first, inactive ones after. obtainItem grows it to at
	/// most 129 entries.
	/// </summary>
	private List<ChatItem> CreatedItems = new List<ChatItem>(64);

	/// <summary>
	/// Index of the next pool slot to fill. ClearChatList resets it to 0, and each new row adds
	/// one.
	/// </summary>
	private int currentIndex = 0;
	private string currentGroupName;
	private bool historyLoaded;
	/// <summary>
	/// Usernames gathered by the list builders so profiles and nicknames can be fetched in one
	/// batch before rows are filled.
	/// </summary>
	private JSONArray chatterUsernames = new JSONArray();
	/// <summary>
	/// Rooms created in this group, filled by loadCreatedRoom. createList merges them into the
	/// message history by creation time and empties the list.
	/// </summary>
	private List<RoomSetting> createdRooms = new List<RoomSetting>();

	/// <summary>
	/// The coroutine that currently holds the animation slot. While it is non-null, Update starts
	/// nothing else from animQueue.
	/// </summary>
	private Coroutine currentAnim;
	private List<IEnumerator> animQueue = new List<IEnumerator>();

	public string TargetUsername;
	public long LastUserActiveTimeInThisRoom;
	public bool IsSystemRoom;
	public GameId GameId;

	private float scrollValue;
	private bool allowReply = true;

	public PanelCreateMatch CreateMatchPn;
	public EmoPanel EmoPanel;
	public UISprite NewMessageIndicator;

	public void Send()
	{
		SendText(TfContent.value);
	}

	/// <summary>
	/// Takes the text as a parameter so callers can send text that is not in the input field.
	/// </summary>
	public void SendText(string msg)
	{
		// update last sent time
		LastUserActiveTimeInThisRoom = TimeUtil.GetTimeStamp();

		// remove tag new message in last message
		for(int i = CreatedItems.Count -1; i >= 0; i--){
			ChatItem item = CreatedItems[i];

			if (!item.IsNewMessage()) {
				break;
			}

			item.TurnOffNew();
		}

		msg = msg.Trim();

		// Nothing is sent when the trimmed text is empty or no group has been resolved. In game
		// mode the panel still hides.
		if (!string.IsNullOrEmpty(msg) && !string.IsNullOrEmpty(currentGroupName))
		{
			// The input is cleared before the server replies. On error this callback puts the
			// trimmed text back so the user can resend it.
			NetworkService.GetInstance().ChatGroup(currentGroupName, msg, (err, code) => {
				if (err) {
					TfContent.value = msg;
				}
			});

			TfContent.value = string.Empty;
		}

		if (GameMode) {
			Hide();
		}
	}

	/// <summary>
	/// Runs the queued list work in order, one coroutine per free slot.
	/// </summary>
	void Update () {
		if (currentAnim == null) {
			if (animQueue.Count > 0) {
				// Takes the queue head only when the slot is free. The coroutine started here must
				// set currentAnim to null itself, or the queue stalls.
				currentAnim = Root.RootStartCoroutine (animQueue [0]);
				animQueue.RemoveAt (0);
			} else
			if (Input.GetKeyDown (KeyCode.Escape)) {
				if (EmoPanel.gameObject.activeSelf) {
					EmoPanel.Hide ();
				} else {
					Hide ();
				}
			}
		}
	}
	
	public void FollowClick(){
		if (string.IsNullOrEmpty (TargetUsername)) {
			return;
		}

		PanelLoading.GetInstance ().Show ();
		NetworkService.GetInstance ().Follow (TargetUsername, (err, code) => {
			PanelLoading.GetInstance().Hide();
			if (!err) {
				BtnUnfollow.gameObject.SetActive(false);
				BtnFollow.gameObject.SetActive(false);
				ContactList.ReloadContactsList();
				DialogManager.Instance.Dialog1Btn.Show("information", Localization.Get("follow_successfully"), "Ok", null);
			}
		});
	}

	public void UnfollowClick(){
		if (string.IsNullOrEmpty (TargetUsername)) {
			return;
		}

		PanelLoading.GetInstance ().Show ();
		NetworkService.GetInstance ().Unfollow (TargetUsername, (err, code) => {
			PanelLoading.GetInstance().Hide();
			if (!err) {
				BtnUnfollow.gameObject.SetActive(false);
				BtnFollow.gameObject.SetActive(false);
				ContactList.ReloadContactsList();
				DialogManager.Instance.Dialog1Btn.Show("information", Localization.Get("unfollow_successfully"), "Ok", null);
			}
		});
	}
	
	public void SaveCurrentScrollValue()
	{
		scrollValue = ScrollBar.value;
	}
	
	public void RestoreCurrentScrollValue()
	{
		ScrollBar.value = scrollValue;
	}

	/// <summary>
	/// ChatHistoryManager records the message first. A row is queued only if the manager reports a
	/// new chat message, the history is loaded, the group matches, and this panel is active.
	/// </summary>
	public void OnMessage (JSONNode message)
	{
		bool newChatMessage = ChatHistoryManager.OnGetMessage (message);

		if (newChatMessage) {
			if (!historyLoaded)
				return;

			string groupName = (string)message ["groupName"];
			if (!string.IsNullOrEmpty (groupName) && groupName.Equals (currentGroupName) 
				&& gameObject.activeSelf) {
					animQueue.Add(queueOnMessage (message));
			}
		}
	}
	
	/// <summary>
	/// Waits one frame, then either adds a row or only flags the new message, depending on which
	/// tab is showing.
	/// </summary>
	IEnumerator queueOnMessage(JSONNode message) {
		yield return 0;

		float validatedScrollValue = ScrollBar.value;
		
		// LoadChatList disables ChatTab, so a disabled ChatTab means the message list is on
		// screen. Otherwise the matches tab is showing, and only the indicator and sound are used.
		if (!ChatTab.isEnabled) {
			int index;
			ChatItem ci = obtainItem (index = currentIndex++);
			long time = 0;
			long.TryParse ((string)message["time"], out time);
			ci.SetData ((string)message ["sender"], (string)message ["message"],
			time, LastUserActiveTimeInThisRoom,
			message.HasKey("url") ? (string)message["url"] : null);

			// A scroll value above 0.9 counts as reading the bottom: a value of 0.95 jumps to the
			// end, while 0.5 only re-lays out the table and keeps the position.
			if (validatedScrollValue > 0.9f && gameObject.activeInHierarchy) {
				SortToBottom (false, 1);
			} else {
				SortToBottom (true, validatedScrollValue);
			}
		} else {
			NewMessageIndicator.gameObject.SetActive(true);

			if (Constants.SOUND) {
				Sounds.Instance.PlayNewMessageReceive();
			}
		}
		
		currentAnim = null;
	}

	/// <summary>
	/// Only queues the work. It runs after the current coroutine releases the slot.
	/// </summary>
	public void SortToBottom(bool tableSortOnly, float scroll) {
		animQueue.Add (sortAndToBottom (tableSortOnly, scroll));
	}

	public void OnMatchInvitation (JSONNode message)
	{
		if (!historyLoaded)
			return;
		
		RoomSetting roomSetting = new RoomSetting (message ["roomSetting"].AsObject);

		string roomId = (string)message ["roomId"];
		
		animQueue.Add (queueOnMatchInvitation (roomId, roomSetting, true));
	}

	/// <summary>
	/// Reads the scroll position before the 0.3 s wait, so the bottom check uses where the user was
	/// when the invitation was queued.
	/// </summary>
	IEnumerator queueOnMatchInvitation(string roomId, RoomSetting roomSetting, bool sort) {
		float validatedScrollValue = ScrollBar.value;

		yield return new WaitForSeconds(0.3f);
		yield return 0;
		
		onMatchInvitation (roomId, roomSetting, sort);

		yield return 0;
		// Only an invitation for the open group changes the visible rows, so only then is the view
		// reset and scrolled.
		if (roomSetting.GroupName.Equals(currentGroupName)) {
			ScrollView.ResetPosition();
			
			yield return 0;
			if (validatedScrollValue > 0.9f && gameObject.activeInHierarchy) {
				SortToBottom(false, 1);
			} else {
				SortToBottom (true, validatedScrollValue);
			}
		}
		
		currentAnim = null;
	}

	/// <summary>
	/// Scans active rows for a match row with the same room id or the same room owner, and
	/// refreshes it in place. Without sort, the first hit updates and returns. With sort, every hit
	/// is updated, and the last hit is moved to the end of the active rows. When no row matches, a
	/// new row is appended.
	/// </summary>
	private void onMatchInvitation(string roomId, RoomSetting roomSetting, bool sort = false) {
		if (!historyLoaded || string.IsNullOrEmpty (roomId))
			return;

		if (roomSetting.GroupName.Equals (currentGroupName)) {
			int insertIndex = -1;
			int itemCount = CreatedItems.Count;
			for (int i = 0, cnt = CreatedItems.Count; i < cnt; i++) {
				ChatItem child = CreatedItems[i];

				// The first inactive row ends the active region, so itemCount becomes the number
				// of active rows.
				if (!child.gameObject.activeSelf) {
					itemCount = i;
					break;
				}

				if (child.roomSetting != null) {
					// A matching owner counts as a hit, so a second room from the same owner
					// replaces that owner's existing row.
					if (roomId.Equals (child.roomId)
					    || (child.roomSetting != null && roomSetting.Owner != null
						&& roomSetting.Owner.Equals (child.roomSetting.Owner))) {
						insertIndex = i;
						child.SetMatchData (roomId, roomSetting);

						if (!sort) {
							return;
						}
					}
				}
			}

			// With no hit, a new row is filled. For example, with 5 active rows and a hit at index
			// 1 under sort, that row moves to index 4, the last active slot.
			if (insertIndex == -1) {
				int index;
				ChatItem ci = obtainItem (index = currentIndex++);

				ci.SetMatchData (roomId, roomSetting);
			} else {
				ChatItem child = CreatedItems[insertIndex];
				CreatedItems.RemoveAt(insertIndex);

				// The pool order and the transform sibling order are changed together so the
				// UITable layout follows the list.
				CreatedItems.Insert(itemCount - 1, child);
				child.transform.SetSiblingIndex(itemCount - 1);
			}
		}
	}

	public void ShowMainProfile(){
		if(IsSystemRoom)
			return;

		if (!string.IsNullOrEmpty (TargetUsername))
			MainProfile.ShowPlayerProfile(TargetUsername);
	}

	/// <summary>
	/// Waits until every active row reports IsChatItemReady, then lays out the table. Unless
	/// tableSortOnly is set, it also resets the view and moves the scroll bar from scroll up to 1
	/// in steps of 0.1 per frame.
	/// </summary>
	private IEnumerator sortAndToBottom(bool tableSortOnly, float scroll) {
		bool isChatItemReady = false;
		while (!isChatItemReady) {
			isChatItemReady = true;
			for (int i = 0, cnt = CreatedItems.Count; i < cnt; i++) {
				if(!CreatedItems[i].gameObject.activeSelf) {
					break;
				}
				
				if (!CreatedItems[i].IsChatItemReady) {
					isChatItemReady = false;
					break;
				}

				// Yields at i = 0, 49, 98 … so long pools are checked over several frames.
				if (i % 49 == 0) {
					yield return 0;
				}
			}

			yield return 0;
		}

		yield return 0; // STAY here!
		
		TableChat.Reposition();

		if(!tableSortOnly) {
			float currentValue = scroll;

			ScrollView.ResetPosition();

			yield return 0;
			ScrollBar.value = currentValue;

			yield return 0;
			// Starting at 0.35, the bar steps through 0.45 … 0.95 and then reaches at least 1. The
			// assignment after the loop clamps it to exactly 1.
			while (ScrollBar.value < 1) {
				ScrollBar.value += 0.1f;
				yield return 0;
			}

			ScrollBar.value = 1;
		}

		currentAnim = null;
	}

	public void Show() {
		gameObject.SetActive (true);

		EnableScrollView ();
		ClearChatList();

		if (!GameMode) {
			GroupController.GetInstance().MiniProfile.Hide();
		}
	}

	/// <summary>
	/// Switches to the matches tab: disables MatchTab, shows the reload button, and resolves the
	/// group name the same way as LoadChatList. An empty name hides the whole panel.
	/// </summary>
	public void LoadListOfMatches()
	{
		ChatTab.isEnabled = true;
		MatchTab.isEnabled = false;
		ReloadBtn.gameObject.SetActive(true);

		PanelLoading.GetInstance().Show();
		
		ClearChatList();
		EmoPanel.Hide();

		string roomName = (IsSystemRoom ? TargetUsername : PanelContactsList.GetMyRoomName(TargetUsername));
		string groupName = currentGroupName = roomName;
		if (string.IsNullOrEmpty(groupName))
		{
			PanelLoading.GetInstance().Hide();
			Hide();
			return;
		}

		ChatActionsUpper.SetActive(true);

		// For XO only created rooms are listed. Other games also fetch the playing matches first
		// and then the created rooms. GameId.NONE lists nothing and hides the match actions.
		if (GameId == GameId.XO) {
			NetworkService.GetInstance().GetCreatedRooms(groupName, (err, code, data) => {
				if (err) {
					Logger.Error("Get created rooms fail: "+code);
					PanelLoading.GetInstance().Hide();
				} else {
					historyLoaded = true;
					
					animQueue.Add(createPlayingMatchesList(data, null));
				}
			});
		} else 
			if (GameId != GameId.NONE) {
		NetworkService.GetInstance().GetListOfMatches(GameId, (err, code, data) =>
		{
			if (err)
			{
				Logger.Error("Get list matches error: " + code);
					PanelLoading.GetInstance().Hide();
			}
			else
				{
					NetworkService.GetInstance().GetCreatedRooms(groupName, (err2, code2, data2) => {
						if (err2) {
							Logger.Error("Get created rooms fail: "+code2);
							PanelLoading.GetInstance().Hide();
						} else {
							historyLoaded = true;

							animQueue.Add(createPlayingMatchesList(data2, data));
						}
					});
			}
		});
			} else 
			{
				PanelLoading.GetInstance().Hide();
				ChatActionsUpper.SetActive(false);
			} 

		// The text input row is hidden on this tab. LoadChatList shows it again, depending on
		// allowReply.
		ChatActions.SetActive(false);
}

	public void SetAllowReplay(bool allow) {
		allowReply = allow;
	}
	
	/// <summary>
	/// Stopping the running coroutine and clearing the queue stop rows from being built into a
	/// hidden panel. historyLoaded = false makes OnMessage and OnMatchInvitation ignore traffic
	/// until the next load.
	/// </summary>
	public void Hide() {
		EmoPanel.Hide();
		CreateMatchPn.Hide();
		gameObject.SetActive (false);

		if (currentAnim != null) {
			Root.RootStopCoroutine (currentAnim);
		}
		currentAnim = null;
		animQueue.Clear();		
		historyLoaded = false;

		if(!GameMode) {
			GroupController.GetInstance().MiniProfile.Show();
			
			if(!string.IsNullOrEmpty(currentGroupName)) {
				GroupController.GetInstance().PanelContactsList.OnLeaveChatRoom(currentGroupName);
			}
		}
	}

	public void JoinChatGroup() {
		string groupName = currentGroupName = IsSystemRoom ? TargetUsername : PanelContactsList.GetMyRoomName(TargetUsername);
		NetworkService.GetInstance ().JoinChatGroup (groupName, (err2, code2) => {
				if (err2) {
					Logger.Log("Join chat error: "+groupName);
					PanelLoading.GetInstance().Hide();
					Hide();
			return;
		}
		});
	}

	/// <summary>
	/// Switches to the message tab, resolves the group, and sets up the profile header and follow
	/// buttons. Then it loads the history, and loadCreatedRoom queues the row build.
	/// </summary>
	public void LoadChatList()
	{
		ChatTab.isEnabled = false;
		MatchTab.isEnabled = true;
		ReloadBtn.gameObject.SetActive(false);
		NewMessageIndicator.gameObject.SetActive(false);
		ChatActions.SetActive(allowReply);

		historyLoaded = false;

		PanelLoading.GetInstance().Show();

		createdRooms.Clear();
		EmoPanel.Hide();
		string roomName = IsSystemRoom ? TargetUsername : PanelContactsList.GetMyRoomName(TargetUsername);
		string groupName = currentGroupName = roomName;

		NetworkService netSvc = NetworkService.GetInstance();

		if (string.IsNullOrEmpty(groupName))
		{
			PanelLoading.GetInstance().Hide();
			Hide();
			return;
		}

		ChatActionsUpper.SetActive(GameId != GameId.NONE);

		if (IsSystemRoom) {
			ChatProfile.SetSystemProfile(GameId);
			BtnUnfollow.gameObject.SetActive(false);
			BtnFollow.gameObject.SetActive(false);
		} else {
			ChatProfile.ReLoadProfile (TargetUsername);

			if (ContactList.IsFriend (TargetUsername)) {
				BtnUnfollow.gameObject.SetActive(true);
				BtnFollow.gameObject.SetActive(false);
			} else {
				BtnUnfollow.gameObject.SetActive(false);
				BtnFollow.gameObject.SetActive(true);
			}

			// The profile answer can arrive later and overrides allowReply, which SetAllowReplay
			// may have set. A profile that blocks chat hides both action rows and shows a notice.
			ProfileCaches.GetUserProfile(TargetUsername, (profile) => {
				allowReply = !profile.BlockChat;
				ChatActions.SetActive(allowReply);
				ChatActionsUpper.SetActive(allowReply);
				if (!allowReply) {
					DialogManager.Instance.Dialog1Btn.Show("information", Localization.Get("block_chat_message"), "Ok", null);
				}
			}, true);
		}
		
		// A null history only hides the loading indicator. A history that arrives after the panel
		// was hidden builds nothing.
		ChatHistoryManager.GetChatHistory(groupName, (data) => {
			if (data == null) {
				PanelLoading.GetInstance().Hide();
				return;
			}
			// The history must not be rendered while the panel is inactive, because the queued
			// coroutine would be cleared or run against a hidden view.
			if (gameObject.activeInHierarchy) {
				loadCreatedRoom(groupName, data);
			} else {
				PanelLoading.GetInstance().Hide();
			}
		});
	}

	/// <summary>
	/// For a real game, collects the group's created rooms into createdRooms, with RoomCode set
	/// from roomId, and sorts them before the merged list is built. GameId.NONE skips the request.
	/// </summary>
	internal void loadCreatedRoom(string groupName, JSONArray data) {
		if (GameId != GameId.NONE) {
			NetworkService.GetInstance().GetCreatedRooms(groupName, (err, code, data2) => {
				if (err) {
					Logger.Error("Get created rooms fail: "+code);
				} else {
					for (int i = 0, cnt = data2.Count; i < cnt; i++) {
						var createdRoom = data2[i];
						RoomSetting roomSetting = new RoomSetting(createdRoom["roomSetting"].AsObject);

						string roomId = createdRoom["roomId"];
						roomSetting.RoomCode = roomId;

						createdRooms.Add(roomSetting);
					}

					createdRooms.Sort();
				}

				// Runs on error too, so the message history is still shown, just without room
				// rows.
				historyLoaded = true;
				animQueue.Add(createList(data));
			});
		} else {
			historyLoaded = true;
			animQueue.Add(createList(data));
		}
	}

	/// <summary>
	/// Deactivates rows instead of destroying them and restarts filling at slot 0, so obtainItem
	/// can reuse them.
	/// </summary>
	public void ClearChatList()
	{
		currentIndex = 0;
		for (int i = 0, cnt = CreatedItems.Count; i < cnt; i++) {
			CreatedItems[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Returns the row for a slot, reusing pooled rows first. Beyond 129 rows, the oldest row is
	/// recycled to the end.
	/// </summary>
	private ChatItem obtainItem(int index) {
		if(index < CreatedItems.Count) {
			ChatItem item = CreatedItems[index];
			item.gameObject.SetActive(true);
			return item;
		}

		// Slots 0 through 128 may create new rows, so the pool grows to at most 129.
		if (index <= 128)
		{
			GameObject gameItem = NGUITools.AddChild(GridChat.gameObject, ChatItemPrefab);
			ChatItem child = gameItem.GetComponent<ChatItem>();
			CreatedItems.Add(child);
			return child;
		} else {
			// For example, at index 129 with 129 rows, row 0 moves to the end and is hidden. The
			// recursive call with 128 then returns that same row, activated as the newest.
			// currentIndex keeps growing while the pool size stays fixed.
			int lastIndex = CreatedItems.Count - 1;

			ChatItem child = CreatedItems[0];
			CreatedItems.RemoveAt(0);
			CreatedItems.Add(child);
			child.gameObject.SetActive(false);
			child.transform.SetSiblingIndex(lastIndex);

			index = 128;

			return obtainItem(index);
		}
	}

	/// <summary>
	/// Builds the message list. The history is flattened if needed, profiles and nicknames are
	/// loaded, and rows are filled in time order with room rows inserted between messages. Then it
	/// waits until the rows are ready and scrolls to the bottom.
	/// </summary>
	private IEnumerator createList(JSONArray compressedChatHistory)
	{
		HashSet<string> chatters = new HashSet<string>();
		chatterUsernames.Clear();

		ClearChatList();

		yield return 0;
		
		// With no messages and no rooms, it frees the slot itself before yield break, since the
		// final assignment is skipped.
		if (compressedChatHistory.Count == 0 && createdRooms.Count == 0) {
			PanelLoading.GetInstance().Hide();
			currentAnim = null;
			yield break;
		}
		
		JSONArray chatHistory = compressedChatHistory;

		// The grouped form has one entry per sender, each holding a messages array. Each message
		// gets its sender copied in before the groups are merged.
		if (compressedChatHistory.Count > 0 && compressedChatHistory[0].AsObject.HasKey("messages")) {
			chatHistory = new JSONArray();

			List<JSONArray> needMergedMessages = new List<JSONArray>();

			for (int i = 0, cnt = compressedChatHistory.Count; i < cnt; i++) {
				JSONClass senderMessage = compressedChatHistory[i].AsObject;
				
				JSONArray messages = senderMessage["messages"].AsArray;
				string _sender = senderMessage["sender"];
				needMergedMessages.Add(messages);
				
				for (int j = 0, len = messages.Count; j < len; j++) {
					messages[j].AsObject.Add("sender", _sender);
				}
				
				chatters.Add(_sender);
			}
			
			// Merges the groups by repeatedly taking the head with the smallest time. For example,
			// heads A:[1,5] and B:[3] produce 1, 3, 5.
			while (true) {	
				long _minTime = long.MaxValue;
				int _index = 0;
				for (int i = 0, cnt = needMergedMessages.Count; i < cnt; i++) {
					JSONArray m = needMergedMessages[i];
					
					if (m.Count > 0) {
						JSONClass item = m[0].AsObject;
						
						long time = 0;
						long.TryParse((string)item["time"], out time);
						
						// The strict less-than means that on equal times the earlier sender group
						// wins. A time that fails to parse counts as 0 and is taken first.
						if (time < _minTime) {
							_index = i;
							_minTime = time;
						}
					}
				}
				
				if (_minTime < long.MaxValue) {
					JSONArray m = needMergedMessages[_index];
					chatHistory.Add(m[0].AsObject);
					m.Remove(0);
				} else {
					break;
				}
			}
			
			// Stores the flattened history, so ChatHistoryManager holds the merged form for this
			// group afterwards.
			ChatHistoryManager.SetChatHistory (currentGroupName, chatHistory);
		}

		yield return 0;

		for (int i = 0, cnt = createdRooms.Count; i < cnt; i++) {
			var room = createdRooms[i];

			if(!string.IsNullOrEmpty(room.Owner)) {
				chatters.Add(room.Owner);
			}
		}

		foreach (String username in chatters) {
			chatterUsernames.Add (username);
		}

		// Waits for any earlier profile load to finish before starting this batch, then waits for
		// this batch and then for nicknames. Rows are filled only after both have loaded.
		while (ProfileCaches.IsLoadingData ()) {
			yield return 0;
		}
		
		ProfileCaches.FetchUserProfiles (chatterUsernames);
		
		while (ProfileCaches.IsLoadingData ()) {
			yield return 0;
		}
		
		NicknameUtil.LoadNicknamesData (chatterUsernames);
		
		while (NicknameUtil.IsLoadingData ()) {
			yield return 0;
		}

		int index;		
		for(int i=0, cnt=chatHistory.Count; i<cnt; i++) {
			JSONClass message = chatHistory[i].AsObject;

			long time = 0;
			long.TryParse((string)message["time"], out time);
			// Before each message row, every room created before that message's time is added,
			// taken from the head of the list. This keeps rooms in place only if createdRooms is
			// in creation order.
			while(createdRooms.Count > 0 && createdRooms[0].TimeCreated < time) {
				RoomSetting room = createdRooms[0];

				onMatchInvitation(room.RoomCode, room);

				createdRooms.RemoveAt(0);

				yield return 0;
			}
			
			ChatItem ci = obtainItem (index = currentIndex++);

			ci.SetData ((string)message ["sender"], (string)message ["message"],
			            time, LastUserActiveTimeInThisRoom,
			            message.HasKey("url") ? message["url"] : null);

			// Every 30 messages it yields a frame and re-lays out the table, which spreads the
			// work of long histories.
			if (i % 30 == 29) {
				yield return 0;
				TableChat.Reposition ();
			}
		}
		
		yield return 0;

		// Rooms created after the last message are appended at the end.
		for(int i = 0, cnt = createdRooms.Count; i < cnt; i++) {
			RoomSetting room = createdRooms[i];

			onMatchInvitation(room.RoomCode, room);

			yield return 0;
		}

		createdRooms.Clear();

		bool isChatItemReady = false;

		// Waits until every active row reports ready, checking again each frame, so the layout and
		// scroll position use final row sizes.
		while (!isChatItemReady) {
			isChatItemReady = true;
			for (int i = 0, cnt = CreatedItems.Count; i < cnt; i++) {
				if(!CreatedItems[i].gameObject.activeSelf) {
					break;
				}

				if (!CreatedItems[i].IsChatItemReady) {
					isChatItemReady = false;
					break;
				}
			}

			yield return 0;
		}

		TableChat.Reposition ();
		yield return 0;

		ScrollView.ResetPosition();
		yield return 0;
		
		// The message list opens at the bottom, on the newest message. The matches list opens at
		// 0.
		ScrollBar.value = 1;
		PanelLoading.GetInstance().Hide();

		currentAnim = null;
	}
	
	/// <summary>
	/// Builds the matches tab: created-room rows first, then playing-match rows. Usernames from
	/// both are gathered so profiles and nicknames load before any row is filled. Either array may
	/// be null.
	/// </summary>
	private IEnumerator createPlayingMatchesList(JSONArray createdRoom, JSONArray playingMatches)
	{
		HashSet<string> usernames = new HashSet<string>();
		chatterUsernames.Clear();

		ClearChatList();

		yield return 0;

		if (createdRoom != null) {
			for (int i = 0, cnt = createdRoom.Count; i < cnt; i++) {
				JSONClass room = createdRoom [i].AsObject;
				
				string creator = room ["roomSetting"].AsObject ["owner"];
				if (!string.IsNullOrEmpty (creator)) {
					usernames.Add (creator);
				}

				yield return 0;
			}
		}

		if (playingMatches != null) {
			for (int i = 0, cnt = playingMatches.Count; i < cnt; i ++) {
				JSONClass room = playingMatches [i].AsObject;
				
				string uname1 = (string) room ["username1"];
				string uname2 = (string) room ["username2"];
				
				if (!string.IsNullOrEmpty (uname1)) {
					usernames.Add (uname1);
				}
				
				if (!string.IsNullOrEmpty (uname2)) {
					usernames.Add (uname2);
				}

				yield return 0;
			}
		}
		
		foreach (String username in usernames) {
			chatterUsernames.Add (username);
		}
		
		while (ProfileCaches.IsLoadingData ()) {
			yield return 0;
		}
		
		// Uses the same wait, fetch, wait, nicknames order as createList, so a load that is
		// already running finishes before this batch starts.
		ProfileCaches.FetchUserProfiles (chatterUsernames);
		
		while (ProfileCaches.IsLoadingData ()) {
			yield return 0;
		}
		
		NicknameUtil.LoadNicknamesData (chatterUsernames);
		
		while (NicknameUtil.IsLoadingData ()) {
			yield return 0;
		}

		// Yields and re-lays out the table at i = 0, 10, 20 … while filling rows.
		if (createdRoom != null) {
			for (int i = 0, cnt = createdRoom.Count; i < cnt; i ++) {
				JSONClass room = createdRoom [i].AsObject;
				
				RoomSetting roomSetting = new RoomSetting (room ["roomSetting"].AsObject);
				string roomId = room ["roomId"];
				roomSetting.RoomCode = roomId;
				
				int index;
				ChatItem ci = obtainItem(index = currentIndex++);

				ci.SetMatchData (roomId, roomSetting);

				if (i % 10 == 0) {
					yield return 0;
					TableChat.Reposition ();
				}
				
			}
		}
		
		yield return 0;

		if (playingMatches != null) {
			for (int i = 0, cnt = playingMatches.Count; i < cnt; i ++) {
				JSONClass room = playingMatches [i].AsObject;

				int index;
				ChatItem ci = obtainItem(index = currentIndex++);

				ci.SetPlayingMatchData(room);

				if (i % 10 == 0) {
					yield return 0;
					TableChat.Reposition ();
				}
			}
		}
		
		yield return 0;
		
		TableChat.Reposition ();
		
		ScrollView.ResetPosition();
		yield return 0;
		
		// Opens the matches list at the top.
		ScrollBar.value = 0;

		PanelLoading.GetInstance().Hide();

		currentAnim = null;
	}

	public void CreateMatchClick() {
		if (!string.IsNullOrEmpty (currentGroupName) && GameId != GameId.NONE) {
			CreateMatchPn.Show(currentGroupName, GameId);
		}
	}

	public void DisableScrollView()
	{
	}
	
	public void EnableScrollView()
	{
	}

	/// <summary>
	/// Lifts the chat panel, its items and the emoji panel above the game at depths 22, 23 and 25.
	/// This keeps their order from the normal 12, 13 and 15. The background alpha is set to
	/// GameModeTransparency, and the profile header is hidden.
	/// </summary>
	public void ToTopOfPanelGame()
	{
		GameMode = true;
		ChatPanel.depth = ON_GAME_CHAT_DEPTH;
		ChatItemPanel.depth = 23;
		EmoUIPanel.depth = 25;

		Color chatbgColor = ChatBg.color;
		chatbgColor.a = GameModeTransparency;
		ChatBg.color = chatbgColor;
		ChatProfile.gameObject.SetActive (false);
	}

	/// <summary>
	/// Undoes ToTopOfPanelGame: sets the normal depths, an opaque background and a visible profile
	/// header. Hide uses GameMode to decide whether to show the mini profile again.
	/// </summary>
	public void ToNormalDepth()
	{
		GameMode = false;
		ChatPanel.depth = NORMAL_CHAT_DEPTH;
		ChatItemPanel.depth = 13;
		EmoUIPanel.depth = 15;

		Color chatbgColor = ChatBg.color;
		chatbgColor.a = 1;
		ChatBg.color = chatbgColor;
		ChatProfile.gameObject.SetActive (true);
	}
}
