/*
 * Slides a side menu in from the left and back out with position tweens, and deactivates it once
 * the hide tween finishes.
 */
using UnityEngine;

public class SideMenu : MonoBehaviour
{
    public UIGrid Grid;
    public UIScrollView ScrollView;
    public GameObject[] HideIos;
    public GameObject[] HideWebGL;

    public float MenuWidth = 310;
    public float Duration = 0.25f; // slide time expect;

    void Start()
    {
    }

    public void Show()
    {
        // During a hide tween the object is still active, so Show does nothing until OnHideDone
        // has run.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            TweenPosition.Begin(gameObject, Duration, Vector3.zero).SetOnFinished(OnShowDone);
            // The grid is repositioned one frame after activation, once its children are active.
            Root.RootStartCoroutine(postShow());
        }
    }

    System.Collections.IEnumerator postShow()
    {
        yield return 0;
        Grid.Reposition();
        ScrollView.ResetPosition();
    }

    public void Hide()
    {
        if (gameObject.activeSelf)
        {
            // Slides left by MenuWidth; calling Hide again during the slide restarts the tween.
            TweenPosition.Begin(gameObject, Duration, new Vector3(-MenuWidth, 0)).SetOnFinished(OnHideDone);
        }
    }

    private void OnShowDone()
    {
    }

    private void OnHideDone()
    {
        gameObject.SetActive(false);
    }
}
