using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Names for bots, each used once until Reset (a new scene).
/// </summary>
public static class NameGenerator
{
    private static readonly string[] firstNames = {
        "Ace", "Blake", "Casey", "Dana", "Eli", "Finn", "Gale", "Harper", "Ira", "Jules",
        "Kai", "Lane", "Max", "Nico", "Ollie", "Pat", "Quinn", "Rae", "Sam", "Toby"
    };
    private static readonly string[] lastNames = {
        "Stone", "Rivers", "Hunter", "Fox", "Wolf", "Hawk", "Steel", "Storm", "Reed", "Cross",
        "Vance", "Frost", "Blaze", "Knight", "Rook", "Drake", "Crane", "Ward", "Lock", "Moss"
    };
    private static readonly HashSet<string> used = new HashSet<string>();

    public static void Reset()
    {
        used.Clear();
    }

    /// <summary>
    /// A first and last name not given since Reset, while there are any left.
    /// </summary>
    public static string RandomName(out string firstName, out string lastName)
    {
        string name;
        int tries = 0;
        do
        {
            firstName = firstNames[Random.Range(0, firstNames.Length)];
            lastName = lastNames[Random.Range(0, lastNames.Length)];
            name = firstName + " " + lastName;
        } while (used.Contains(name) && ++tries < 100);
        used.Add(name);
        return name;
    }
}
