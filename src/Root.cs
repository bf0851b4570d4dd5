/*
 * Keeps the screen awake and stores the last Root that ran Awake as a static host, so other
 * scripts can run coroutines on it and read its dimension widget.
 */
using System.Collections;
using UnityEngine;

public class Root : MonoBehaviour
{
    public UIWidget Dimension;

    private static Root instance;

    private void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        instance = this;
    }

    public static Coroutine RootStartCoroutine(IEnumerator func)
    {
        // Coroutines started here live on Root, so they outlast the caller being deactivated.
        return instance.StartCoroutine(func);
    }

    public static void RootStopCoroutine(Coroutine coroutine)
    {
        instance.StopCoroutine(coroutine);
    }

    public static UIWidget GetDimension()
    {
        return instance.Dimension;
    }
}
