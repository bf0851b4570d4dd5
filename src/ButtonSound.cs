/*
 * Hooks a sound onto the UIButton on the same GameObject, and plays it on click only while
 * Constants.SOUND is on.
 */
using UnityEngine;

public class ButtonSound : MonoBehaviour {

	// Use this for initialization
	void Start () {
        UIButton button = GetComponent<UIButton>();
        if (button != null)
        {
            EventDelegate.Add(button.onClick, playSound);
        }
	}

    private void playSound()
    {
        if (Constants.SOUND)
        {
            Sounds.Instance.Button.Play();
        }
    }
}
