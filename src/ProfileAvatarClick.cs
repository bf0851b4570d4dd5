/*
 * Opens the profile's avatar panel on click, with a button sound when sound is on.
 */
using UnityEngine;

public class ProfileAvatarClick : MonoBehaviour
{
    public PanelProfile Profile;

    private void OnClick()
    {
        Profile.ShowAvatarPanel();
        if (Constants.SOUND)
        {
            Sounds.Instance.Button.Play();
        }
    }

}
