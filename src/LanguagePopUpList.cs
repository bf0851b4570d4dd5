/*
 * Fills the attached popup with English and Vietnamese, each carrying its Language value as data,
 * then one frame later selects the localised name of the language saved under PreferLang,
 * defaulting to English.
 */
using UnityEngine;
using System.Collections;

public class LanguagePopUpList : MonoBehaviour {

	void Start()
    {
        UIPopupList popup = GetComponent<UIPopupList>();
        if (popup != null)
        {
            popup.Clear();
            popup.isLocalized = false;

            popup.AddItem(Localization.Get("English"), Language.English);
            popup.AddItem(Localization.Get("Vietnamese"), Language.Vietnamese);

            Root.RootStartCoroutine(postStart(popup));
        }
    }

    IEnumerator postStart(UIPopupList pul)
    {
        yield return 0;
        pul.value = Localization.Get( ((Language) PlayerPrefs.GetInt("PreferLang", (int) Language.English)).ToString() );
    }
}
