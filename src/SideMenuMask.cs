/*
 * Closes the linked side menu when the mask behind it is clicked.
 */
using UnityEngine;

public class SideMenuMask : MonoBehaviour
{
    public SideMenu Menu;

    private void OnClick()
    {
        Menu.Hide();
    }
}
