/*
 * Shows one clothing item as a 3D model inside a scrolling panel entry, with a lock overlay and
 * rarity tinting. Populate spawns the item's prefab to read its data, clones its world model under
 * a scaler transform, centers it on the combined bounds of its active meshes, sets lock markers
 * and colors, then calls Recycle on the spawned Clothing. Update hides the entry's visuals when it
 * drifts far from the scroll viewport's center, re-testing only after a vertical move above 0.1
 * units. Select asks the owning panel to scroll to the entry's stored index, and Unlock records
 * the id as unlocked and repopulates in place.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ClothingPanelEntry : MonoBehaviour
{
    [SerializeField]
    private GameObject lockObject;

    [SerializeField]
    private Text lockText;

    [SerializeField]
    private ClothingPanel clothingPanel;

    [SerializeField]
    private GameObject selectedImage;

    [SerializeField]
    private RectTransform scrollRect;

    [SerializeField]
    private GameObject contents;

    [SerializeField]
    private Image mainImage;

    [SerializeField]
    private RectTransform centerTransform;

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
    private Vector3 itemRotation;

    [SerializeField]
    private Image rarityBackground;

    [SerializeField]
    private Image rarityForeground;

    [SerializeField]
    private Color[] rarityColors;

    [SerializeField]
    private GameObject locked_facebook;

    [SerializeField]
    private GameObject locked_twitter;

    [SerializeField]
    private GameObject locked_rate;

    [SerializeField]
    private GameObject locked_youtube;

    [SerializeField]
    private GameObject locked_share;

    [SerializeField]
    private GameObject border;

    /// <summary>
    /// Found lazily in Populate by searching lockObject's children for an object named LockIcon; it
    /// stays null if none exists, and each use checks for that.
    /// </summary>
    private Image lockIconImage;

    private Clothing.UnlockType unlockType;

    private Clothing.Type type;

    [SerializeField]
    private float scalingFactor = 1f;

    private bool locked;

    /// <summary>
    /// Set at the end of a successful Populate; Unlock reads it to unlock and rebuild the same
    /// item.
    /// </summary>
    public string id = string.Empty;

    /// <summary>
    /// Position within the panel, handed back to ClothingPanel.ScrollToIndex on Select.
    /// </summary>
    private int index;

    /// <summary>
    /// World Y seen at the last visibility test; it starts at 0, so the first test only runs once
    /// the entry is more than 0.1 from Y 0.
    /// </summary>
    private float lastY;

    private bool shouldShow;

    void Update()
    {
        // Skips the viewport test until the entry has moved more than 0.1 world units vertically,
        // so a list at rest does no per-frame work.
        if (Mathf.Abs(lastY - transform.position.y) > 0.1f)
        {
            // Converts the entry's position into the scroll rect's local space; it counts as
            // visible within 70% of the viewport height from the pivot, e.g. a 500-high viewport
            // shows entries up to 350 above or below.
            shouldShow = Mathf.Abs(scrollRect.InverseTransformPoint(transform.position).y) <= scrollRect.rect.height * 0.7f;
            // Toggles only on a change, using contents as the reference state, so the four visual
            // pieces switch together.
            if (shouldShow != contents.activeSelf)
            {
                contents.SetActive(shouldShow);
                mainImage.enabled = shouldShow;

                centerTransform.gameObject.SetActive(shouldShow);
                border.SetActive(shouldShow);
            }

            lastY = transform.position.y;
        }
    }

    public void Populate(string clothingId, int index)
    {
        if (lockIconImage == null)
        {
            foreach (Transform part in lockObject.GetComponentsInChildren<Transform>())
            {
                if (part.name.Equals("LockIcon"))
                {
                    lockIconImage = part.GetComponent<Image>();
                    break;
                }
            }
        }

        this.index = index;
        // The prefab instance only serves as a data source; if it can't be created, the entry
        // removes itself.
        GameObject clothingInstance = PrefabFactory.Instance.CreateClothingPrefab(clothingId);
        if (clothingInstance == null)
        {
            Destroy(gameObject);
            return;
        }

        Clothing clothing = clothingInstance.GetComponent<Clothing>();
        // An item with no Clothing component or world model can't be shown, so the instance goes
        // back to the pool and the entry is destroyed.
        if (clothing == null || clothing.worldModel == null)
        {
            ObjectPoolManager.DestroyPooled(clothingInstance);
            Destroy(gameObject);
            return;
        }

        // A repopulated entry (Unlock) drops the model it showed before.
        foreach (Transform old in clothingParentTransform)
        {
            Destroy(old.gameObject);
        }

        GameObject clothingPart = (GameObject)GameObject.Instantiate(clothing.worldModel);
        // Resets the scaler under the center point and parks the clothing parent beside it at its
        // origin, so the bounds below are measured unscaled and unrotated.
        scalerTransform.SetParent(centerTransform);
        scalerTransform.localScale = Vector3.one;
        scalerTransform.localPosition = Vector3.zero;
        scalerTransform.localRotation = Quaternion.identity;
        clothingParentTransform.SetParent(centerTransform.parent);
        clothingParentTransform.localPosition = Vector3.zero;

        //Place the clothing item inside of the visual area
        clothingPart.transform.SetParent(clothingParentTransform);
        clothingPart.transform.localPosition = Vector3.zero;
        clothingPart.transform.localRotation = Quaternion.identity;
        clothingPart.transform.localScale = Vector3.one;

        // Union of the world bounds of active mesh renderers only; the first renderer seeds it so
        // the default origin-centered Bounds isn't merged in. With no active renderer, it stays
        // zero-sized at the origin.
        Bounds compoundBounds = new Bounds();
        bool first = true;
        foreach (MeshRenderer renderer in clothingPart.GetComponentsInChildren<MeshRenderer>())
        {
            if (!renderer.gameObject.activeSelf)
            {
                continue;
            }
            if (first)
            {
                compoundBounds = renderer.bounds;
                first = false;
            }
            else
            {
                compoundBounds.Encapsulate(renderer.bounds);
            }
        }

        // Shifts the parent so the bounds center lands on centerTransform, e.g. a center at
        // (2,1,0) and a target at (0,0,0) give an offset of (-2,-1,0).
        Vector3 positionOffset = centerTransform.position - compoundBounds.center;
        clothingParentTransform.position = clothingParentTransform.position + positionOffset;
        // The parent moves under the scaler only after centering, keeping its world position, so
        // scaling and rotating the scaler pivot the model around its visual center.
        clothingParentTransform.SetParent(scalerTransform, true);
        scalerTransform.localScale = Vector3.one * scalingFactor;

        // Covers every mesh under the whole entry, not just the new model.
        foreach (MeshRenderer r in GetComponentsInChildren<MeshRenderer>())
        {
            r.receiveShadows = false;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        Util.SetLayerRecursively(clothingPart.gameObject, LayerMask.NameToLayer("UI"));

        if (clothing.IsUnlocked())
        {
            lockObject.SetActive(false);
            locked = false;
        }
        else
        {
            // Every lock marker is hidden first so that only the one matching the unlock type is
            // turned on below.
            lockObject.SetActive(true);

            locked = true;
            if (locked_facebook != null)
            {
                locked_facebook.SetActive(false);
            }
            if (locked_rate != null)
            {
                locked_rate.SetActive(false);
            }
            if (locked_share != null)
            {
                locked_share.SetActive(false);
            }
            if (locked_twitter != null)
            {
                locked_twitter.SetActive(false);
            }
            if (locked_youtube != null)
            {
                locked_youtube.SetActive(false);
            }
            if (lockIconImage != null)
            {
                lockIconImage.gameObject.SetActive(false);
            }

            switch (clothing.unlockType)
            {
                case Clothing.UnlockType.FACEBOOK_LIKE:
                    if (locked_facebook != null)
                    {
                        locked_facebook.SetActive(true);
                    }
                break;
                case Clothing.UnlockType.TWITTER_FOLLOW:
                    if (locked_twitter != null)
                    {
                        locked_twitter.SetActive(true);
                    }
                break;
                case Clothing.UnlockType.RATE_US:
                    if (locked_rate != null)
                    {
                        locked_rate.SetActive(true);
                    }
                break;
                case Clothing.UnlockType.YOUTUBE_SUBSCRIBE:
                    if (locked_youtube != null)
                    {
                        locked_youtube.SetActive(true);
                    }
                break;
                case Clothing.UnlockType.SHARE_SOCIAL:
                    if (locked_share != null)
                    {
                        locked_share.SetActive(true);
                    }
                break;
                // Lootbox items and any unlock type not listed fall back to the generic lock icon.
                case Clothing.UnlockType.LOOTBOX:
                default:
                if (lockIconImage != null)
                {
                    lockIconImage.gameObject.SetActive(true);
                }
                break;
            }
        }

        id = clothingId;
        type = clothing.type;
        unlockType = clothing.unlockType;
        // A new or repopulated entry starts unselected.
        Deselect();

        // Rarity indexes the color table; a rarity past its end leaves the current colors
        // unchanged.
        if ((int)clothing.rarity < rarityColors.Length)
        {
            rarityBackground.color = rarityColors[(int)clothing.rarity];
            rarityForeground.color = rarityColors[(int)clothing.rarity];
        }

        // Any unlock type other than NONE replaces the rarity tint with one fixed color.
        if (unlockType != Clothing.UnlockType.NONE)
        {
            rarityBackground.color = new Color32(0xFF, 0xE0, 0xB2, 0xFF);
            rarityForeground.color = new Color32(0xFF, 0xE0, 0xB2, 0xFF);
        }

        // Rotation is applied last, so the centering above was measured on the unrotated model.
        scalerTransform.localRotation = Quaternion.Euler(itemRotation);

        // The spawned Clothing was needed only for its data and world model, which have already
        // been cloned and copied.
        clothing.Recycle();
    }

    public void OnButtonPressed()
    {
    }

    private IEnumerator BlinkLockIcon()
    {
        if (lockIconImage != null)
        {
            lockIconImage.color = new Color32(0xFF, 0x96, 0x96, 0xFF);
            yield return Util.WaitForSeconds(0.1f, 0.1f);
            lockIconImage.color = Color.white;
        }
        yield break;
    }

    public void Select()
    {
        selectedImage.SetActive(true);
        // Shows the highlight and has the panel scroll to this entry; Deselect only hides the
        // highlight.
        clothingPanel.ScrollToIndex(index);
    }

    public void Deselect()
    {
        selectedImage.SetActive(false);
    }

    public void Unlock()
    {
        // The unlock is recorded before repopulating so that Populate's IsUnlocked check hides the
        // lock overlay; Populate also destroys the previous model.
        Clothing.UnlockId(id);
        Populate(id, index);
    }
}
