// Stand-in for NGUI's Localization: reads the "Localization" CSV resource (KEY,English,Vietnamese,...) on first use.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    static Dictionary<string, string[]> entries;
    static string[] languages;
    static string current;
    static int column;

    static Localization() => EngineLoop.Resetting += () => language = null;

    /// <summary>The language column in use; a name without a column keeps the previous one. Defaults to the first.</summary>
    public static string language
    {
        get
        {
            Load();
            return current;
        }
        set
        {
            Load();
            int index = value == null ? 0 : System.Array.IndexOf(languages, value);
            if (index < 0) return;
            column = index;
            current = languages.Length > 0 ? languages[index] : null;
        }
    }

    public static bool Exists(string key)
    {
        Load();
        return entries.ContainsKey(key);
    }

    /// <summary>The text in the current language, or the key itself when there is none.</summary>
    public static string Get(string key)
    {
        Load();
        return entries.TryGetValue(key, out var texts) && column < texts.Length && texts[column] != "" ? texts[column] : key;
    }

    static void Load()
    {
        if (entries != null) return;
        entries = new Dictionary<string, string[]>();
        languages = new string[0];
        var asset = Resources.Load("Localization") as TextAsset;
        if (asset == null) return;
        string[] lines = asset.text.Replace("\r\n", "\n").Split('\n');
        List<string> header = ParseLine(lines[0]);
        languages = header.GetRange(1, header.Count - 1).ToArray();
        current ??= languages.Length > 0 ? languages[0] : null;
        for (int i = 1; i < lines.Length; i++)
        {
            if (lines[i].Trim() == "") continue;
            List<string> fields = ParseLine(lines[i]);
            var texts = new string[languages.Length];
            for (int c = 0; c < texts.Length; c++)
                texts[c] = c + 1 < fields.Count ? fields[c + 1].Replace("\\n", "\n") : "";
            entries[fields[0]] = texts;
        }
    }

    // Comma-separated fields; a field in double quotes may hold commas, and "" inside it is one quote.
    static List<string> ParseLine(string line)
    {
        var fields = new List<string>();
        var field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char ch = line[i];
            if (quoted)
            {
                if (ch != '"') field.Append(ch);
                else if (i + 1 < line.Length && line[i + 1] == '"') field.Append(line[++i]);
                else quoted = false;
            }
            else if (ch == '"') quoted = true;
            else if (ch == ',')
            {
                fields.Add(field.ToString());
                field.Clear();
            }
            else field.Append(ch);
        }
        fields.Add(field.ToString());
        return fields;
    }
}
