// Stand-in for NGUI's widgets and controls: they keep their state and fire their delegates, and draw nothing.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps each widget's and control's state in serialized fields and runs the matching EventDelegate
/// list when a value changes or an enabled button gets OnClick; nothing is drawn or laid out.
/// </summary>
public class UIRect : MonoBehaviour
{
    /// <summary>
    /// Empty in this stub, where NGUI resets the rect's anchors and updates them.
    /// </summary>
    public void ResetAndUpdateAnchors() { }
}

public class UIWidget : UIRect
{
    [SerializeField] Color mColor = Color.white;

    public Color color
    {
        get => mColor;
        set => mColor = value;
    }

    /// <summary>color.a, clamped to 0..1.</summary>
    public float alpha
    {
        get => mColor.a;
        set => mColor.a = Mathf.Clamp01(value);
    }

    [field: SerializeField] public int depth { get; set; }
    [field: SerializeField] public int width { get; set; } = 100;
    [field: SerializeField] public int height { get; set; } = 100;

    /// <summary>
    /// Empty in this stub; NGUI resizes the widget's box collider to fit the widget.
    /// </summary>
    public void ResizeCollider() { }
}

public class UILabel : UIWidget
{
    [SerializeField] string mText = "";

    /// <summary>null is kept as "".</summary>
    public string text
    {
        get => mText;
        set => mText = value ?? "";
    }
}

public class UISprite : UIWidget
{
    [field: SerializeField] public string spriteName { get; set; }
}

public class UIPanel : UIRect
{
    [field: SerializeField] public int depth { get; set; }
}

public class UIInput : MonoBehaviour
{
    [SerializeField] string mValue = "";
    public List<EventDelegate> onChange = new List<EventDelegate>();

    /// <summary>A change fires onChange.</summary>
    public string value
    {
        get => mValue;
        set
        {
            if (mValue == (value ?? "")) return;
            mValue = value ?? "";
            EventDelegate.Execute(onChange);
        }
    }
}

public class UIToggle : MonoBehaviour
{
    [SerializeField] bool mValue;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    /// <summary>A change fires onChange.</summary>
    public bool value
    {
        get => mValue;
        set
        {
            if (mValue == value) return;
            mValue = value;
            EventDelegate.Execute(onChange);
        }
    }
}

public class UIPopupList : MonoBehaviour
{
    public List<string> items = new List<string>();
    public List<object> itemData = new List<object>();
    public bool isLocalized;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] string mSelected;

    public void Clear()
    {
        items.Clear();
        itemData.Clear();
    }

    public void AddItem(string text, object data)
    {
        items.Add(text);
        itemData.Add(data);
    }

    /// <summary>The selected item's text; setting a different one selects it and fires onChange.</summary>
    public string value
    {
        get => mSelected;
        set
        {
            if (mSelected == value) return;
            mSelected = value;
            EventDelegate.Execute(onChange);
        }
    }

    /// <summary>The data stored with the selected item, or null.</summary>
    public object data
    {
        get
        {
            int index = mSelected == null ? -1 : items.IndexOf(mSelected);
            return index >= 0 && index < itemData.Count ? itemData[index] : null;
        }
    }
}

public class UIProgressBar : MonoBehaviour
{
    [SerializeField] float mValue;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    /// <summary>Clamped to 0..1; a change fires onChange.</summary>
    public float value
    {
        get => mValue;
        set
        {
            float clamped = Mathf.Clamp01(value);
            if (mValue == clamped) return;
            mValue = clamped;
            EventDelegate.Execute(onChange);
        }
    }
}

public class UISlider : UIProgressBar { }

public class UIScrollBar : UISlider { }

public class UIScrollView : MonoBehaviour
{
    /// <summary>
    /// Empty in this stub; NGUI moves the scroll view's content back to its start position.
    /// </summary>
    public void ResetPosition() { }
}

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    [field: SerializeField] public string normalSprite { get; set; }
    [field: SerializeField] public bool isEnabled { get; set; } = true;

    // The click message (GameObject.SendMessage("OnClick")) runs the delegates of an enabled button.
    void OnClick()
    {
        if (isEnabled) EventDelegate.Execute(onClick);
    }
}

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback callback;

    public EventDelegate(Callback callback) => this.callback = callback;

    public void Execute() => callback?.Invoke();

    /// <summary>Adds the callback unless the list already holds it.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        foreach (var existing in list)
            if (existing.callback == callback) return existing;
        var added = new EventDelegate(callback);
        list.Add(added);
        return added;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (var d in list.ToArray()) d.Execute();
    }
}

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        /// <summary>Screen pixels.</summary>
        public Vector2 pos;
    }

    /// <summary>The touch being handled; the host sets it before a click.</summary>
    public static MouseOrTouch currentTouch;
}
