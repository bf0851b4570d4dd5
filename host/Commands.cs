using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// One user's act per line. Objects are named by their name or by the end of their path
/// ("Dialog1Btn/Title"), and NAME#N picks the Nth of several.
///   press OBJECT METHOD [ARGS]   call a public method of a component on the object (a button)
///   click OBJECT [X Y]           tap the object (its OnClick), at screen point X Y if given
///   type OBJECT [TEXT]           type into an input (no text empties it)
///   pick OBJECT VALUE            choose a popup item by its text, a toggle (true/false) or a slider value
///   key KEY                      press a key (Escape: the back key)
///   pause true|false             the app goes to the background or comes back
///   wait SECONDS                 let the game run
///   show                         print what the screen shows (colours the code set, and the sounds played)
///   quit                         close the app as Unity does (PlayerPrefs are saved)
/// </summary>
public class Commands
{
    private readonly TextWriter output;

    public Commands(TextWriter output)
    {
        this.output = output;
    }

    /// <summary>
    /// Runs one command; frame runs one frame of the game. False means quit.
    /// </summary>
    public bool Run(string line, Action frame)
    {
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        try
        {
            switch (words[0])
            {
                case "press":
                    Press(Find(words[1]), words[2], words.Skip(3).ToArray());
                    break;
                case "click":
                    if (words.Length >= 4)
                        UICamera.currentTouch = new UICamera.MouseOrTouch { pos = new Vector2(float.Parse(words[2]), float.Parse(words[3])) };
                    Find(words[1]).SendMessage("OnClick");
                    break;
                case "type":
                    Find(words[1]).GetComponent<UIInput>().value = Rest(line, 2);
                    break;
                case "pick":
                    Pick(Find(words[1]), Rest(line, 2));
                    break;
                case "wait":
                    var until = DateTime.UtcNow.AddSeconds(double.Parse(words[1]));
                    while (DateTime.UtcNow < until && !Application.QuitRequested)
                    {
                        frame();
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(Program.FRAME));
                    }
                    break;
                case "show":
                    Show();
                    break;
                case "key":
                    EngineLoop.PressKey(Enum.Parse<KeyCode>(words[1]));
                    break;
                case "pause":
                    EngineLoop.ApplicationPause(bool.Parse(words[1]));
                    break;
                case "quit":
                    Application.Quit();
                    return false;
                default:
                    output.WriteLine("? " + words[0]);
                    break;
            }
        }
        catch (Exception e)
        {
            output.WriteLine("! " + (e is TargetInvocationException ? e.InnerException : e).Message);
        }
        return true;
    }

    static string Rest(string line, int skip)
    {
        var rest = line.Trim();
        for (int i = 0; i < skip; i++)
        {
            int space = rest.IndexOf(' ');
            rest = space < 0 ? "" : rest.Substring(space + 1).TrimStart();
        }
        return rest;
    }

    void Press(GameObject go, string method, string[] args)
    {
        foreach (var c in go.GetComponents<MonoBehaviour>())
        {
            var m = c.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Count(p => !p.IsOptional) <= args.Length && x.GetParameters().Length >= args.Length);
            if (m == null) continue;
            var parameters = m.GetParameters();
            var values = parameters.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            var result = m.Invoke(c, values);
            if (m.ReturnType != typeof(void)) output.WriteLine("= " + result);
            return;
        }
        throw new ArgumentException("no method " + method + " on " + go.name);
    }

    static object Convert(string arg, Type type)
    {
        if (type.IsEnum) return Enum.Parse(type, arg);
        return System.Convert.ChangeType(arg, type);
    }

    static void Pick(GameObject go, string value)
    {
        var popup = go.GetComponent<UIPopupList>();
        var toggle = go.GetComponent<UIToggle>();
        if (popup != null)
        {
            if (!popup.items.Contains(value)) throw new ArgumentException("no item " + value);
            popup.value = value;
        }
        else if (toggle != null)
            toggle.value = bool.Parse(value);
        else
            go.GetComponent<UIProgressBar>().value = float.Parse(value);
    }

    /// <summary>
    /// The object whose path ends with the name; active ones win over hidden ones. NAME#N is the
    /// Nth of several (from 0), such as the clones of a prefab.
    /// </summary>
    public static GameObject Find(string name)
    {
        int n = -1;
        int hash = name.LastIndexOf('#');
        if (hash > 0)
        {
            n = int.Parse(name.Substring(hash + 1));
            name = name.Substring(0, hash);
        }
        var all = new List<(string path, GameObject go)>();
        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
            Walk(root, "", all);
        var found = all.Where(x => x.path == name || x.path.EndsWith("/" + name)).ToList();
        if (found.Count > 1) found = found.Where(x => x.go.activeInHierarchy).ToList();
        if (n >= found.Count) throw new ArgumentException("no " + name + "#" + n + ": there are " + found.Count);
        if (n >= 0) return found[n].go;
        if (found.Count == 1) return found[0].go;
        throw new ArgumentException((found.Count == 0 ? "no object " : "more than one ") + name
            + (found.Count > 1 ? ": " + string.Join(", ", found.Select(x => x.path)) : ""));
    }

    static void Walk(GameObject go, string prefix, List<(string, GameObject)> all)
    {
        string path = prefix + go.name;
        all.Add((path, go));
        for (int i = 0; i < go.transform.childCount; i++)
            Walk(go.transform.GetChild(i).gameObject, path + "/", all);
    }

    static string ColorName(Color c) =>
        new[] { ("black", Color.black), ("red", Color.red), ("blue", Color.blue), ("yellow", Color.yellow) }
            .FirstOrDefault(x => (x.Item2.r, x.Item2.g, x.Item2.b) == (c.r, c.g, c.b)).Item1 ?? $"{c.r:0.##},{c.g:0.##},{c.b:0.##}";

    /// <summary>
    /// Prints every active object that shows something: label text, input values, popup and toggle
    /// values, sprite names, colours other than white, and how often a sound played.
    /// </summary>
    public void Show()
    {
        var all = new List<(string path, GameObject go)>();
        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
            Walk(root, "", all);
        foreach (var (path, go) in all)
        {
            if (!go.activeInHierarchy) continue;
            var shown = new StringBuilder();
            foreach (var c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case UILabel label when label.text != "":
                        shown.Append(" \"" + label.text.Replace("\n", "\\n") + "\"");
                        break;
                    case UISprite sprite when !string.IsNullOrEmpty(sprite.spriteName):
                        shown.Append(" <" + sprite.spriteName + ">");
                        break;
                    case UIInput input:
                        shown.Append(" [" + input.value + "]");
                        break;
                    case UIPopupList popup:
                        shown.Append(" (" + popup.value + ": " + string.Join(" | ", popup.items) + ")");
                        break;
                    case UIToggle toggle:
                        shown.Append(toggle.value ? " [x]" : " [ ]");
                        break;
                    case UIButton button when !button.isEnabled:
                        shown.Append(" (disabled)");
                        break;
                    case MonoBehaviour item when (item.GetType().GetField("Index") ?? (MemberInfo)item.GetType().GetProperty("Index")) != null:
                        var index = item.GetType().GetField("Index")?.GetValue(item) ?? item.GetType().GetProperty("Index").GetValue(item);
                        shown.Append(" @" + index);
                        break;
                    case AudioSource audio when audio.PlayCount > 0:
                        shown.Append(" (played " + audio.PlayCount + ")");
                        break;
                }
                if (c is UIWidget widget && !(c is UILabel empty && empty.text == "") && (widget.color.r, widget.color.g, widget.color.b) != (1f, 1f, 1f))
                    shown.Append(" {" + ColorName(widget.color) + "}");
            }
            if (shown.Length == 0 && go.transform.childCount == 0 && go.GetComponents<Component>().Length == 1)
                shown.Append(" *");
            if (shown.Length > 0) output.WriteLine(path.Replace("GroupController/", "") + ":" + shown);
        }
        output.WriteLine("--");
    }
}
