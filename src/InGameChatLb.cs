/*
 * Opens the in-game chat for the assigned group when clicked: with a group set it shows PanelChat
 * above the board and plays the button sound, otherwise it plays the wrong sound.
 */
using UnityEngine;

public class InGameChatLb : MonoBehaviour
{
    public UILabel ChatLb;

    public string ChatGroup { get; private set; }

    void OnClick()
    {
        if (!string.IsNullOrEmpty(ChatGroup))
        {
            GroupController.GetInstance().ShowPanelChat(true, GameId.ALL, ChatGroup, string.Empty, -1, true);
            if (Constants.SOUND)
            {
                Sounds.Instance.Button.Play();
            }
        } else
        {
            if (Constants.SOUND)
            {
                Sounds.Instance.Wrong.Play();
            }
        }
    }

    public void SetChatGroup(string group)
    {
        ChatGroup = group;
    }
}
