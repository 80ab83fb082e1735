/*
 * A HUD slot that shows the equipped clothing item and, when given a pickup, compares that pickup
 * against it. Populate takes the equipped combo descriptor, sets the thumbnail from the first part
 * whose prefab yields a Clothing, tints the background by rarity, flashes, plays the equip sound
 * and stores the descriptor. SetComparison toggles the child animators' Active flag as a
 * comparison starts or ends, fills the comparison thumbnail and tint, and marks armor and speed as
 * better, worse or equal against the stored descriptor. SelectComparedClothing asks the master
 * client to pick up the compared item, and Update fades the flash.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClothingSlot : MonoBehaviour 
{
    [SerializeField]
    private Image selectedThumbnail;

    [SerializeField]
    private Image comparisonThumbnail;

    [SerializeField]
    private RectTransform centerTransform;

    private GameObject contents;

    private GameObject contents_comparison;

    [SerializeField]
    private RectTransform clothingParentTransform;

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

    [SerializeField]
    private Color[] rarityColors;

    [SerializeField]
    private Image backgroundImage;

    [SerializeField]
    private RectTransform comparisonCenterTransform;

    [SerializeField]
    private RectTransform comparisonClothingParentTransform;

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
    private Image[] armorStatImages;

    [SerializeField]
    private Image[] speedStatImages;

    [SerializeField]
    private Image[] visibilityStatImages;

    [SerializeField]
    private Image[] capacityStatImages;

    [SerializeField]
    private Image[] healthStatImages;

    [SerializeField]
    private Image[] grenadeStatImages;

    [SerializeField]
    private CanvasGroup flash;

    [SerializeField]
    private Animator radialAnimator;

    /// <summary>
    /// The last descriptor passed to Populate; until one arrives, comparisons treat the equipped
    /// stats as 0.
    /// </summary>
    private Clothing.ClothingComboDescriptor currentDescriptor;

    /// <summary>
    /// Set by SetComparison; its change between null and non-null drives the animators' Active
    /// flag.
    /// </summary>
    [HideInInspector]
    public ClothingPickup currentComparisonPickup;

    /// <summary>
    /// Every Animator under the slot, cached in Awake and driven together by SetComparison.
    /// </summary>
    private Animator[] animator;

    private void Awake() {
        animator = GetComponentsInChildren<Animator>();
    }

    public void Populate(Clothing.ClothingComboDescriptor withDescriptor)
    {
        // Empty descriptors are ignored, so the previously shown item stays.
        if (withDescriptor == null || withDescriptor.clothingParts.Length == 0)
        {
            return;
        }

        if (radialAnimator != null)
        {
            // The radial is reset only if its base layer is currently in the RadialFull state.
            if (radialAnimator.GetCurrentAnimatorStateInfo(0).IsName("RadialFull"))
            {
                radialAnimator.SetTrigger("Clear");
            }
        }

        backgroundImage.gameObject.SetActive(true);
        // Starts a full flash, which Update then fades toward 0.
        flash.alpha = 1f;
        SoundManager.PlaySound2D(GameSound.Gameplay_Equip_Clothing, 1f);

        if (contents != null)
        {
            ObjectPoolManager.DestroyPooled(contents.gameObject);
        }

        // Only the first part whose prefab has a Clothing supplies the thumbnail, and that prefab
        // goes back to the pool right away.
        foreach (Clothing.ClothingDescriptor part in withDescriptor.clothingParts)
        {
            Clothing clothing = PrefabFactory.Instance.CreateClothingPrefab(part.id).GetComponent<Clothing>();
            if (clothing != null)
            {
                selectedThumbnail.sprite = clothing.thumbnailImg;
                selectedThumbnail.color = Color.white;
                ObjectPoolManager.DestroyPooled(clothing.gameObject);
                break;
            }
        }

        if ((int)withDescriptor.rarity < rarityColors.Length)
        {
            backgroundImage.color = rarityColors[(int)withDescriptor.rarity];
        }

        Util.SetLayerRecursively(clothingParentTransform.gameObject, LayerMask.NameToLayer("UI"));

        currentDescriptor = withDescriptor;
    }

    public void SetComparison(ClothingPickup forPickup)
    {
        if (forPickup == null)
        {
            if (currentComparisonPickup != null)
            {
                // Deactivation fires only if a comparison was showing, so repeated null calls do
                // nothing.
                foreach (Animator anim in animator)
                {
                    anim.SetBool("Active", false);
                }
            }
        }
        else
        {
            // An empty pickup is ignored entirely, and the previous comparison pickup is kept.
            if (forPickup.descriptor == null || forPickup.descriptor.clothingParts.Length == 0)
            {
                return;
            }

            // Activation fires only when going from no comparison to one; switching between
            // pickups leaves the animators active.
            if (currentComparisonPickup == null)
            {
                foreach (Animator anim in animator)
                {
                    anim.SetBool("Active", true);
                }
            }

            PurgeComparisonContents();

            foreach (Clothing.ClothingDescriptor part in forPickup.descriptor.clothingParts)
            {
                Clothing clothing = PrefabFactory.Instance.CreateClothingPrefab(part.id).GetComponent<Clothing>();
                if (clothing != null)
                {
                    comparisonThumbnail.sprite = clothing.thumbnailImg;
                    comparisonThumbnail.color = Color.white;
                    ObjectPoolManager.DestroyPooled(clothing.gameObject);
                    break;
                }
            }

            Util.SetLayerRecursively(comparisonClothingParentTransform.gameObject, LayerMask.NameToLayer("UI"));

            if ((int)forPickup.descriptor.rarity < rarityColors.Length)
            {
                comparisonBackgroundImage.color = rarityColors[(int)forPickup.descriptor.rarity];
            }

            // Only armor and speed are compared; e.g. equipped armor 3 against pickup armor 5
            // shows the better marker.
            SetStatVisual(this.armorStatImages, 
                currentDescriptor == null ? 0f : currentDescriptor.armorStat, 
                forPickup.descriptor.armorStat);

            SetStatVisual(this.speedStatImages, 
                currentDescriptor == null ? 0f : currentDescriptor.speedStat, 
                forPickup.descriptor.speedStat);
        }

        currentComparisonPickup = forPickup;
    }

    public void PurgeComparisonContents()
    {
        if (contents_comparison != null)
        {
            ObjectPoolManager.DestroyPooled(contents_comparison.gameObject);
        }
    }

    private void SetStatVisual(Image[] withImages, float oldStat, float newStat)
    {
        // Expects exactly three images, ordered better, worse, equal; any other count leaves them
        // untouched.
        if (withImages.Length != 3)
        {
            //This should be impossible.
            return;
        }

        if (newStat > oldStat)
        {
            Util.LogFormat("Setting stats for {0} BETTER", this.name);
            withImages[0].enabled = true;
            withImages[1].enabled = false;
            withImages[2].enabled = false;
        }
        else if (newStat < oldStat)
        {
            Util.LogFormat("Setting stats for {0} WORSE", this.name);
            withImages[0].enabled = false;
            withImages[1].enabled = true;
            withImages[2].enabled = false;
        }
        else
        {
            Util.LogFormat("Setting stats for {0} EQUAL", this.name);
            withImages[0].enabled = false;
            withImages[1].enabled = false;
            withImages[2].enabled = true;
        }
    }

    public void SelectComparedClothing(ClothingPickup referencePickup)
    {
        // Sends only if the pickup is still the one being compared, so a call for an older pickup
        // does nothing.
        if (currentComparisonPickup != null && 
            currentComparisonPickup == referencePickup &&
            NetworkedPlayer.myPlayer != null)
        {
            // The master's PickUp RPC does the checks and the equipping; the local player's view
            // id identifies who picked it up.
            currentComparisonPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, NetworkedPlayer.myPlayer.photonView.viewID);
        }
    }

    void Update()
    {
        if (flash.alpha != 0f)
        {
            // Each frame closes 5 times deltaTime of the remaining gap, about 8% at 60 fps, so the
            // flash decays smoothly instead of at a fixed rate.
            flash.alpha = Mathf.Lerp(flash.alpha, 0f, 5f * Time.deltaTime);
        }
    }

}
