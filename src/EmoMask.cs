/*
 * Backdrop that closes the emoticon panel when it is clicked.
 */
using UnityEngine;

public class EmoMask : MonoBehaviour
{
    public EmoPanel EmoPanel;

    void OnClick() {
        this.EmoPanel.Hide();
    }
}
