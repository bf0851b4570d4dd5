/*
 * Shows a modal dialog with a title, a message and two buttons, each tied to an optional callback.
 * Show fills the labels through SetData, activates the dialog and turns on the parent
 * DialogManager's mask. A click on either button runs its stored callback and then Hide, which
 * removes the mask and clears both callbacks so they cannot fire on a later showing.
 */
using UnityEngine;
using Cup.Fenraro.Message.Protocol.Game;
/// <summary>
/// This class manage dialog 2 buttons
/// </summary>
public class Dialog2Buttons : MonoBehaviour {
    public UILabel Title;
    public UILabel Content;
    public UILabel OkLb;
    public UILabel CancelLb;
    private System.Action OnOkClick;
    private System.Action OnCancelClick;

    /// <summary>
    /// An empty or omitted cancel label is replaced by the localized "cancel" text; only the title
    /// goes through Localization, while the content and button labels are shown as given.
    /// </summary>
    public void Show(string title, string content, string ok = "Ok", string cancel = "", System.Action okClick = null, System.Action cancelClick = null) {
        if(string.IsNullOrEmpty(cancel)) {
            cancel = Localization.Get("cancel");
        }
        this.gameObject.SetActive(true);
        this.transform.GetComponentInParent<DialogManager>().ShowMask();
        this.SetData(Localization.Get(title), content, ok, cancel, okClick, cancelClick);
        if(Constants.SOUND) Sounds.Instance.Wrong.Play();
    }

    public void Hide() {
        // The mask is hidden only when this dialog was active, so hiding an already hidden dialog
        // leaves a mask shown by another dialog in place.
        if(this.gameObject.activeSelf) {
            this.transform.GetComponentInParent<DialogManager>().HideMask();
        }
        this.gameObject.SetActive(false);
        this.OnOkClick = null;
        this.OnCancelClick = null;
    }

    private void SetData(string title, string content, string ok, string cancel, System.Action okClick = null, System.Action cancelClick = null) {
        this.Title.text = title;
        this.Content.text = content;
        this.OkLb.text = ok;
        this.CancelLb.text = cancel;
        this.OnOkClick = okClick;
        this.OnCancelClick = cancelClick;
    }

    public void OkClick() {
        // A null callback is skipped, and the dialog still closes.
        if(this.OnOkClick != null) {
            this.OnOkClick();
        }

        this.Hide();
    }

    public void CancelClick() {
        if(this.OnCancelClick != null) {
            this.OnCancelClick();
        }
        this.Hide();
    }
}
