/*
 * Shows a player's status by hiding every sprite in StatusSprites before showing a new one. Ready
 * and Check always replace the current icon, Disconnected cannot replace Check, and Thinking
 * cannot replace Check or Disconnected.
 */
using UnityEngine;

public class PlayerStatus : MonoBehaviour
{
    public UISprite[] StatusSprites;
    public UISprite Ready;
    public UISprite Check;
    public UISprite Disconnected;
    public UISprite Thinking;

    public void HideAll()
    {
        for (int i = 0; i < StatusSprites.Length; i++)
        {
            StatusSprites[i].gameObject.SetActive(false);
        }
    }

    public void ShowReady()
    {
        HideAll();
        Ready.gameObject.SetActive(true);
    }

    public void ShowCheck()
    {
        HideAll();
        Check.gameObject.SetActive(true);
    }

    public void ShowDisconnect()
    {
        if (!Check.gameObject.activeSelf)
        {
            HideAll();
            Disconnected.gameObject.SetActive(true);
        }
    }

    public void ShowThinking()
    {
        if (!Check.gameObject.activeSelf && !Disconnected.gameObject.activeSelf)
        {
            HideAll();
            Thinking.gameObject.SetActive(true);
        }
    }
}
