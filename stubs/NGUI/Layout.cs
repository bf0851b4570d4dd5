// Stand-in for NGUI's layout, tweens and NGUITools: grids stack their active children, tweens move over time.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    /// <summary>Places the active children one under another, in sibling order.</summary>
    public void Reposition() => NGUITools.Stack(transform);
}

public class UITable : MonoBehaviour
{
    public void Reposition() => NGUITools.Stack(transform);
}

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    float elapsed;

    /// <summary>Replaces the finish callbacks with this one.</summary>
    public void SetOnFinished(EventDelegate.Callback del)
    {
        onFinished.Clear();
        EventDelegate.Add(onFinished, del);
    }

    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T tween = go.GetComponent<T>() ?? go.AddComponent<T>();
        tween.duration = duration;
        tween.elapsed = 0;
        tween.enabled = true;
        return tween;
    }

    protected abstract void Sample(float factor);

    // Moves by Time.deltaTime; at the end it sets the target, stops and fires onFinished once.
    void Update()
    {
        elapsed += Time.deltaTime;
        float factor = duration <= 0 ? 1 : Mathf.Clamp01(elapsed / duration);
        Sample(factor);
        if (factor < 1) return;
        enabled = false;
        EventDelegate.Execute(onFinished);
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from, to;

    protected override void Sample(float factor) => transform.localPosition = Vector3.Lerp(from, to, factor);

    /// <summary>Adds or reuses the tween on go, from its current local position to pos.</summary>
    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        var tween = Begin<TweenPosition>(go, duration);
        tween.from = go.transform.localPosition;
        tween.to = pos;
        return tween;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from, to;

    protected override void Sample(float factor) => transform.localScale = Vector3.Lerp(from, to, factor);

    /// <summary>Adds or reuses the tween on go, from its current local scale to scale.</summary>
    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        var tween = Begin<TweenScale>(go, duration);
        tween.from = go.transform.localScale;
        tween.to = scale;
        return tween;
    }
}

public static class NGUITools
{
    const float Spacing = 100;

    /// <summary>Clones prefab under parent with local position zero and local scale one.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab, parent != null ? parent.transform : null);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        return go;
    }

    /// <summary>Both ends inclusive.</summary>
    public static int RandomRange(int min, int max) => Random.Range(min, max + 1);

    internal static void Stack(Transform parent)
    {
        int row = 0;
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.gameObject.activeSelf) child.localPosition = new Vector3(0, -Spacing * row++, 0);
        }
    }
}
