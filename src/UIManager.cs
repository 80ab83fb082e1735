using System.Collections.Generic;
using UnityEngine;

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

    public void HideStartPanel()
    {
        // TODO [11]
    }

    public void ShowMiniMap()
    {
        // TODO [11]
    }

    public void HideGameplayUI()
    {
        // TODO [11]
    }

    public void CoverScreen()
    {
        // TODO [11]
    }

    public void ShakeCamera(float amount, float duration)
    {
        // TODO [11]
    }

    public void RefreshPlayerList(List<ScoreboardEntry> scores)
    {
        // TODO [11]
    }

    public void PopulateTeammateUI(List<NetworkedPlayer> teammates)
    {
        // TODO [11]
    }

    public void ShowTeamSpawn(int index, Vector3 position, string playerName)
    {
        // TODO [11]
    }

    public void HideTeamSpawn(int index)
    {
        // TODO [11]
    }

    public void Spectate(List<NetworkedPlayer> players)
    {
        // TODO [11]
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
