using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's text by id, read from the Localization resource: one "id=text" a line, where text
/// may hold {0}-style places for the arguments.
/// </summary>
public static class Localizer
{
    private static Dictionary<string, string> table;

    /// <summary>
    /// The text for the id in capitals when upper is set (button labels), the id itself if unknown.
    /// </summary>
    public static string String(string id, bool upper = false, params string[] args)
    {
        if (table == null)
            Load();

        string text;
        if (!table.TryGetValue(id, out text))
            return id;
        if (args != null && args.Length > 0)
            text = string.Format(text, args);
        return upper ? text.ToUpperInvariant() : text;
    }

    private static void Load()
    {
        table = new Dictionary<string, string>();
        TextAsset asset = Resources.Load<TextAsset>("Localization");
        if (asset == null)
            return;
        foreach (string line in asset.text.Split('\n'))
        {
            int split = line.IndexOf('=');
            if (split > 0)
                table[line.Substring(0, split).Trim()] = line.Substring(split + 1).TrimEnd('\r');
        }
    }
}
