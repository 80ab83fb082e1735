using UnityEngine;
using System;

/// <summary>
/// Flags and tuning the game reads at run time. The defaults ship as the ServerSideSettings
/// resource; a room carries its creator's settings, which every client that joins applies.
/// </summary>
[Serializable]
public class ServerSideSettings
{
    public bool crossPlay;
    public bool networkKeepAlive;
    public bool chatKeepAlive;
    public bool allowTeamBasedModes;
    public bool popupAds;
    public bool allowSharing;
    public bool ammoRecovery;
    public bool lootSetupRecovery_onJoin;
    public float healAmount;
    public float hitSpeedPenalty;
    public float pistolDamageMultiplier;
    public float smgDamageMultiplier;
    public float shotgunDamageMultiplier;
    public float rifleDamageMultiplier;
    // Room size for each Level, by its number.
    public int[] maxPlayersPerMap;

    public static ServerSideSettings settings = Load();

    private static ServerSideSettings Load()
    {
        TextAsset asset = Resources.Load<TextAsset>("ServerSideSettings");
        ServerSideSettings loaded = asset != null ? JsonUtility.FromJson<ServerSideSettings>(asset.text) : null;
        return loaded != null ? loaded : new ServerSideSettings();
    }

    public static ServerSideSettings CurrentSettings()
    {
        return settings;
    }

    public static void ParseRoomSettings(string json)
    {
        ServerSideSettings parsed = JsonUtility.FromJson<ServerSideSettings>(json);
        if (parsed != null)
            settings = parsed;
    }

    public bool UsePopupAds()
    {
        return popupAds;
    }

    public bool AllowSharing()
    {
        return allowSharing;
    }

    /// <summary>
    /// The map's room size, rounded down to whole teams of the game type.
    /// </summary>
    public int MaxPlayers(int map, GameType gameType)
    {
        int players = maxPlayersPerMap[map];
        int teamSize = gameType == GameType.DUO ? 2 : gameType == GameType.SQUAD ? 4 : 1;
        return players / teamSize * teamSize;
    }
}
