/*
 * HUD slot for the equipped weapon. It shows the weapon's thumbnail, a background in its rarity
 * colour, an ammo count with a fill bar and short flicker cues. Populate stores the equipped
 * descriptor, which SetComparison uses as the baseline for better, worse or equal stat markers on
 * a nearby pickup. Thumbnails come from temporary weapons built from descriptors and returned to
 * the pool at once. SelectComparedWeapon sends the PickUp request for the compared pickup to the
 * master client.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class WeaponSlot : MonoBehaviour
{
    [SerializeField]
    private Image selectedThumbnail;
    [SerializeField]
    private Image comparisonThumbnail;
    [SerializeField]
    private RectTransform centerTransform;
    [SerializeField]
    private RectTransform weaponParentTransform;
    [SerializeField]
    private RectTransform scalerTransform;
    [SerializeField]
    private RectTransform leftLimit;
    [SerializeField]
    private RectTransform rightLimit;
    [SerializeField]
    private RectTransform bottomLimit;
    [SerializeField]
    private RectTransform topLimit;

    /// <summary>
    /// Indexed by the rarity enum value. A rarity past the end leaves the background colour
    /// unchanged.
    /// </summary>
    [SerializeField]
    private Color[] rarityColors;
    [SerializeField]
    private Color[] rarityColors_outline;
    [SerializeField]
    private Image backgroundImage;

    [SerializeField]
    private RectTransform comparisonCenterTransform;
    [SerializeField]
    private RectTransform comparisonGunParentTransform;
    [SerializeField]
    private RectTransform comparisonScalerTransform;
    [SerializeField]
    private RectTransform comparisonLeftLimit;
    [SerializeField]
    private RectTransform comparisonRightLimit;
    [SerializeField]
    private RectTransform comparisonBottomLimit;
    [SerializeField]
    private RectTransform comparisonTopLimit;
    [SerializeField]
    private Image comparisonBackgroundImage;

    [SerializeField]
    private Image[] damageStatImages;
    [SerializeField]
    private Image[] rateOfFireStatImages;
    [SerializeField]
    private Image[] accuracyStatImages;
    [SerializeField]
    private Image[] capacityStatImages;

    [SerializeField]
    private CanvasGroup flash;

    [SerializeField]
    private Text ammoText;
    [SerializeField]
    private Text ammoText_plus;
    [SerializeField]
    private Image currentAmmo;

    [SerializeField]
    private LayoutElement comparisonAmmoBar;
    [SerializeField]
    private Text comparisonAmmoText;

    [SerializeField]
    private GameObject ammoStripMaskObj;
    [SerializeField]
    private Image moreAmmo;
    [SerializeField]
    private Image fullAmmo;
    [SerializeField]
    private Image dryFire;
    [SerializeField]
    private Image noGunNoAmmo;

    [SerializeField]
    private Animator radialAnimator;


    public float ammoMax = 350f;
    public float ammoMin = 150f;
    public float ammoMinWidth = 80f;
    private float ammoMaxWidth = 185f;

    /// <summary>
    /// Null until Populate succeeds. Comparisons then use negative infinity, so every pickup stat
    /// shows as better.
    /// </summary>
    Weapon.WeaponDescriptor currentDescriptor;
    /// <summary>
    /// Null while no comparison is shown. Going from null to a pickup switches the animators to
    /// Active.
    /// </summary>
    [HideInInspector]
    public WeaponPickup currentComparisonPickup;

    private Animator[] animator;

    /// <summary>
    /// Tracks the running dry-fire flicker so repeated dry fires don't start overlapping ones.
    /// </summary>
    private Job dryFireJob;

    private void Awake()
    {
        // Every child animator receives the Active flag in SetComparison.
        animator = GetComponentsInChildren<Animator>();
        
        if(ammoStripMaskObj != null)
        {
            // The strip mask stays hidden until an ammo flicker shows it.
            ammoStripMaskObj.SetActive(false);
        }
    }

    // Main =====================================================================
    public void Populate(Weapon.WeaponDescriptor withDescriptor, bool alreadyCarrying)
    {
        // A temporary weapon, used only for its thumbnail. If creation fails, the slot keeps its
        // previous state.
        Weapon weapon   = Weapon.CreateFromDescriptor(withDescriptor);
        if (weapon != null)
        {
            backgroundImage.gameObject.SetActive(true);
            if (radialAnimator != null)
            {
                // The Clear trigger fires only while the radial animator is in its RadialFull
                // state.
                if (radialAnimator.GetCurrentAnimatorStateInfo(0).IsName("RadialFull"))
                {
                    radialAnimator.SetTrigger("Clear");
                }
            }

            // The flash and the equip sound mark a newly equipped weapon only. The sound waits
            // until the local player has spawned.
            if (!alreadyCarrying)
            {
                flash.alpha = 1.0f;
                if (NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.hasSpawned)
                {
                    SoundManager.PlaySound2D(GameSound.Gameplay_Equip_Weapon, 1.0f);
                }
            }

            // Clear old weapons
            foreach (Weapon oldWeapons in weaponParentTransform.GetComponentsInChildren<Weapon>())
            {
                oldWeapons.Recycle();
            }

            // Setup of new weapon
            foreach (LaserPointer pointer in weapon.GetComponentsInChildren<LaserPointer>())
            {
                pointer.Hide();
            }

            foreach (ParticleSystem p in weapon.GetComponentsInChildren<ParticleSystem>())
            {
                p.Stop();
            }

            // Guards the rarity index against the colour array's length.
            if ((int)withDescriptor.rarity < rarityColors.Length)
            {
                backgroundImage.color = rarityColors[(int)withDescriptor.rarity];
            }

            selectedThumbnail.sprite = weapon.thumbnailImg;
            selectedThumbnail.color = Color.white;
            // Returned to the pool once its thumbnail sprite has been copied.
            ObjectPoolManager.DestroyPooled(weapon.gameObject);

            currentDescriptor = withDescriptor;
        }
    }

    public void SetComparison(WeaponPickup forPickup)
    {
        Weapon weapon = null;
        if (forPickup != null && forPickup.gunDescriptor != null)
        {
            weapon = Weapon.CreateFromDescriptor(forPickup.gunDescriptor);
        }

        if (weapon != null)
        {
            // Sets Active only on the change from no comparison to one, not on each refresh.
            if(currentComparisonPickup == null)
            {
                foreach(Animator a in animator)
                {
                    a.SetBool("Active", true);
                }
            }

            // Clears comparison weapons from an earlier call before the new thumbnail is set.
            PurgeComparisonContents();
            {
                foreach (LaserPointer pointer in weapon.GetComponentsInChildren<LaserPointer>())
                {
                    pointer.Hide();
                }

                foreach (ParticleSystem p in weapon.GetComponentsInChildren<ParticleSystem>())
                {
                    p.Stop();
                }

                if ((int)forPickup.gunDescriptor.rarity < rarityColors.Length)
                {
                    comparisonBackgroundImage.color = rarityColors[(int)forPickup.gunDescriptor.rarity];
                }

                comparisonThumbnail.sprite = weapon.thumbnailImg;
                comparisonThumbnail.color = Color.white;
                ObjectPoolManager.DestroyPooled(weapon.gameObject);

                // Only damage and rate of fire are compared against the equipped descriptor.
                SetStatVisual(damageStatImages, currentDescriptor == null ? float.NegativeInfinity : currentDescriptor.damageStat, forPickup.gunDescriptor.damageStat);
                SetStatVisual(rateOfFireStatImages, currentDescriptor == null ? float.NegativeInfinity : currentDescriptor.rateOfFireStat, forPickup.gunDescriptor.rateOfFireStat);
            }
        }
        else
        {
            // With no usable pickup, the comparison animators switch off.
            foreach (Animator a in animator)
            {
                a.SetBool("Active", false);
            }
        }

        // Stored even when null, which marks the comparison as closed.
        currentComparisonPickup = forPickup;
    }

    public void PurgeComparisonContents()
    {
        foreach (Weapon oldWeapons in comparisonGunParentTransform.GetComponentsInChildren<Weapon>())
        {
            oldWeapons.Recycle();
        }
    }

    private void SetStatVisual(Image[] withImages, float oldStat, float newStat)
    {
        // Expects exactly three images: index 0 for better, 1 for worse and 2 for equal. Any other
        // length leaves them untouched.
        if (withImages.Length != 3)
        {
            return;
        }

        // For example, old 5 and new 7 enable only index 0. Negative infinity as the old stat also
        // gives index 0.
        if (newStat > oldStat)
        {
            withImages[0].enabled = true;
            withImages[1].enabled = false;
            withImages[2].enabled = false;
        }
        else if (newStat < oldStat)
        {
            withImages[0].enabled = false;
            withImages[1].enabled = true;
            withImages[2].enabled = false;
        }
        else
        {
            withImages[0].enabled = false;
            withImages[1].enabled = false;
            withImages[2].enabled = true;
        }
    }

    public void SelectComparedWeapon(WeaponPickup referencePickup)
    {
        // Acts only when the pickup still matches the one on show, so a stale selection sends
        // nothing.
        if (currentComparisonPickup != null && currentComparisonPickup == referencePickup && NetworkedPlayer.myPlayer != null)
        {
            // Sent to the master client with the local player's view id. There PickUp resolves the
            // player and equips the weapon.
            currentComparisonPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, NetworkedPlayer.myPlayer.photonView.viewID);
        }
    }

    void Update()
    {
        if (flash.alpha != 0.0f)
        {
            // Each frame multiplies alpha by 1 minus 5×deltaTime. At 60 fps that is about 0.92 per
            // frame, so the flash fades smoothly.
            flash.alpha = Mathf.Lerp(flash.alpha, 0.0f, 5.0f * Time.deltaTime);
        }
    }

    public void UpdateAmmo(int ammo, int capacity, int bonusCapacity)
    {
        if (!ammoText.gameObject.activeSelf)
        {
            ammoText.gameObject.SetActive(true);
        }

        if (bonusCapacity > 0)
        {
            ammoText_plus.gameObject.SetActive(true);
        }
        else
        {
            ammoText_plus.gameObject.SetActive(false);
        }

        ammoText.text = string.Format("{0}", ammo);

        if (currentAmmo != null)
        {
            // Fill is ammo over the total capacity, clamped to 0..1. For example, 15 of 30 plus 10
            // bonus gives 0.375. A total of zero gives 0.
            currentAmmo.fillAmount = Mathf.InverseLerp(0.0f, capacity + bonusCapacity, ammo);
        }
    }

    public void GotAmmo()
    {
        StartCoroutine(Flicker(moreAmmo, ammoStripMaskObj));
    }

    public void DeniedAmmo()
    {
        StartCoroutine(Flicker(fullAmmo, ammoStripMaskObj));
    }

    public void DeniedAmmoNoWeapon()
    {
        StartCoroutine(Flicker(noGunNoAmmo));
    }

    public void DryFired()
    {
        if (dryFire != null)
        {
            // A new flicker starts only when none is running.
            if (dryFireJob == null || !dryFireJob.running)
            {
                dryFireJob = new Job(Flicker(dryFire), true);
            }
        }
    }

    IEnumerator Flicker(Image flickerImg, GameObject maskObj = null)
    {
        if (flickerImg != null)
        {
            if (maskObj != null)
            {
                maskObj.SetActive(true);
            }

            flickerImg.enabled = true;

            // The cue stays visible for about 0.2 seconds, then the image and the optional mask
            // hide again.
            yield return Util.WaitForSeconds(0.2f, 0.1f);

            flickerImg.enabled = false;

            if (maskObj != null)
            {
                maskObj.SetActive(false);
            }
        }
    }
}
