/*
 * Runs one Photon-networked player, used both for the local human and for AIPlayer subclasses: it
 * creates and registers the player object, tracks its team, spawn position, colliders and nav
 * radius, and draws a flat aim indicator shaped by the current weapon or ridden dinosaur. Create
 * instantiates the prefab, sends a buffered SetUpPlayer RPC and asks the master client for a
 * crate, drops and possibly a bonus gun. Start then enters the instance in the shared static
 * tables and, for the local human, runs SpawnOrLeave, which ends in the buffered PrepareToSpawn
 * RPC. Static fields such as myPlayer, observerPlayer and mySpawnPosition are shared by every
 * instance, so SetMySpawnPosition needs Create to have set myPlayer first. OrphanCheck runs on
 * every copy, but only the owning copy watches the leader and starts master-switch handling when
 * the leader stops answering or its AI has died.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Linq;

public partial class NetworkedPlayer : Photon.PunBehaviour
{
    /// <summary>
    /// -1 means no team yet; HasTeam and AssignTeam rely on any team id being zero or more.
    /// </summary>
    public int teamId = -1;
    /// <summary>
    /// Leader snapshots that OrphanCheck takes after each wait, so it can tell whether the leader
    /// stayed the same over a whole period.
    /// </summary>
    protected PhotonPlayer leaderPhotonPlayer_last;
    /// <summary>
    /// Starts at -2, below the -1 that AiPhotonViewId returns for humans.
    /// </summary>
    protected int leaderAiPhotonViewId_last = -2;
    public Weapon.WeaponType weaponType;
    public float health = 1.0f;
    public float healthTarget = 1.0f;
    public float maxHealth = 1.0f;
    private float initialRegenWait = 4f;
    private float lastHitTime;
    [HideInInspector] public float closestSqDistToRealPlayer;

    [SerializeField]
    private LayerMask grenadeTargetMask;
    [SerializeField]
    private LayerMask aimAssistBlockMask;
    [SerializeField]
    private GameObject spawnEffect;
    [SerializeField]
    protected float walkSpeed_melee = 6f; //In meetres per second.
    [SerializeField]
    protected float walkSpeed_range = 4f; //In meetres per second.
    [SerializeField]
    protected float runSpeed = 10f; //In meetres per second.

    protected float modifiedRunSpeed;

    protected Weapon.WeaponDescriptor meleeDescriptor = Weapon.defaultDescriptor;
    protected int lightAmmo = 30;
    protected int mediumAmmo = 30;
    protected int heavyAmmo = 30;
    private int smgCapacity = 90;
    private int shotgunCapacity = 12;
    private int rifleCapacity = 45;
    private int healthPackCapacity = 2;
    private int grenadeCapacity = 1;
    protected float speedMultiplier = 1.0f;
    public float visibilityMultiplier = 1.0f;

    [SerializeField]
    protected SphereCollider sphereCollider;

    [SerializeField]
    protected FireEffect fireEffect;
    [SerializeField]
    private HealthBar healthBar;
    [SerializeField]
    private Animator HealthUI;
    [SerializeField]
    protected EmoteEffect[] emoteEffects;

    protected Vector3 moveDirection = Vector3.zero;
    protected string headId = string.Empty;
    private Vector3 defaultLocalScale = Vector3.zero;

    protected Weapon.WeaponDescriptor currentWeaponDescriptor;
    protected Weapon.WeaponDescriptor lightDescriptor;
    protected Weapon.WeaponDescriptor mediumDescriptor;
    protected Weapon.WeaponDescriptor heavyDescriptor;

    List<int> smgAmmoPickupIds = new List<int>();
    List<int> shotgunAmmoPickupIds = new List<int>();
    List<int> rifleAmmoPickupIds = new List<int>();
    List<int> healthPickupIds = new List<int>();
    List<int> grenadePickupIds = new List<int>();
    private int crateId = -1;

    public E_NAV_GROUP navGroup = E_NAV_GROUP.HUMAN;

    /// <summary>
    /// 0 marks the mask as not yet looked up; UpdateVisRadius fills it on first use.
    /// </summary>
    private LayerMask visCastMask = 0;

    protected float navRadius = 0.6f;
    private Clothing.ClothingComboDescriptor headDescriptor;
    private Clothing.ClothingComboDescriptor faceDescriptor;
    private Clothing.ClothingComboDescriptor bodyDescriptor;
    private Clothing.ClothingComboDescriptor legsDescriptor;
    private Clothing.ClothingComboDescriptor feetDescriptor;
    private Clothing.ClothingComboDescriptor backpackDescriptor;
    private int heavyAmmoDropId = -1;
    private float xpMultiplier = 1f;

    [SerializeField]
    private AudioSource zoneDamageSource;
    [SerializeField]
    private ParticleSystem zoneDamage0;
    [SerializeField]
    private ParticleSystem zoneDamage1;
    [SerializeField]
    private ParticleSystem zoneDamage2;
    [SerializeField]
    private AudioSource zoneAudio;

    protected float range = 10f;
    [HideInInspector]
    public bool isVisible;

    private int smgBonusCapacity;
    private int shotgunBonusCapacity;
    private int rifleBonusCapacity;
    public bool hasSpawned;
    public bool isDead;
    protected int healthPacks;
    protected int grenades;
    [HideInInspector]
    public Vector3 nextSpawnPosition = Vector3.zero;
    private Quaternion spawnRotation = Quaternion.identity;

    protected float damageResistance;

    private Vector3 lastHitDirection = Vector3.zero;
    private int lastReportedHittingPlayerId = -1;
    private float baseFov;

    protected Body body;
    protected Weapon weapon;
    protected Head head;
    public static NetworkedPlayer myPlayer;
    public static Clothing.ClothingComboDescriptor[] myClothingDescriptors;
    public static Weapon.WeaponDescriptor[] myGunDescriptors;

    List<NetworkedPlayer> teammates = new List<NetworkedPlayer>();

    private CratePickup crate;

    public Vector3 moveVelocity;

    /// <summary>
    /// Default spawn marker placed 1000 m straight up.
    /// </summary>
    private Vector3 shownSpawn = Vector3.up * 1000;
    protected float dmgFalloff = 0.2f;

    [SerializeField]
    private GameObject aimLine;
    /// <summary>
    /// Static, so one observer is shared by all players; SetObserver moves roof trigger state from
    /// the old observer to the new one.
    /// </summary>
    public static NetworkedPlayer observerPlayer;
    public static Transform observerTransform;
    [HideInInspector]
    public WorldDinosaur currentDino;

    [SerializeField]
    private Material aimVisualMat;
    private float lastAimVisualAlpha = -1f;
    private float lastAimVisualAutoAim = -1f;
    protected float lastAim;
    /// <summary>
    /// Constant in seconds.
    /// </summary>
    protected const float aimSmoothTime = 0.5f;
    private EmoteEffect emoteEffect;
    private Vector3 delayedFire = Vector3.zero;
    protected float lastUpdate;

    private float visRadius;
    private float visRadiusTarget;
    /// <summary>
    /// Radius that visRadius eases toward while the player is seen inside a VisVolume; SqrVisRadius
    /// then gives 0.0625.
    /// </summary>
    private const float fullVisRadius = 0.25f;
    private float nextVisCast;
    /// <summary>
    /// Seconds between raycasts in UpdateVisRadius; the easing itself still runs every frame.
    /// </summary>
    private const float visCastPeriod = .1f;
    private Vector3 visCastVector;

    /// <summary>
    /// True once AssignTeam has set any id from 0 upward.
    /// </summary>
    public bool HasTeam() {
        return teamId >= 0;
    }

    /// <summary>
    /// Runs on every client that receives it. AI players are also moved next to a human teammate,
    /// and on the local human's copy the shared myTeam is updated as well.
    /// </summary>
    [PunRPC]
    protected void AssignTeam(int teamId) {
        Util.LogErrorFormat("Assigning {0} to team {1}", name, teamId);
        this.teamId = teamId;
        if(this is AIPlayer) {
            MatchManager.Instance().PlaceAINearHumanTeammate(this);
        }
        if(this == myPlayer) {
            myTeam = teamId;
        }
    }

    public float SqrVisRadius() {
        return visRadius * visRadius;
    }

    /// <summary>
    /// Every 0.1 s, casts a ray from the main camera to a point 1 m above this player against the
    /// VisVolume layer, trigger colliders included. A hit while alive sets the target to 0.25,
    /// anything else to 0. The radius then eases toward the target each frame with factor 3 *
    /// deltaTime, so at 60 fps it moves 5% of the gap per frame, and the first step from 0 reaches
    /// 0.0125.
    /// </summary>
    private void UpdateVisRadius() {
        // Without a main camera there is nothing to cast from, so both the target and the radius
        // stay unchanged.
        if(Camera.main == null) {
            return;
        }
        if(visCastMask == 0) {
            visCastMask = 1 << LayerMask.NameToLayer("VisVolume");
        }

        if(Time.time >= nextVisCast) {
            // Kept in a field so that the direction and the length of the same vector both drive
            // the raycast.
            visCastVector = transform.position + Vector3.up - Camera.main.transform.position;
            if(IsAlive() && Physics.Raycast(Camera.main.transform.position, visCastVector.normalized, visCastVector.magnitude, visCastMask, QueryTriggerInteraction.Collide)) {
                visRadiusTarget = fullVisRadius;
            } else {
                visRadiusTarget = 0f;
            }
            nextVisCast = Time.time + visCastPeriod;
        }

        if(visRadius != visRadiusTarget) {
            visRadius = Mathf.Lerp(visRadius, visRadiusTarget, 3 * Time.deltaTime);
        }
    }

    /// <summary>
    /// Switches nav group, nav radius and hitbox radius between the dinosaur's prefab values and
    /// the human defaults (0.6 nav, 0.63 hitbox), then reshapes the aim indicator to match.
    /// Mounting clears the UI comparisons, but only for the local human.
    /// </summary>
    protected void SetDino(WorldDinosaur dino) {
        currentDino = dino;
        if(dino != null) {
            if(this == myPlayer) { UIManager.Instance().ClearAllComparisons(); }
            SetNavGroup(dino.basePrefab.navGroup);
            SetNavRadius(dino.basePrefab.navRadius);
            SetHitboxRadius(dino.basePrefab.hitboxRadius);
        } else {
            SetNavGroup(E_NAV_GROUP.HUMAN);
            SetNavRadius(0.6f);
            SetHitboxRadius(0.63f);
        }
        ConfigureAimVisual();
    }

    /// <summary>
    /// Both the world dinosaur and its base object must be set; currentDino alone is not enough.
    /// </summary>
    public bool IsOnDino() {
        return currentDino != null && baseDinoObj != null;
    }

    protected float NavRadius() {
        return navRadius;
    }

    [HideInInspector]
    public BaseDinosaur baseDinoObj;
    public bool _emoting;
    protected bool _mounting;
    private float lastLocked;
    protected CapsuleCollider _capsuleCollider;
    protected CapsuleCollider capsuleCollider {
        get {
            if(_capsuleCollider == null) {
                _capsuleCollider = GetComponent<CapsuleCollider>();
            }
            return _capsuleCollider;
        }
    }

    protected void SetHitboxRadius(float radius) {
        capsuleCollider.radius = radius;
    }

    /// <summary>
    /// Keeps the NavMeshObstacle, the navRadius field and the shared radii table in step;
    /// UpdateRadius skips the table for the local human.
    /// </summary>
    protected virtual void SetNavRadius(float radius) {
        GetComponent<NavMeshObstacle>().radius = radius;
        navRadius = radius;
        UpdateRadius(radius);
    }

    protected virtual void SetNavGroup(E_NAV_GROUP grp) {
        navGroup = grp;
    }

    /// <summary>
    /// While riding, the dinosaur's movement multiplier replaces the player's own speedMultiplier
    /// entirely instead of scaling it.
    /// </summary>
    protected float SpeedMultiplier() {
        if(baseDinoObj != null) {
            return baseDinoObj.movementMultiplier;
        } else {
            return speedMultiplier;
        }
    }

    /// <summary>
    /// Roof triggers react to the observer, so a switch replays trigger events by hand. A sphere
    /// with the capsule's radius is cast from 5 m above the player 10 m downward, which covers
    /// roofs within 5 m above or below. Each RoofTrigger found gets OnTriggerExit for the old
    /// observer and OnTriggerEnter for the new one.
    /// </summary>
    public static void SetObserver(NetworkedPlayer np) {
        if(observerPlayer != null) {
            CapsuleCollider oldCollider = observerPlayer.GetComponent<CapsuleCollider>();
            RaycastHit[] hits = Physics.SphereCastAll(oldCollider.transform.position + Vector3.up * 5f, oldCollider.radius, Vector3.down, 10f, 1 << LayerMask.NameToLayer("RoofTrigger"), QueryTriggerInteraction.Collide);
            foreach(RaycastHit hit in hits) {
                RoofTrigger rt = hit.collider.GetComponent<RoofTrigger>();
                if(rt != null) {
                    rt.OnTriggerExit(oldCollider);
                }
            }
        }
        // Passing null only exits the old observer's roofs; observerPlayer and observerTransform
        // keep their old values.
        if(np == null) {
            return;
        }
        observerPlayer = np;
        observerTransform = np.transform;
        CapsuleCollider newCollider = np.GetComponent<CapsuleCollider>();
        RaycastHit[] newHits = Physics.SphereCastAll(newCollider.transform.position + Vector3.up * 5f, newCollider.radius, Vector3.down, 10f, 1 << LayerMask.NameToLayer("RoofTrigger"), QueryTriggerInteraction.Collide);
        foreach(RaycastHit newHit in newHits) {
            RoofTrigger rt = newHit.collider.GetComponent<RoofTrigger>();
            if(rt != null) {
                rt.OnTriggerEnter(newCollider);
            }
        }
    }

    public static bool TryGetFromPhotonView(PhotonView view, out NetworkedPlayer player) {
        return photonViewDictionary.TryGetValue(view, out player);
    }

    /// <summary>
    /// The local human is never entered in radii, so that table only ever holds other players.
    /// </summary>
    protected void UpdateRadius(float radius) {
        if(this != myPlayer) {
            radii[this] = radius;
        }
    }

    protected void RegisterColliders() { // Here we differentiate between Players and this case of AI players
        ColliderDictionaryManager cdm = ColliderDictionaryManager.Instance;
        // Every child collider, inactive ones included, is mapped to this player, and AI players
        // are mapped under AIPlayer as well, so a hit collider can be resolved to either type.
        foreach(Collider c in colliders) {
            cdm.Register<NetworkedPlayer>(c, this);
            if(this is AIPlayer)
                cdm.Register<AIPlayer>(c, (AIPlayer)this);
        }
        // The ContainsKey check keeps a second call from throwing on a duplicate key.
        if(this != myPlayer && !radii.ContainsKey(this)) {
            radii.Add(this, NavRadius());
        }
    }

    protected void DeregisterColliders() {
        ColliderDictionaryManager cdm = ColliderDictionaryManager.Instance;
        foreach(Collider c in colliders) {
            // In the editor, a missing manager or an already destroyed collider is skipped instead
            // of being dereferenced; outside the editor there is no such skip.
            if(Application.isEditor && (cdm == null || c == null)) { continue; }
            cdm.Deregister<NetworkedPlayer>(c);
            if(this is AIPlayer)
                cdm.Deregister<AIPlayer>(c);
        }
        // Also removes any radius that SetNavRadius or RegisterColliders left for this player.
        radii.Remove(this);
    }

    /// <summary>
    /// Updates both the static copy and myPlayer's own field, then lets MatchManager tell the AIs
    /// where the local human will appear. Needs myPlayer to be set.
    /// </summary>
    public static void SetMySpawnPosition(Vector3 pos) {
        mySpawnPosition = pos;
        myPlayer.nextSpawnPosition = pos;
        MatchManager.Instance().InformAIsOfSpawnChange(myPlayer);
    }

    public void SetSpawnPosition(Vector3 pos) {
        nextSpawnPosition = pos;
    }

    private Collider[] _colliders;
    /// <summary>
    /// Collected once on first access and cached; colliders added later are not in the array.
    /// </summary>
    public Collider[] colliders {
        get {
            if(_colliders == null) {
                _colliders = GetComponentsInChildren<Collider>(true);
            }
            return _colliders;
        }
    }

    private static Vector3 mySpawnPosition = Vector3.zero;


    /// <summary>
    /// Resources path that PhotonNetwork.Instantiate loads the prefab from.
    /// </summary>
    private const string prefabPath = "Prefabs/NetworkedPlayer";

    private GameObject aimVisual;
    private MeshFilter aimVisualMeshFilter;
    private float aimVisualAlpha;
    private float aimVisualAutoAim;

    /// <summary>
    /// Half-width of the single-shot aim strip in metres; spread weapons use twice this.
    /// </summary>
    const float shootAimWidth = 0.2f;
    const float shootAimLength = 6;

    /// <summary>
    /// Instantiates the player 100 m below the origin, out of view until it spawns, and marks its
    /// fire effect as authoritative. SetUpPlayer goes out AllBuffered, so clients joining later
    /// also run it, and SendOutgoingCommands flushes it at once. The local copy becomes myPlayer
    /// and the observer, its static descriptor caches are cleared, and the master client is asked
    /// for its crate and drops.
    /// </summary>
    public static NetworkedPlayer Create() {
        GameObject newPlayerObject = PhotonNetwork.Instantiate(
                    prefabPath,
                    new Vector3(0, -100, 0),
                    Quaternion.identity,
                    0);
        NetworkedPlayer nPlayer = newPlayerObject.GetComponent<NetworkedPlayer>();
        nPlayer.hasSpawned = false;
        nPlayer.isDead = false;

        nPlayer.fireEffect.isAuthority = true;

        if(nPlayer.photonView.isMine) {
            myPlayer = nPlayer;
            VisibilityController.SetMainPlayer(nPlayer);
            nPlayer.CreateAimVisual();
        }

        PlayerSetupInfo setupInfo = new PlayerSetupInfo();
        setupInfo.headId = Head.SelectedHeadId();
        setupInfo.emoteType = GameController.selectedEmoteType;
        setupInfo.name = string.Empty;
        string setupInfoJson = JsonUtility.ToJson(setupInfo);

        nPlayer.photonView.RPC("SetUpPlayer", PhotonTargets.AllBuffered, setupInfoJson, false);

        PhotonNetwork.SendOutgoingCommands();

        PlayerIndicators.myPlayer = nPlayer;

        myClothingDescriptors = null;
        myGunDescriptors = null;

        SetObserver(nPlayer);

        // A stored, non-empty StartBonusDescriptor is sent to the master client as a bonus gun
        // request, and GuaranteeBonusGun follows it up.
        bool bgPresent = PlayerPrefs.HasKey("StartBonusDescriptor");
        if(bgPresent) {
            string data = PlayerPrefs.GetString("StartBonusDescriptor");
            if(!string.IsNullOrEmpty(data)) {
                Arena.Current().photonView.RPC("GiveBonusGun", PhotonTargets.MasterClient, data, nPlayer.photonView.viewID);
                nPlayer.StartCoroutine(nPlayer.GuaranteeBonusGun());
            }
        }
        nPlayer.MakeDrops();

        return nPlayer;
    }

    /// <summary>
    /// Builds a flat unit quad 0.8 m above the player that faces up: x from -1 to 1, z from 0 to 1,
    /// UVs over 0 to 1. The mesh is new for each player, so ConfigureAimVisual can overwrite its
    /// vertices without affecting other players. Only Create calls this, so only the local copy has
    /// an aim visual.
    /// </summary>
    private void CreateAimVisual() {
        aimVisual = new GameObject("AimVisual", typeof(MeshFilter), typeof(MeshRenderer));
        aimVisual.transform.parent = transform;
        aimVisual.transform.localPosition = Vector3.up * 0.8f;
        aimVisual.transform.localScale = Vector3.one;
        aimVisual.transform.localRotation = Quaternion.identity;
        aimVisualMeshFilter = aimVisual.GetComponent<MeshFilter>();
        Mesh m = new Mesh();
        m.vertices = new Vector3[] {
            Vector3.left,
            Vector3.left + Vector3.forward,
            Vector3.right + Vector3.forward,
            Vector3.right };
        m.normals = new Vector3[] {
            Vector3.up,
            Vector3.up,
            Vector3.up,
            Vector3.up };
        m.uv = new Vector2[] {
            Vector3.zero,
            Vector3.up,
            Vector3.right + Vector3.up,
            Vector3.right };
        m.triangles = new int[] {
            0,1,2,
            0,2,3 };
        aimVisualMeshFilter.sharedMesh = m;
        aimVisual.GetComponent<MeshRenderer>().sharedMaterial = aimVisualMat;
        Util.MaximizeBoundsForAR(aimVisual);
    }

    /// <summary>
    /// Reshapes the quad into a trapezoid in the player's local space, keeping the corner order
    /// close0, far0, far1, close1 so the two triangles keep their winding. Does nothing before
    /// CreateAimVisual has run, or when there is neither a dinosaur nor a weapon.
    /// </summary>
    private void ConfigureAimVisual() {
        if(aimVisual == null || aimVisualMeshFilter == null) {
            return;
        }
        // Dinosaur attack zone starting 1 m ahead. With closeBreadth 1, farBreadth 3 and reach 2,
        // the corners are (±0.5, 0, 1) and (±1.5, 0, 3).
        if(IsOnDino()) {
            float reach = baseDinoObj.attackReach;
            float closeBreadth = baseDinoObj.attackCloseBreadth;
            float farBreadth = baseDinoObj.attackFarBreadth;
            Vector3 offset = Vector3.forward;

            Vector3 close0 = offset - Vector3.right * closeBreadth / 2;
            Vector3 close1 = offset + Vector3.right * closeBreadth / 2;
            Vector3 far0 = offset + Vector3.forward * reach - Vector3.right * farBreadth / 2;
            Vector3 far1 = offset + Vector3.forward * reach + Vector3.right * farBreadth / 2;

            aimVisualMeshFilter.sharedMesh.vertices = new Vector3[] {
            close0,
            far0,
            far1,
            close1 };
        } else if(currentWeaponDescriptor != null) {
            // Melee weapons use the same trapezoid as a dinosaur but start only 0.5 m ahead.
            if(currentWeaponDescriptor.type == Weapon.Type.MELEE) {
                float reach = currentWeaponDescriptor._actualMeleeReach;
                float closeBreadth = currentWeaponDescriptor._actualMeleeCloseBreadth;
                float farBreadth = currentWeaponDescriptor._actualMeleeFarBreadth;

                Vector3 offset = Vector3.forward * 0.5f;

                Vector3 close0 = offset - Vector3.right * closeBreadth / 2;
                Vector3 close1 = offset + Vector3.right * closeBreadth / 2;
                Vector3 far0 = offset + Vector3.forward * reach - Vector3.right * farBreadth / 2;
                Vector3 far1 = offset + Vector3.forward * reach + Vector3.right * farBreadth / 2;

                aimVisualMeshFilter.sharedMesh.vertices = new Vector3[] {
                    close0,
                    far0,
                    far1,
                    close1 };
            } else if(currentWeaponDescriptor.spreadShots > 1 || (currentWeaponDescriptor.bursts > 1 && currentWeaponDescriptor.projectileType != E_EFFECTTYPE.PROJECTILE_LASERSHORT)) {
                Vector3 offset = Vector3.forward * 1f + Vector3.right * 0.4f;

                Vector3 close0 = offset - Vector3.right * shootAimWidth * 2;
                Vector3 close1 = offset + Vector3.right * shootAimWidth * 2;
                Vector3 far0 = offset + Quaternion.Euler(0, -currentWeaponDescriptor._actualAngle, 0) * Vector3.forward * shootAimLength - Vector3.right * shootAimWidth * 2;
                Vector3 far1 = offset + Quaternion.Euler(0, currentWeaponDescriptor._actualAngle, 0) * Vector3.forward * shootAimLength + Vector3.right * shootAimWidth * 2;

                aimVisualMeshFilter.sharedMesh.vertices = new Vector3[] {
                    close0,
                    far0,
                    far1,
                    close1 };
            } else {
                Vector3 offset = Vector3.forward * 1f + Vector3.right * 0.4f;

                Vector3 close0 = offset - Vector3.right * shootAimWidth;
                Vector3 close1 = offset + Vector3.right * shootAimWidth;
                Vector3 far0 = offset + Vector3.forward * shootAimLength - Vector3.right * shootAimWidth;
                Vector3 far1 = offset + Vector3.forward * shootAimLength + Vector3.right * shootAimWidth;

                aimVisualMeshFilter.sharedMesh.vertices = new Vector3[] {
                    close0,
                    far0,
                    far1,
                    close1 };
            }
        }
    }

    /// <summary>
    /// Set by GuaranteeBonusGun once it has sent its GrantBonusGun request.
    /// </summary>
    bool receivedBonusGun = false;

    /// <summary>
    /// Goes on only while this client is master client. It then polls every frame until
    /// NetworkController's PhotonView can be fetched, ignoring any exception from the lookup. If
    /// this player's view id is not in roundTwoProcessIds, or is in the AI shooter list,
    /// GrantBonusGun is sent to the master client. Otherwise, if the local human is listed and has
    /// no bonus gun yet, CheckForBonusGunError is sent.
    /// </summary>
    IEnumerator GuaranteeBonusGun() {
        yield return new WaitUntil(() => PhotonNetwork.isMasterClient);
        PhotonView nView = null;
        while(nView == null) {
            try {
                nView = PhotonView.Get(NetworkController.instance);
            } catch(System.Exception e) {
            }
            yield return null;
        }
        yield return 3;
        int[] ids = Arena.Current().roundTwoProcessIds;
        int[] aiIds = Arena.Current().roundTwoAIShootesrIds;
        // Missing id lists count as empty, so Contains can be called safely below.
        if(ids == null) {
            ids = new int[0];
        }
        if(aiIds == null) {
            aiIds = new int[0];
        }
        if(!ids.Contains(photonView.viewID) || aiIds.Contains(photonView.viewID)) {
            yield return new WaitUntil(() => !receivedBonusGun);
            receivedBonusGun = true;
            nView.RPC("GrantBonusGun", PhotonTargets.MasterClient, photonView.viewID);
            yield return new WaitUntil(() => receivedBonusGun);
        } else {
            if(ids.Contains(myPlayer.photonView.viewID) && !myPlayer.receivedBonusGun) {
                nView.RPC("CheckForBonusGunError", PhotonTargets.MasterClient, myPlayer.photonView.viewID);
            }
        }
    }

    int healthDropId = -1;
    int lightAmmoDropId = -1;
    int mediumAmmoDropId = -1;

    /// <summary>
    /// Two separate requests to the master client; the replies arrive through the RegisterCrate and
    /// RegisterDrops RPCs.
    /// </summary>
    public void MakeDrops() {
        Arena.Current().photonView.RPC("MakeCrate", PhotonTargets.MasterClient, photonView.viewID);
        Arena.Current().photonView.RPC("MakeDrops", PhotonTargets.MasterClient, photonView.viewID);
    }

    [PunRPC]
    protected void RegisterDrops(int healthId, int lightId, int mediumId, int heavyId) {
        this.healthDropId = healthId;
        this.lightAmmoDropId = lightId;
        this.mediumAmmoDropId = mediumId;
        this.heavyAmmoDropId = heavyId;
    }

    /// <summary>
    /// Stores the id even when the crate's view cannot be found yet, so Crate() can retry the
    /// lookup later.
    /// </summary>
    [PunRPC]
    protected void RegisterCrate(int crateId) {
        this.crateId = crateId;
        PhotonView crateView = PhotonView.Find(crateId);
        if(crateView != null) {
            CratePickup _crate = crateView.GetComponent<CratePickup>();
            if(_crate != null) {
                crate = _crate;
            }
        }
    }

    /// <summary>
    /// Returns the cached crate, or looks it up again by crateId while it is still unresolved;
    /// returns null if crateId is -1 or the view or component is missing.
    /// </summary>
    protected CratePickup Crate() {
        if(crate != null) { return crate; }
        if(crateId != -1) {
            PhotonView crateView = PhotonView.Find(crateId);
            if(crateView != null) {
                CratePickup _crate = crateView.GetComponent<CratePickup>();
                if(_crate != null) {
                    crate = _crate;
                }
            }
        }
        return crate;
    }

    public string HeadId() {
        return headId;
    }

    public float XpMultiplier() {
        return xpMultiplier;
    }

    //Works for Humans and AIPlayers. Use differing code if you must.
    public int AiPhotonViewId() {
        // Start treats any negative value as meaning a human player.
        return (this is AIPlayer) ? (photonView.viewID) : (-1);
    }

    public bool IsAlive() {
        return hasSpawned && !isDead;
    }

    public bool IsFemale() {
        if(head == null) {
            head = GetComponentInChildren<Head>();
        }
        // Finds the head lazily and caches it; with no Head found the player counts as not female.
        return head != null && !head.male;
    }

    private TutorialManager tutorialManager;

    /// <summary>
    /// Runs on every client's copy. Each copy enters itself in the view-to-player table (at most
    /// once) and in MatchManager, and starts OrphanCheck. Only the owning copy of a human updates
    /// the health pack UI, sets the camera field of view and starts SpawnOrLeave.
    /// </summary>
    void Start()
    {
        if(!photonViewDictionary.ContainsKey(photonView)) {
            photonViewDictionary.Add(photonView, this);
        }
        MatchManager.Instance().AddNetworkedPlayer(this);

        StartCoroutine(OrphanCheck());

        tutorialManager = TutorialManager.Current();

        if(photonView.isMine) {
            if(AiPhotonViewId() < 0) {
                UIManager.Instance().UpdateHealthPacks(healthPacks, healthPackCapacity);
            }
            if(AiPhotonViewId() < 0) {
                // Maps screen aspect to a field of view between 35 (16:9) and 39 (4:3), clamped
                // outside that range. A 16:10 screen gives t = 0.4 and a field of view of 36.6.
                baseFov = Mathf.Lerp(35, 39, Mathf.InverseLerp(16f / 9f, 4f / 3f, Screen.width / (float)Screen.height));
                Camera.main.fieldOfView = baseFov;
            }

            if(AiPhotonViewId() < 0) {
                StartCoroutine(SpawnOrLeave());
            }
        }
        if(aimLine != null) {
            // Zero depth on z plus deactivation keep the aim line hidden until it is used.
            aimLine.transform.localScale = new Vector3(1, 1, 0);
            aimLine.gameObject.SetActive(false);
        }
    }

    private float aimSpeed = 15;

    /// <summary>
    /// A player that has already spawned and died is despawned for everyone through a buffered RPC.
    /// Otherwise it picks the next arena spawn point and stops there for the tutorial or a living
    /// player. If not, it drags the body toward a point 140 m under the spawn, halving the distance
    /// each frame until it is within about 0.32 m: 100 m away takes 9 frames. Then the buffered
    /// PrepareToSpawn is sent and the player's indicators and sphere collider are turned off.
    /// </summary>
    IEnumerator SpawnOrLeave() {
        if(hasSpawned && isDead) {
            photonView.RPC("Despawn", PhotonTargets.AllBuffered);
        } else {
            nextSpawnPosition = Arena.Current().GetNextSpawnPoint().position;
            PlayerIndicators.SetDefaultIndicatorsPosition(nextSpawnPosition);
            if(GameController.SelectedGameType == GameType.TUTORIAL || IsAlive()) {
                yield break;
            } else {
                Vector3 targetPos = nextSpawnPosition;
                targetPos.y = -140;
                while(Vector3.SqrMagnitude(transform.position - targetPos) > 0.1f) {
                    if(IsAlive()) { yield break; } //Edge case when we die in the moment between prepare and spawn when there's a delay.
                    transform.position = Vector3.Lerp(transform.position, targetPos, 0.5f);
                    yield return null;
                }
            }
            photonView.RPC("PrepareToSpawn", PhotonTargets.AllBuffered, nextSpawnPosition.x, nextSpawnPosition.y, nextSpawnPosition.z);
            sphereCollider.enabled = false;
            PlayerIndicators.SetSelfVisibility(false);
            PlayerIndicators.SetAimVisibility(false);
            PlayerIndicators.SetLaserVisibility(false);
            NetworkGUIManager.Instance().SetNextSpawnText();
        }
    }

    [PunRPC]
    protected void PingRequest() {
        if(photonView != null) {
            photonView.RPC("PingResponse", photonView.owner);
        }
    }

    [PunRPC]
    protected void PingResponse() {
        masterIsResponsive = true;
    }

    /// <summary>
    /// Cleared before each ping in OrphanCheck and set again by PingResponse.
    /// </summary>
    bool masterIsResponsive = false;
    /// <summary>
    /// Loops for the object's whole life; copies this client does not own only sleep in 3 s steps.
    /// The owner compares leader snapshots taken one full respawn cycle apart (respawnTime +
    /// timeBeforeRespawn + 3 s) and acts only when the leader stayed the same. A human leader with
    /// any non-zero ping gets a ping RPC and 3 s to answer. An AI leader whose view is found and
    /// whose player is dead counts as failed too. Either failure deactivates the zone and runs
    /// MatchManager's master-switch handling.
    /// </summary>
    IEnumerator OrphanCheck() {
        while(true) {
            if(!photonView.isMine) {
                yield return new WaitForSeconds(3);
            } else {
                PhotonPlayer leader_last = leaderPhotonPlayer_last;
                // This local variable hides the field and keeps the previous snapshot, so the
                // check at the later comparison tells whether the AI leader's id stayed the same
                // over the wait.
                int leaderAiPhotonViewId_last = this.leaderAiPhotonViewId_last;
                yield return new WaitForSeconds(ArenaUIController.Instance().respawnTime + 3 + ArenaUIController.Instance().timeBeforeRespawn);
                leaderPhotonPlayer_last = leaderPhotonPlayer;
                this.leaderAiPhotonViewId_last = leaderAiPhotonViewId;
                if(leader_last != leaderPhotonPlayer_last) {
                    continue;
                }
                if(leaderPhotonPlayer_last != null) {
                    if(leaderPhotonPlayer_last.isIdle) {
                        Debug.Log("That snuck in somehow?");
                    }
                    if(Mathf.Abs(leaderPhotonPlayer_last.ping) > 1e-13f) {
                        Debug.LogError("I should check the leader if I ever see this frame!");
                        photonView.RPC("PingRequest", leaderPhotonPlayer_last);
                        masterIsResponsive = false;
                        yield return new WaitForSeconds(3);
                        if(!masterIsResponsive) {
                            Debug.LogError("Master is irresponsive!");
                            ZoneController.Instance().DeactivateZone();
                            MatchManager.Instance().OnMasterClientSwitched(PhotonNetwork.masterClient);
                        }
                    }
                } else if(leaderAiPhotonViewId_last > -1) {
                    if(leaderAiPhotonViewId_last != this.leaderAiPhotonViewId_last) {
                        continue;
                    }
                    PhotonView leaderAiView = PhotonView.Find(leaderAiPhotonViewId_last);
                    if(leaderAiView == null) {
                        continue;
                    }
                    NetworkedPlayer leaderNp;
                    if(TryGetFromPhotonView(leaderAiView, out leaderNp)) {
                        if(leaderNp.isDead) {
                            Debug.LogError("AI master has died?");
                            ZoneController.Instance().DeactivateZone();
                            MatchManager.Instance().OnMasterClientSwitched(PhotonNetwork.masterClient);
                        }
                    }
                }
            }
        }
    }

    int masterClientsSwitched = 0;

    Job wideViewJob;

    /// <summary>
    /// Eases the main camera's field of view toward baseFov times multiplier, starting with a
    /// velocity of multiplier * 20. orthographicSize is set to the same number. The camera's first
    /// child is lerped toward height 20 on the master client and 10 elsewhere, keeping its z. The
    /// loop ends once Util.Travel reports under 0.1 left; it needs the main camera to have at least
    /// one child.
    /// </summary>
    IEnumerator ChangeCameraFov(float multiplier) {
        Camera c = Camera.main;
        float targetY = PhotonNetwork.isMasterClient ? 20 : 10;
        float fovVelocity = multiplier * 20;
        float targetFov = baseFov * multiplier;
        float travel = Util.Travel(now: c.fieldOfView, target: targetFov, ref fovVelocity, tau: 20f, tauCutoff: 0.2f);
        while(travel > 0.1f) {
            c.fieldOfView = Util.EaseToward(
                now: c.fieldOfView,
                target: targetFov,
                ref fovVelocity,
                sharpness: 0.5f,
                maxSpeed: 20);
            c.orthographicSize = c.fieldOfView;

            Vector3 a = c.transform.GetChild(0).localPosition;
            Vector3 b = new Vector3(0, targetY, a.z);
            float tweenMult = 10f;
            c.transform.GetChild(0).localPosition = Vector3.Lerp(a, b, tweenMult * Time.deltaTime);
            yield return null;
            travel = Util.Travel(now: c.fieldOfView, target: targetFov, ref fovVelocity, tau: 20f, tauCutoff: 0.2f);
        }
    }

    protected const float arDamageMultiplier = 1f;

    private bool _lunging = false;
    private float lastHitReportTime;
    private float nextHurtSound;
    float lastStateChange;
    private Vector3 oneOff_origin;
    private Vector3 oneOff_direction;
    private int numOneOffBursts;
    private int numFailedOneOffAttacks;

    private Vector3 syncedPosition;
    protected Quaternion syncedBodyRotation;
    private bool isInitialized;
    private Vector3 lastSpawnPosition;
    private int newTeamId;
    private bool reportedTeamOfThree;
    private bool triedRegisterAsMyTeammate;
    private AnimationState animationState;
    protected Vector3 lastPos;
    protected Vector3 targetLegDirection;
    protected float avgDmg;
    private int newX;
    private int newZ;
    private int oldX;
    private int oldZ;
    private const float footstepDivisor = 0.3f;
    private float nextFootstepTime;
    private const float footstepPeriod = 0.8f;
    private const float footstepPeriod_offScreen = 2f;
    private float nextPlayAreaProcess;
    private float zoneDamageVolumeTarget;
    private const float zoneDamageCheckPeriod_me = 0.5f;
    private const float zoneDamageCheckPeriod_them = 1f;
    private float zoneDamageCheckPeriod;
    private bool isOutOfZone;
    private bool wasOutOfZone;
    private float zoneAudioTargetVolume;
    private Transform rightArmTransform;
    [HideInInspector]
    public bool aimingUp;
    private int aimUpMask;
    private bool isHidden;
    protected Animator _animator;
    protected float nextFire;
    protected const double inputDelay = 0.2;
    protected const double tickRate = 0.1;
    private NavMeshHit navMeshHit0;
    private NavMeshHit navMeshHit1;
    private float intendedDist;
    private const float cheatDist = 1f;
    private NetworkedPlayer aimAssistTarget;
    private const float aimAssistPeriod = 0.1f;
    private float nextAimAssist;
    private int numAimAssistTargets;
    private Vector3 aimAssistMe;
    private Vector3 aimAssistThem;
    protected float stunEndTime;
    private const float stunTime = 1f;
    private const float aimAssistAngle = 20f;
    private float lastTimeMounting;
    private Vector3 radiusDelta;
    private Quaternion lastBodyRotation;
    private Quaternion _autoAimRotation;
    private Vector3 _aaOffset;
    private float syncDisparity;
    private float syncMovementSpeed;
    private Vector3 lastSyncedMovementPosition;
    private const float maxCameraOffset = 3f;
    [SerializeField]
    private Animator teammateMarkerAnimator;
    protected int lastArea = -1;
    private Collider[] aimAssistTargets = new Collider[20];
    private RaycastHit[] aimAssistHits = new RaycastHit[20];
    private int selectedEmote = -1;
    private bool skipHoldAngle = true;
    private Vector3 moveOffset = Vector3.zero;
    private Vector3 attackOffset = Vector3.zero;
    private Vector3[] dismountAttemptPositions = new Vector3[3];
    protected Quaternion bodyRotation = Quaternion.identity;
    private Collider[] ammoColliders = new Collider[6];
    private List<AmmoPickup> grabbedAmmoPickups = new List<AmmoPickup>();
    private List<WorldDinosaur> proximalDinos = new List<WorldDinosaur>();
    private Dictionary<Clothing.Type, List<ClothingPickup>> proximalClothingPickups = new Dictionary<Clothing.Type, List<ClothingPickup>>();
    private Dictionary<Weapon.Type, List<WeaponPickup>> proximalWeaponPickups = new Dictionary<Weapon.Type, List<WeaponPickup>>();
    private List<HealthPickup> proximalHealthPickups = new List<HealthPickup>();

    // The lunge's reach and flat direction, set as it starts (DoLunge).
    private float meleeRange;
    private Vector3 shootAim;

    /// <summary>The rotation toward a target, and the flat direction to it.</summary>
    Quaternion AutoAimRotation(NetworkedPlayer target, out Vector2 direction) {
        Vector3 d = target.transform.position - transform.position;
        d.y = 0f;
        direction = new Vector2(d.x, d.z).normalized;
        return d == Vector3.zero ? transform.rotation : Quaternion.LookRotation(d);
    }

    /// <summary>The crate made for this player is named after it once it is set up.</summary>
    IEnumerator WaitThenGiveName(CratePickup crate) {
        // Waits one frame before renaming; a crate destroyed in that frame is skipped.
        yield return null;
        if(crate != null) {
            crate.name = name + " (crate)";
        }
    }

    /// <summary>The camera follows a random player still alive.</summary>
    void SpectateRandomPlayer() {
        // The list holds every player registered with MatchManager except this one, in shuffled
        // order, and UIManager.Spectate gets the whole list.
        List<NetworkedPlayer> others = MatchManager.Instance().NetworkedPlayers().Where(p => p != this).ToList();
        Util.Shuffle(others);
        UIManager.Instance().Spectate(others);
    }

    /// <summary>A player that was already dead leaves the match for everyone.</summary>
    [PunRPC]
    protected void Despawn() {
        // Runs on every client through the buffered RPC from SpawnOrLeave. Deregistering also
        // drops this player's entry from the radii table.
        Hide();
        DeregisterColliders();
        // The null check lets the RPC run when no MatchManager instance exists.
        if(MatchManager.Instance() != null) {
            MatchManager.Instance().RemoveNetworkedPlayer(this);
        }
    }

    /// <summary>Where this player will spawn; the local human spawns there (DoSpawn).</summary>
    [PunRPC]
    protected void PrepareToSpawn(float x, float y, float z) {
        // Only the local human's copy goes through SetMySpawnPosition, which also updates the
        // static spawn and notifies the AIs; other copies just store the position.
        if(this == myPlayer) {
            SetMySpawnPosition(new Vector3(x, y, z));
        } else {
            SetSpawnPosition(new Vector3(x, y, z));
        }
    }
}
