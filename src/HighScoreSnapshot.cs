/*
 * Keeps a portrait of the player's best result. The rank, head, armor and guns are stored as JSON
 * under the highScoreInfo PlayerPrefs key. MakeSnapshot rebuilds that character under bodyParent,
 * poses it and renders it once through a dedicated camera. Start waits with contents hidden, then
 * loads the saved info or writes a default entry before building. ProcessSnapshot copies the
 * render into a Texture2D shown on the snapshot renderers. Share posts that texture and counts
 * finished shares toward character wheel rewards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using VoxelBusters.NativePlugins;
using VoxelBusters.NativePlugins.Internal;

public class HighScoreSnapshot : Snapshot
{

    [System.Serializable]
    public class HighScoreInfo
    {
        public int rank;
        public string headId;
        public Clothing.ClothingComboDescriptor[] armor;
        public Weapon.WeaponDescriptor[] guns;
    }

    [SerializeField]
    private Camera camera;
    [SerializeField]
    private MeshRenderer[] snapshotRenderers;
    [SerializeField]
    private UnityEngine.UI.Image snapshotImage;
    [SerializeField]
    private Transform bodyParent;
    [SerializeField]
    private RenderTexture snapshotRenderTexture;
    [SerializeField]
    private MenuMatchOverMP mmo;
    [SerializeField]
    private CharacterWheel characterWheel;
    [SerializeField]
    private SharesCount sharesCount;
    [SerializeField]
    private GameObject sharesWindow;

    private Texture2D snapshotTexture;

    private static HighScoreSnapshot _instance;

    /// <summary>
    /// 1000 is used when nothing is saved; MakeHighestSnapshot and SaveInfo overwrite it.
    /// </summary>
    public static int highestRank = 1000;
    /// <summary>
    /// The rank of the last built snapshot, which Share puts into the match-over message.
    /// </summary>
    private int lastRank;
    
    private ClothingPanelEntry prizeEntry;

    void Awake()
    {
        // The latest Awake takes the static reference, and DontDestroyOnLoad keeps this object
        // across scene loads.
        _instance = this;
        DontDestroyOnLoad(gameObject);
        CollectContents();
    }

    public static HighScoreSnapshot Instance()
    {
        return _instance;
    }


    IEnumerator Start()
    {
        HideContents();

        yield return Util.WaitForSeconds(1.0f, 0.1f);

        MakeHighestSnapshot();

    }

    public void MakeHighestSnapshot()
    {
        HighScoreInfo info;
        string json;
        // Saved info is used only when it parses to a non-null object, and its rank also restores
        // highestRank.
        if (PlayerPrefs.HasKey("highScoreInfo"))
        {
            json = PlayerPrefs.GetString("highScoreInfo");
            if (!string.IsNullOrEmpty(json))
            {
                info = JsonUtility.FromJson<HighScoreInfo>(json);
                if (info != null)
                {
                    highestRank = info.rank;
                    makeSnapshot(info.headId, info.armor, info.guns, info.rank);
                    return;
                }

            }
        }

        // The fallback is rank 1000, the selected head, no armor and only the default weapon. It
        // is saved, so later launches take the branch above.
        info = new HighScoreInfo();
        info.rank = 1000;
        info.headId = Head.SelectedHeadId();
        info.armor = new Clothing.ClothingComboDescriptor[] { };
        info.guns = new Weapon.WeaponDescriptor[] { Weapon.defaultDescriptor };

        json = JsonUtility.ToJson(info);
        if (!string.IsNullOrEmpty(json))
        {

            PlayerPrefs.SetString("highScoreInfo", json);
        }

        MakeSnapshot(info.headId, info.armor, info.guns, info.rank);
    }


    void Update()
    {
    }

    public void SaveInfo(string headId, Clothing.ClothingComboDescriptor[] armor, Weapon.WeaponDescriptor[] guns, int rank)
    {
        HighScoreInfo info = new HighScoreInfo();
        info.rank = rank;
        info.headId = headId;
        info.armor = armor;
        info.guns = guns;

        // highestRank changes only when serialization produced text, which keeps it in step with
        // the stored JSON.
        string json = JsonUtility.ToJson(info);
        if (!string.IsNullOrEmpty(json))
        {
            PlayerPrefs.SetString("highScoreInfo", json);
            highestRank = info.rank;
        }
    }

    private void makeSnapshot(string headId, Clothing.ClothingComboDescriptor[] armor, Weapon.WeaponDescriptor[] guns, int rank)
    {
        MakeSnapshot(headId, armor, guns, rank);
    }

    public void MakeSnapshot(string headId, Clothing.ClothingComboDescriptor[] armor, Weapon.WeaponDescriptor[] guns, int rank)
    {
        ShowContents();

        // Removes bodies from earlier snapshots. Destroy takes effect at the end of the frame, so
        // the old bodies still exist while the new one is built.
        foreach (Transform child in bodyParent)
        {
            if (child != bodyParent)
            {
                Destroy(child.gameObject);
            }
        }

        lastRank = rank;

        Head head = Head.Create(headId);

        Body body = head.CreateBody();


        body.GetComponentInChildren<Animator>().SetTrigger("Snapshot");


        int pose = 1;
        body.GetComponentInChildren<Animator>().SetInteger("Pose", pose);




        // Resetting the local transform places the body exactly at bodyParent's origin at unit
        // scale.
        body.transform.SetParent(bodyParent);
        body.transform.localScale = Vector3.one;
        body.transform.localPosition = Vector3.zero;
        body.transform.localRotation = Quaternion.identity;
        body.RigHead(head);
        body.RigAimUpPivot();

        if (armor != null)
        {
            foreach (Clothing.ClothingComboDescriptor comboArmor in armor)
            {
                if (comboArmor == null || comboArmor.clothingParts == null)
                {
                    continue;
                }
                // isDirty is true only for the first piece in each combo that rigs successfully;
                // later pieces of the same combo pass false.
                bool isDirty = true;
                foreach (Clothing.ClothingDescriptor piece in comboArmor.clothingParts)
                {
                    Clothing clothing = PrefabFactory.Instance.CreateClothingPrefab(piece.id).GetComponent<Clothing>();
                    if (clothing != null)
                    {
                        clothing.type = comboArmor.type;
                        body.RigClothing(clothing, isDirty, true);
                        isDirty = false;
                    }
                }

            }
        }

        if (guns != null)
        {
            List<Weapon.WeaponDescriptor> sortedGuns = new List<Weapon.WeaponDescriptor>(guns);

            // The comparison puts nulls last, then higher rarity first, then the higher type value
            // within equal rarity. For example, with rarities 2 and 3 the rarity-3 gun goes to
            // index 0.
            sortedGuns.Sort(delegate(Weapon.WeaponDescriptor g1, Weapon.WeaponDescriptor g2)
            {
                return g1 == null ? (g2 == null ? 0 : 1) : (g2 == null ? -1 : (((int)g2.rarity - (int)g1.rarity) != 0 ? (int)g2.rarity - (int)g1.rarity : ((int)g2.type - (int)g1.type)));
            });

            // Only the top gun after sorting is rigged, so an empty or all-null array rigs no
            // weapon.
            if (sortedGuns.Count > 0 && sortedGuns[0] != null)
            {
                Weapon weapon = Weapon.CreateFromDescriptor(sortedGuns[0]);
                if (weapon != null)
                {
                    body.RigWeapon(weapon);
                }
            }
        }

        body.GetComponentInChildren<Head>().skipNormalStart = true;
        body.ShowShootingHead();

        StartCoroutine(WaitThenTakeSnapshot(body));
    }


    IEnumerator WaitThenTakeSnapshot(Body b)
    {
        // After one frame, the whole body hierarchy is moved onto the HighScoreSnapshot layer
        // before rendering.
        yield return null;

        Util.SetLayerRecursively(b.gameObject, LayerMask.NameToLayer("HighScoreSnapshot"));

        // The animator gets 0.15 seconds to act on the Snapshot trigger and pose before the single
        // camera render.
        yield return new WaitForSeconds(.15f);

        TakeSnapshot();

        yield return null;

        // Contents are hidden one frame after the render, so the body is visible only while the
        // snapshot is taken.
        HideContents();

    }

    private void TakeSnapshot()
    {
        // The camera is rendered manually once, and ProcessSnapshot reads the result back from
        // snapshotRenderTexture.
        camera.Render();
    }

    public void ProcessSnapshot()
    {
        if (snapshotRenderTexture == null)
        {
            return;
        }

        // The old Texture2D is destroyed because Unity textures hold native memory that is not
        // freed just by dropping the reference.
        if (snapshotTexture != null)
        {
            Destroy(snapshotTexture);
        }

        snapshotTexture = new Texture2D(snapshotRenderTexture.width, snapshotRenderTexture.height, TextureFormat.RGBA32, false);
        // ReadPixels copies from the active render texture, so it is set only for the copy and
        // cleared afterward. Apply uploads the pixels so materials can show them.
        RenderTexture.active = snapshotRenderTexture;
        snapshotTexture.ReadPixels(new Rect(0, 0, snapshotRenderTexture.width, snapshotRenderTexture.height), 0, 0, false);
        snapshotTexture.Apply();
        RenderTexture.active = null;

        foreach (MeshRenderer r in snapshotRenderers)
        {
            r.gameObject.SetActive(true);
            // Accessing material gives each renderer its own material instance, so the shared
            // material is left unchanged.
            r.material.mainTexture = snapshotTexture;
        }

        mmo.ShowPictureButton();
    }

    public void Share(ClothingPanelEntry entry = null)
    {
        // Sharing does nothing until ProcessSnapshot has produced a texture.
        if (snapshotTexture == null)
        {
            return;
        }

        string postText = "https://play.google.com/store/apps/details?id=com.garsarel.dinosbattleroyale";

        ShareSheet share = new ShareSheet();
        // The rank message is used only on the multiplayer match-over menu; other menus share a
        // general invitation.
        if (MenusManager.Instance().GetCurMenuType() == MenuType.MP_MATCH_OVER)
        {
            share.Text = "I just got " + Util.OrdinalSuffix(lastRank) + " in #DinosRoyale ! Come fight with me! " + postText;
        }
        else
        {
            share.Text = "Check this out! -> Multiplayer Battle Royale with Dinosaurs! :O #DinosRoyale  " + postText;
        }
        share.AttachImage(snapshotTexture);
        NPBinding.UI.SetPopoverPointAtLastTouchPosition();
        NPBinding.Sharing.ShowView(share, FinishedSharing);

        prizeEntry = entry;
    }

    private void FinishedSharing(eShareResult _result)
    {
        Util.Log("Finished sharing\n");
        Util.Log("Share Result = " + _result);        
        // Every share callback counts, whatever its result. When ProcessShares returns true for
        // the running total, a confirmation opens and the shares window closes.
        PlayerPrefs.SetInt("numShares", PlayerPrefs.GetInt("numShares", 0) + 1);
        
        if (characterWheel.ProcessShares(PlayerPrefs.GetInt("numShares", 0)))
        {
            ConfirmationWindow.Instance().Open(Localizer.String("gr_1", false));
            sharesWindow.SetActive(false);
        }

        sharesCount.UpdateText();
    }
}
