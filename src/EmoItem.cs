/*
 * One emoticon entry that passes its click to the owning EmoPanel.
 */
using UnityEngine;

public class EmoItem : MonoBehaviour {
    public UILabel ContentLb;
    public EmoPanel EmoPanel;
    public void OnEmoClick() {
        this.EmoPanel.OnEmoClick(this);
    }
}
