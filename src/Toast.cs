/*
 * Shows timed messages one after another on a single label. Show adds a message to the queue and
 * starts the display coroutine only when none is running, so calls made during display join the
 * queue. Each message fades in over about a second, stays for its time, then fades out. When the
 * queue is done, Hide clears it and deactivates the object. Init must run first to set Instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Toast : MonoBehaviour {
    public static Toast Instance { get; private set; }
    public UILabel LbContent;
    public UISprite Bg;

    public void Init()
    {
        Toast.Instance = this;
    }

    private Coroutine runningCoroutine;
    private List<ToastItem> pendingToast = new List<ToastItem>();

    public void Show(string message, float timeS)
    {
        gameObject.SetActive(true);
        pendingToast.Add(new ToastItem() { Message = message, Seconds = timeS });
        if (runningCoroutine == null)
            runningCoroutine = Root.RootStartCoroutine(handleToast());
    }

    private IEnumerator handleToast() {
        LbContent.alpha = 0f;
        yield return 0;
        // Count is read on every pass, so messages added during display are shown too.
        for (int i = 0; i < pendingToast.Count; i++)
        {
            ToastItem item = pendingToast[i];
            LbContent.alpha = 0f;
            LbContent.text = item.Message;
            // Alpha rises by deltaTime each frame, so going from 0 to 0.98 takes just under a
            // second.
            while (LbContent.alpha < 0.98f) {
                LbContent.alpha += Time.deltaTime;
                yield return 0;
            }
            LbContent.alpha = 1f;
            yield return new WaitForSeconds(item.Seconds);
            while (LbContent.alpha > 0.01f) {
                LbContent.alpha -= Time.deltaTime;
                yield return 0;
            }
            LbContent.alpha = 0f;
        }
        // The handle is cleared before Hide, so Hide doesn't stop the coroutine that is running
        // it.
        runningCoroutine = null;
        Hide();
    }

    public void Hide()
    {
        if (runningCoroutine != null) {
            Root.RootStopCoroutine(runningCoroutine);
            runningCoroutine = null;
        }
        // When Hide is called from outside, messages still waiting in the queue are dropped.
        pendingToast.Clear();
        gameObject.SetActive(false);
    }
}
