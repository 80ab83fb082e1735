using UnityEngine;

/// <summary>
/// Offers a bonus gun for a rewarded video (AdController's POWER_UP): the player starts the next match
/// with it (NetworkedPlayer asks the master for StartBonusDescriptor).
/// </summary>
public class PerkPrompt : MonoBehaviour
{
    [SerializeField] private Rarity bonusRarity = Rarity.RARE;
    [SerializeField] private GameObject window;

    private static PerkPrompt perkPrompt;

    public static PerkPrompt Instance()
    {
        return perkPrompt;
    }

    void Awake()
    {
        perkPrompt = this;
    }

    public void RewardWithBonusGun()
    {
        Weapon.WeaponDescriptor gun = JsonUtility.FromJson<Weapon.WeaponDescriptor>(PrefabFactory.Instance.GetWeaponDescriptor(bonusRarity));
        gun.isReward = true;
        PlayerPrefs.SetString("StartBonusDescriptor", JsonUtility.ToJson(gun));
        SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1f);
        window.SetActive(false);
    }
}
