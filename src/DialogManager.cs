/*
 * Holds the scene's dialogs and one shared mask; Init must run before DialogManager.Instance is
 * read, because it is what sets that static reference.
 */
using UnityEngine;

public class DialogManager : MonoBehaviour
{
    public static DialogManager Instance;
    public GameObject RematchBtn;
    public DialogGameOver GameOver;
    public Dialog2Buttons Dialog2Btns;
    public Dialog1Button Dialog1Btn;
    public GameObject Mask;
	public void Init ()
	{
        Instance = this;
	}
    public void HideMask() {
        Mask.SetActive(false);
    }

    public void ShowMask() {
        Mask.SetActive(true);
    }
}
