// Stand-in for Google Play Games' saved games, the platform's cloud store behind its sign-in: each
// save is a file per signed-in user, Application.persistentDataPath/SavedGames/<user id>/<name>.
// Without a signed-in user a save is refused. It answers on a later frame.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

namespace GooglePlayGames
{
    public static class SavedGames
    {
        public static void Save(string name, byte[] data, Action<bool> done)
        {
            Later.Do(() =>
            {
                bool signedIn = Social.localUser.authenticated;
                if (signedIn)
                {
                    string folder = Path.Combine(Application.persistentDataPath, "SavedGames", Social.localUser.id);
                    Directory.CreateDirectory(folder);
                    File.WriteAllBytes(Path.Combine(folder, name), data);
                }
                Debug.Log("Saved games: " + name + (signedIn ? " saved" : " refused, not signed in"));
                done(signedIn);
            });
        }
    }
}
