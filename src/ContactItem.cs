/*
 * Shows one conversation in the contacts list, either a friend's private room or a game's system
 * room, with nickname, last-message preview, time, online dot and new-message marker.
 * SetData(JSONNode, …) and SetSystemData unpack their input and both call the full SetData, which
 * sets every field. UpdateNewMessage then patches the row as messages arrive. lastActiveTime is
 * the shared reference point: a message newer than it by more than 1000 marks the row new, and a
 * click opens the chat with the old value before resetting it to now.
 */
using System;
using SimpleJSON;
using UnityEngine;

public class ContactItem : MonoBehaviour {
    public UILabel LbNickname;
    public UILabel LbLastMessage;
    public UILabel LbTime;
    public UILabel LbOnline;
    public UILabel LbSender;
    public UISprite Avatar;
    public UISprite OnlineStatus;
    public UISprite NewSprite;
    private string avatarId;
    /// <summary>
    /// Reference time for the new-message check, always compared with a margin of 1000.
    /// </summary>
    private long lastActiveTime;

    /// <summary>
    /// The friend's username, or the room name for a system room; join, leave and sender checks
    /// compare against it.
    /// </summary>
    private string username = string.Empty;
    private GameId gameId;

    public bool IsSystemRoom;
    public string GroupName;

    private DateTime time;
    /// <summary>
    /// False after a -1 timestamp, in which case ReformatTime leaves the time label untouched.
    /// </summary>
    private bool hasTime;

    public bool AllowReply = true;

    public long TimeStamp { get; private set; }

    public bool HasNewMessage() {
        return NewSprite.gameObject.activeSelf;
    }

    /// <summary>
    /// Messages sent by the local user never mark the row new, and the sound plays only when the
    /// marker goes from off to on. This method never switches the marker off.
    /// </summary>
    public void UpdateNewMessage(string sender, string lastMessage, long timeStamp) {
        NicknameUtil.GetNickname(sender, (nick) => {
            LbSender.text = nick;
        });
        updateLastMessage(lastMessage);

        TimeStamp = timeStamp;
        if (timeStamp == -1) {
            hasTime = false;
            LbTime.text = string.Empty;
            NewSprite.gameObject.SetActive(false);
        } else {
            hasTime = true;
            time = TimeUtil.UnixTimeStampToDateTime(timeStamp);
            ReformatTime();
            if (!sender.Equals(NetworkService.GetInstance().Username) && lastActiveTime + 1000 < timeStamp) {
                if (!NewSprite.gameObject.activeSelf && Constants.SOUND) {
                    Sounds.Instance.PlayNewMessageReceive();
                }

                NewSprite.gameObject.SetActive(true);
            }
        }

        // A message from the contact shows them online. In a private room, any other sender,
        // including the local user, moves lastActiveTime to that message's time.
        if (sender.Equals(username)) {
            if (!IsSystemRoom) {
                OnlineStatus.gameObject.SetActive (true);
                OnlineStatus.spriteName = "online2";
            }
        } else {
            if (!IsSystemRoom) {
                lastActiveTime = timeStamp;
            }
        }
    }

    /// <summary>
    /// Example: at time T the reference becomes T+1001, so with the 1000 margin only a message
    /// later than T+2001 marks the row new.
    /// </summary>
    public void SetLastActiveTimeToNow() {
        lastActiveTime = TimeUtil.GetTimeStamp() + 1001;
    }

    public void OnPlayerJoinChat(string player, long timeStamp) {
        if (!IsSystemRoom && player.Equals(username)) {
            OnlineStatus.gameObject.SetActive(true);
            OnlineStatus.spriteName = "online2";
        }
    }

    public void OnPlayerLeaveChat(string player, long timeStamp) {
        if (!IsSystemRoom && player.Equals(username)) {
            OnlineStatus.gameObject.SetActive(true);
            OnlineStatus.spriteName = "offline";
        }
    }

    /// <summary>
    /// Rewrites the time label from the stored DateTime.
    /// </summary>
    internal void ReformatTime() {
        if (hasTime) {
            LbTime.text = NumberUtil.FormatTime(time, true, false);
        }
    }

    /// <summary>
    /// A system room uses its own name as GroupName and keeps the avatar set by SetSystemData.
    /// Unlike UpdateNewMessage, this method does not exclude the local user's own messages, and it
    /// turns the marker off when the message is not newer.
    /// </summary>
    public void SetData(bool isSystemRoom, string avatarId, string username, string nickname, string sender, string lastMessage, long timeStamp, bool? isOnline, long lastUserActiveInThisRoom) {
        IsSystemRoom = isSystemRoom;
        GroupName = isSystemRoom ? username : PanelContactsList.GetMyRoomName(username);

        if (!isSystemRoom) {
            this.avatarId = avatarId;

            int avaId = 0;
            int.TryParse(avatarId, out avaId);
            Avatar.spriteName = AvatarItem.GetAvatarNameFromIndex (avaId);
        }

        lastActiveTime = lastUserActiveInThisRoom;
        this.username = username;
        LbNickname.text = nickname;

        NicknameUtil.GetNickname(sender, (nick) => {
            LbSender.text = nick;
        });
        updateLastMessage(lastMessage);

        TimeStamp = timeStamp;
        if (timeStamp == -1) {
            hasTime = false;
            LbTime.text = string.Empty;
            NewSprite.gameObject.SetActive(false);
        } else {
            hasTime = true;
            time = TimeUtil.UnixTimeStampToDateTime(timeStamp);
            ReformatTime();
            // Example: last active 10000 and message time 10500 gives 11000 < 10500, which is
            // false, so the marker is off; a message at 11200 turns it on.
            if (lastUserActiveInThisRoom + 1000 < timeStamp) {
                if (!NewSprite.gameObject.activeSelf && Constants.SOUND) {
                    Sounds.Instance.PlayNewMessageReceive();
                }

                NewSprite.gameObject.SetActive(true);
            } else {
                NewSprite.gameObject.SetActive(false);
            }
        }

        // A null isOnline hides the dot entirely, while true or false chooses its sprite.
        if (!isOnline.HasValue) {
            OnlineStatus.gameObject.SetActive(false);
        } else {
            OnlineStatus.gameObject.SetActive(true);
            OnlineStatus.spriteName = isOnline.Value ? "online2" : "offline";
        }
    }

    /// <summary>
    /// A greet message shows the localized greeting, a JSON message a generic new-message text, and
    /// anything else its raw text.
    /// </summary>
    private void updateLastMessage(string lastMessage) {
        if (lastMessage.StartsWith(ChatItem.GREET_PREFIX)) {
            LbLastMessage.text = Localization.Get("greet");
        } else if (lastMessage.StartsWith(ChatItem.JSON_PREFIX)) {
            LbLastMessage.text = Localization.Get("new_message");
        } else {
            LbLastMessage.text = lastMessage;
        }
    }

    /// <summary>
    /// The nickname comes from the anonymous-visible profile and falls back to the username when
    /// empty. Any nonzero isOnline counts as online. With no last message the row gets an empty
    /// sender and message and a -1 timestamp.
    /// </summary>
    public void SetData(JSONNode friendData, JSONNode lastMessage, long lastActiveTime) {
        JSONClass registeredProfile = friendData["visibleByRegisteredUsers"].AsObject;
        JSONClass profile = friendData["visibleByAnonymousUsers"].AsObject;
        JSONNode nickname = profile["nickname"];
        username = (string)friendData["user"].AsObject["name"];
        if (string.IsNullOrEmpty(nickname)) {
            nickname = username;
        }

        if (lastMessage != null) {
            string sender = lastMessage["sender"];
            SetData(false, profile["avatarId"], username, nickname, sender, lastMessage["message"], long.Parse(lastMessage["time"]), !friendData["isOnline"].AsInt.Equals(0), lastActiveTime);
        } else {
            SetData(false, profile["avatarId"], username, nickname, string.Empty, string.Empty, -1, !friendData["isOnline"].AsInt.Equals(0), lastActiveTime);
        }
    }

    /// <summary>
    /// The game name stands in for the nickname, and isOnline is always true, so a system room
    /// always shows the online dot.
    /// </summary>
    public void SetSystemData(string roomName, GameId gameId, JSONNode lastMessage, long lastActiveTime, bool allowReply) {
        string gameName = Constants.GetGameIdString(gameId, null);
        Avatar.spriteName = AvatarItem.GetSystemAvatar (gameId);
        this.gameId = gameId;
        username = roomName;
        AllowReply = allowReply;
        if (lastMessage != null) {
            string sender = lastMessage["sender"];
            SetData(true, string.Empty, username, gameName, sender, lastMessage["message"], long.Parse(lastMessage["time"]), true, lastActiveTime);
        } else {
            SetData(true, string.Empty, username, gameName, string.Empty, string.Empty, -1, true, lastActiveTime);
        }
    }

    /// <summary>
    /// The chat panel receives the old lastActiveTime before it is reset to now, and the new marker
    /// is cleared.
    /// </summary>
    private void OnClick() {
        GroupController.GetInstance().ShowPanelChat(IsSystemRoom, gameId, username, avatarId, lastActiveTime, false, AllowReply);
        lastActiveTime = TimeUtil.GetTimeStamp();
        NewSprite.gameObject.SetActive(false);

        if (Constants.SOUND) {
            Sounds.Instance.Button.Play ();
        }
    }
}
