/*
 * Full-screen loading overlay that doubles as a watchdog: Show arms a 60-second timeout, Hide lets
 * it fade after half a second, and a timeout reached while still shown disconnects the network and
 * reloads the current scene.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine.SceneManagement;

public class PanelLoading : MonoBehaviour 
{
    private static PanelLoading Instance;
    private float timeCount = 0;
    private Coroutine reloading;
    /// <summary>
    /// True between Show and Hide; it decides whether reaching zero means a timeout (reload) or a
    /// normal close.
    /// </summary>
    private bool error= false;

    public static PanelLoading GetInstance()
    {
        return Instance;
    }

    void Awake()
    {
        Instance = this;
    }

	void Update () 
	{
        // Update runs only while the overlay is active, so the countdown pauses when hidden.
        timeCount -= Time.deltaTime;
        if(timeCount <= 0)
        {
            this.gameObject.SetActive(false);
            // ForceReload calls Show, which reactivates the overlay and resets the timer while the
            // reload coroutine runs.
            if (error) ForceReload();
        }
	}

    public void ForceReload()
    {
        Show();
        // The reloading handle ensures only one reload coroutine is started even if ForceReload is
        // called repeatedly.
        if (reloading == null) reloading = Root.RootStartCoroutine(reload());
    }

    IEnumerator reload()
    {
        yield return new WaitForSeconds(1.0f);
        ProfileCaches.ClearCallback();
        // The disconnect handler is cleared before Disconnect, so the handler stored there is no
        // longer attached when Disconnect runs.
        NetworkService.GetInstance().OnDisconnected = null;
        NetworkService.GetInstance().Disconnect();
        yield return 0;
        reloading = null;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void Show()
    {
        this.gameObject.SetActive(true);
        timeCount = 60;
        error = true;
    }

    public void Hide()
    {
        error = false;
        // Does not deactivate immediately; Update hides the overlay after 0.5 s, and since error
        // is false no reload follows.
        timeCount = 0.5f;
    }

}
