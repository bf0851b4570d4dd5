/*
 * Shows the end-of-game dialog over the shared mask after hiding both button dialogs, and sends
 * the rematch button to the offline board or the general board depending on OfflineMode.
 */
using UnityEngine;
using Cup.Fenraro.Message.Protocol.Game;
/// <summary>
/// This class manage game over dialog, use for game tie, lose, win,...
/// </summary>
public class DialogGameOver : MonoBehaviour {
    public UILabel Title;
    public UILabel Content;
    public bool OfflineMode = false;

    public void Show() {
        // The other dialogs are hidden first so only this one shows; their Hide leaves the mask
        // alone when they were not active.
        DialogManager.Instance.Dialog1Btn.Hide();  
        DialogManager.Instance.Dialog2Btns.Hide();
        this.transform.GetComponentInParent<DialogManager>().ShowMask();
        //show next
        this.gameObject.SetActive(true); 
    }

    public void Hide() {
        if(this.gameObject.activeSelf) {
            this.transform.GetComponentInParent<DialogManager>().HideMask();
        }
        this.gameObject.SetActive(false);
    }

    public void SetData(string title, string content) {
        // The title is a localization key, while the content is shown as given.
        this.Title.text = Localization.Get(title);
        this.Content.text = content;
    }
    public void RematchClick() {
        if(this.OfflineMode) {
            GroupController.GetInstance().OfflineBoard.ReMatch();
        } else {
            GroupController.GetInstance().GeneralBoard.ReMatch();
        }
    }
}
