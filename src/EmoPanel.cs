/*
 * Shows a scrollable list of emoticon texts that is loaded from the Emos resource and built once,
 * on the first Show. Opening the panel saves the chat panel's scroll position and closing it
 * restores that position. Picking an item sends its text to chat, scrolls the chat to the bottom
 * and closes the panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class EmoPanel : MonoBehaviour {
    public UIScrollView ScrollView;
    public UITable Table;
    public GameObject EmoItemPrefab;
    public PanelChat PanelChat;
    public GameObject EmoMask;

    private string[] separators = new string[] { "\n", "\r\n" };
    private List<EmoItem> createdItems = new List<EmoItem>();
    public void Show() {
        this.PanelChat.SaveCurrentScrollValue();
        this.gameObject.SetActive(true);
        this.EmoMask.SetActive(true);
        init();
    }

    public void Hide() {
        this.PanelChat.RestoreCurrentScrollValue();
        this.gameObject.SetActive(false);
        this.EmoMask.SetActive(false);
    }

    private void init() {
        // The items are built only once; later calls to Show reuse them and only reset the scroll.
        if(this.createdItems.Count == 0) {
            TextAsset emoData = (TextAsset)Resources.Load("Emos");


            // The text is split on both line endings, and each piece is trimmed and skipped if
            // empty, so each non-blank line becomes exactly one item.
            string[] items = emoData.text.Split(separators, System.StringSplitOptions.None);
            for(int i=0, n=items.Length; i<n; i++) {
                string content = items[i].Trim();
                if(!string.IsNullOrEmpty(content)) {
                    GameObject go = NGUITools.AddChild(this.Table.gameObject, this.EmoItemPrefab);
                    EmoItem ei =  go.GetComponent<EmoItem>();
                    ei.ContentLb.text = content;
                    ei.EmoPanel = this;
                    this.createdItems.Add(ei);
                }
            }
            this.Table.Reposition();
        }

        this.ScrollView.ResetPosition();
    }

    public void OnEmoClick(EmoItem item) {
        this.PanelChat.SendText(item.ContentLb.text);
        this.PanelChat.SortToBottom(false, 1);
        this.Hide();
    }
}
