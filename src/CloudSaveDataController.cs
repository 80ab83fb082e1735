/*
 * Gathers the player's progress from PlayerPrefs into one serialisable record and saves it as
 * UTF-8 JSON under saveName. The class keeps no state of its own beyond the single instance that
 * Instance returns. Each save reads PlayerPrefs afresh, so it captures whatever values are stored
 * at the moment of the call.
 */
using UnityEngine;
using System;
using System.Text;
using GooglePlayGames;

/// <summary>
/// Keeps a copy of the player's progress in the platform's saved games.
/// </summary>
public class CloudSaveDataController
{
    private const string saveName = "cloudGameData";

    private static readonly CloudSaveDataController cloudSaveDataController = new CloudSaveDataController();

    public static CloudSaveDataController Instance
    {
        get
        {
            return cloudSaveDataController;
        }
    }

    /// <summary>
    /// The progress that is saved; two are equal when every value is.
    /// </summary>
    [Serializable]
    public class CloudGameData
    {
        public int numCoins, numGems;
        public int speedLevel, armorLevel, ammoLevel, coinMultLevel;
        public int highScore, trophyUnlocked;
        public string friendId, playerName, friendsList;

        public void FillFromPlayerPrefs()
        {
            // Defaults apply when a key was never written, so a fresh install saves 40 coins,
            // zeros elsewhere and empty strings for the three text fields.
            numCoins = PlayerPrefs.GetInt("numCoins", 40);
            numGems = PlayerPrefs.GetInt("numGems", 0);
            speedLevel = PlayerPrefs.GetInt("speedLevel", 0);
            armorLevel = PlayerPrefs.GetInt("armorLevel", 0);
            ammoLevel = PlayerPrefs.GetInt("ammoLevel", 0);
            coinMultLevel = PlayerPrefs.GetInt("coinMultLevel", 0);
            highScore = PlayerPrefs.GetInt("highScore", 0);
            trophyUnlocked = PlayerPrefs.GetInt("trophyUnlocked", 0);
            friendId = PlayerPrefs.GetString("friendId");
            playerName = PlayerPrefs.GetString("playerName");
            friendsList = PlayerPrefs.GetString("friendsList");
        }

        public override bool Equals(object obj)
        {
            CloudGameData other = obj as CloudGameData;
            // Equality compares the JSON text of both records, so every serialised field counts; a
            // null or non-CloudGameData argument gives false.
            return other != null && JsonUtility.ToJson(this) == JsonUtility.ToJson(other);
        }

        public override int GetHashCode()
        {
            // Hashing the same JSON keeps equal records with equal hash codes, as Equals requires.
            return JsonUtility.ToJson(this).GetHashCode();
        }
    }

    public void SaveDataToGoogleCloud()
    {
        CloudGameData data = new CloudGameData();
        data.FillFromPlayerPrefs();
        // The callback only logs whether the save succeeded; nothing is returned to the caller.
        SavedGames.Save(saveName, Encoding.UTF8.GetBytes(JsonUtility.ToJson(data)), (success) => {
            Util.LogFormat("CLOUD SAVE {0}", success ? "STORED" : "FAILED");
        });
    }
}
