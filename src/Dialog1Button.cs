/*
 * A one-button modal: Show activates it, raises the parent DialogManager's mask, localizes the
 * title and plays a warning sound; OkClick hides it, then runs the stored callback.
 */
using System;
using UnityEngine;

public class Dialog1Button : MonoBehaviour
{
    public UILabel Title;
    public UILabel Content;
    public UILabel OkLb;

    private Action OnOkClick;

    public void Show(string title, string content, string ok = "Ok", Action okClick = null) {
        gameObject.SetActive(true);
        transform.GetComponentInParent<DialogManager>().ShowMask();
        SetData(Localization.Get(title), content, ok, okClick);
        if (Constants.SOUND) {
            Sounds.Instance.Wrong.Play();
        }
    }

    /// <summary>
    /// The mask is lowered only when the dialog was visible, so a repeated Hide does not lower it
    /// twice.
    /// </summary>
    public void Hide() {
        if (gameObject.activeSelf) {
            transform.GetComponentInParent<DialogManager>().HideMask();
        }
        gameObject.SetActive(false);
        OnOkClick = null;
    }

    private void SetData(string title, string content, string ok, Action okClick = null) {
        Title.text = title;
        Content.text = content;
        OkLb.text = ok;
        OnOkClick = okClick;
    }

    /// <summary>
    /// The dialog is hidden before the callback runs, so a callback may open this dialog again.
    /// </summary>
    public void OkClick() {
        Action okClick = OnOkClick;
        Hide();
        if (okClick != null) {
            okClick();
        }
    }
}
