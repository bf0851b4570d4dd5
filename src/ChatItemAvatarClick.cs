/*
 * On click, opens the profile for the Username set by a chat item's callback and disables chat
 * scrolling; a button sound plays whenever sound is on.
 */
using UnityEngine;

public class ChatItemAvatarClick : MonoBehaviour
{
    public ChatItem ChatItem;
	[HideInInspector]
	public string Username;

    private void OnClick() {
        if (!string.IsNullOrEmpty(Username) && PanelProfile.Instance != null)
        {
			PanelProfile.Instance.ShowPlayerProfile(Username);
            GroupController.GetInstance().PanelChat.DisableScrollView();
        }

        if(Constants.SOUND){
            Sounds.Instance.Button.Play();
        }
    }
}
