/*
 * On click, opens Url through Application.OpenURL; a null or empty Url does nothing.
 */
using UnityEngine;

public class ChatMessageClick : MonoBehaviour
{
    public string Url;

    private void OnClick() {
        if (string.IsNullOrEmpty(Url)) {
            return;
        }

        Application.OpenURL(Url);
    }
}
