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
        ShowTeammateMarkers(teammates);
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

    // By Weapon.Type, and by Clothing.Type for the armour.
    [SerializeField] private WeaponSlot[] weaponSlots = new WeaponSlot[0];
    [SerializeField] private ClothingSlot[] clothingSlots = new ClothingSlot[0];
    [SerializeField] private HealthSlot healthSlot;
    [SerializeField] private Text healthPacksText;
    [SerializeField] private Transform weaponHighlight;
    [SerializeField] private GameObject dinoPrompt;
    // The edge markers' colours, by place in the team.
    [SerializeField] private Color[] teammateColors = new Color[0];

    // The weapon type of each gun button, in the HUD's order.
    private static readonly Weapon.Type[] gunButtons = { Weapon.Type.MELEE, Weapon.Type.LIGHT, Weapon.Type.HEAVY, Weapon.Type.MEDIUM };
    private WorldDinosaur promptedDino;

    /// <summary>Each teammate but the local player gets the edge marker of its place in the team.</summary>
    private void ShowTeammateMarkers(List<NetworkedPlayer> teammates)
    {
        for (int i = 0; i < teammates.Count; i++)
            if (teammates[i] != NetworkedPlayer.myPlayer)
                EdgeMarkerController.Instance.SetUp(teammates[i], i, teammateColors[i % teammateColors.Length]);
    }

    public void ClearAllComparisons()
    {
        foreach (WeaponSlot slot in weaponSlots)
            slot.SetComparison(null);
        foreach (ClothingSlot slot in clothingSlots)
            slot.SetComparison(null);
        healthSlot.SetComparison(null);
    }

    public void SetWeaponComparison(Weapon.Type type, WeaponPickup pickup)
    {
        weaponSlots[(int)type].SetComparison(pickup);
    }

    public void SetClothingComparison(Clothing.Type type, ClothingPickup pickup)
    {
        clothingSlots[(int)type].SetComparison(pickup);
    }

    public void SetHealthPickupComparison(HealthPickup pickup)
    {
        healthSlot.SetComparison(pickup);
    }

    /// <summary>The prompt to mount the nearest dino (none: hidden).</summary>
    public void SetDinoPrompt(WorldDinosaur dino)
    {
        promptedDino = dino;
        dinoPrompt.SetActive(dino != null);
    }

    /// <summary>The prompt's button: the master is asked to let the local player mount that dino.</summary>
    public void DinoPromptPressed()
    {
        if (promptedDino != null && NetworkedPlayer.myPlayer != null)
            promptedDino.photonView.RPC("Mount", PhotonTargets.MasterClient, NetworkedPlayer.myPlayer.photonView.viewID);
    }

    public void UpdateAmmo(Weapon.Type type, int ammo, int capacity, int bonusCapacity)
    {
        weaponSlots[(int)type].UpdateAmmo(ammo, capacity, bonusCapacity);
    }

    public void UpdateHealthPacks(int count, int capacity)
    {
        healthPacksText.text = string.Format("{0}/{1}", count, capacity);
    }

    public void DidChangeHealthPickups(int count)
    {
        healthSlot.Populate(count);
    }

    public void DidGetAmmo(Weapon.Type type)
    {
        weaponSlots[(int)type].GotAmmo();
    }

    public void DidDenyAmmo(Weapon.Type type)
    {
        weaponSlots[(int)type].DeniedAmmo();
    }

    public void DidDenyAmmoNoWeapon(Weapon.Type type)
    {
        weaponSlots[(int)type].DeniedAmmoNoWeapon();
    }

    public void DidDryFire(Weapon.Type type)
    {
        weaponSlots[(int)type].DryFired();
    }

    /// <summary>The weapon fills its slot; the first gun a player finds is taken in hand.</summary>
    public void DidGetWeapon(Weapon.WeaponDescriptor descriptor, bool alreadyCarrying, bool firstWeapon)
    {
        weaponSlots[(int)descriptor.type].Populate(descriptor, alreadyCarrying);
        if (firstWeapon)
            NetworkedPlayer.myPlayer.SwitchToGun(descriptor.type);
    }

    public void DidGetClothing(Clothing.ClothingComboDescriptor descriptor)
    {
        clothingSlots[(int)descriptor.type].Populate(descriptor);
    }

    /// <summary>The weapon in hand: its slot is marked.</summary>
    public void HighlightWeapon(Weapon.Type type)
    {
        weaponHighlight.SetParent(weaponSlots[(int)type].transform, false);
    }

    /// <summary>A gun button: the local player takes that slot's weapon in hand.</summary>
    public void GunButtonPressed(int slot)
    {
        if (NetworkedPlayer.myPlayer != null)
            NetworkedPlayer.myPlayer.SwitchToGun(gunButtons[slot]);
    }
}
