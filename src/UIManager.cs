using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-match HUD: the weapon, clothing and health slots with their comparisons, ammo, prompts,
/// teammates, the player list and the screen effects.
/// </summary>
public class UIManager : MonoBehaviour
{
    public static float lastMatchmakingChange;

    private static UIManager uiManager;

    public static UIManager Instance()
    {
        return uiManager;
    }

    void Awake()
    {
        uiManager = this;
    }

    // The match HUD.

    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject miniMap;
    [SerializeField] private GameObject gameplayUI;
    [SerializeField] private GameObject coverScreen;
    [SerializeField] private Text playerList;
    [SerializeField] private Text teammateList;
    [SerializeField] private Transform teamSpawnMarkers;

    public void HideStartPanel()
    {
        startPanel.SetActive(false);
    }

    public void ShowMiniMap()
    {
        miniMap.SetActive(true);
    }

    public void HideGameplayUI()
    {
        gameplayUI.SetActive(false);
    }

    public void CoverScreen()
    {
        coverScreen.SetActive(true);
    }

    public void ShakeCamera(float amount, float duration)
    {
        if (FollowPlayer.Instance() != null)
            FollowPlayer.Instance().Shake(amount, duration);
    }

    /// <summary>A line a player: its name and kills, struck out (in brackets) when it is out.</summary>
    public void RefreshPlayerList(List<ScoreboardEntry> scores)
    {
        playerList.text = string.Join("\n", scores.Select(s => string.Format(s.dead ? "({0} {1})" : "{0} {1}", s.name, s.kills)));
    }

    public void PopulateTeammateUI(List<NetworkedPlayer> teammates)
    {
        teammateList.text = string.Join("\n", teammates.Where(t => t != null).Select(t => t.name));
    }

    /// <summary>The marker of the teammate in that slot, where it will spawn.</summary>
    public void ShowTeamSpawn(int index, Vector3 position, string playerName)
    {
        while (teamSpawnMarkers.childCount <= index)
            new GameObject("marker", typeof(Text)).transform.SetParent(teamSpawnMarkers, false);
        Transform marker = teamSpawnMarkers.GetChild(index);
        marker.position = position;
        marker.GetComponent<Text>().text = playerName;
        marker.gameObject.SetActive(true);
    }

    public void HideTeamSpawn(int index)
    {
        if (index < teamSpawnMarkers.childCount)
            teamSpawnMarkers.GetChild(index).gameObject.SetActive(false);
    }

    /// <summary>The camera follows the first of them still alive.</summary>
    public void Spectate(List<NetworkedPlayer> players)
    {
        NetworkedPlayer alive = players.FirstOrDefault(p => p != null && p.IsAlive());
        if (alive == null)
            return;
        NetworkedPlayer.SetObserver(alive);
        FollowPlayer.Instance().SetPlayer(alive);
    }

    // The slots.

    public void ClearAllComparisons()
    {
        // TODO [13]
    }

    public void SetWeaponComparison(Weapon.Type type, WeaponPickup pickup)
    {
        // TODO [13] the slot of that type's SetComparison
    }

    public void SetClothingComparison(Clothing.Type type, ClothingPickup pickup)
    {
        // TODO [13] the slot of that type's SetComparison
    }

    public void SetHealthPickupComparison(HealthPickup pickup)
    {
        // TODO [13]
    }

    public void SetDinoPrompt(WorldDinosaur dino)
    {
        // TODO [13]
    }

    public void UpdateAmmo(Weapon.Type type, int ammo, int capacity, int bonusCapacity)
    {
        // TODO [13]
    }

    public void UpdateHealthPacks(int count, int capacity)
    {
        // TODO [13]
    }

    public void DidChangeHealthPickups(int count)
    {
        // TODO [13]
    }

    public void DidGetAmmo(Weapon.Type type)
    {
        // TODO [13]
    }

    public void DidDenyAmmo(Weapon.Type type)
    {
        // TODO [13]
    }

    public void DidDenyAmmoNoWeapon(Weapon.Type type)
    {
        // TODO [13]
    }

    public void DidDryFire(Weapon.Type type)
    {
        // TODO [13]
    }

    public void DidGetWeapon(Weapon.WeaponDescriptor descriptor, bool alreadyCarrying, bool firstWeapon)
    {
        // TODO [13]
    }

    public void DidGetClothing(Clothing.ClothingComboDescriptor descriptor)
    {
        // TODO [13]
    }

    public void HighlightWeapon(Weapon.Type type)
    {
        // TODO [13]
    }

    public void GunButtonPressed(int slot)
    {
        // TODO [13] switch to the gun of that slot
    }
}
