/*
 * A networked ammo pickup built on WorldPickup and Photon. The master client takes one from
 * PickupPool through Create and broadcasts a SetUp RPC with the ammo type and amount. Every client
 * applies that RPC by showing the matching model and registering the pickup with the arena. Pickup
 * and crating are decided on the master client. Update reacts only to changes in hidden or crated
 * state by showing, hiding or snapping to the synced pose. The owner re-sends the setup to players
 * who join late, and can choose a random type for a pickup that was never set up.
 */
using UnityEngine;
using UnityEngine.UI;

public class AmmoPickup : WorldPickup
{
	[SerializeField]
	private GameObject smgAmmo;
	[SerializeField]
	private GameObject shotgunAmmo;
	[SerializeField]
	private GameObject rifleAmmo;

    [HideInInspector]
    public Weapon.Type ammoType;
    [HideInInspector]
    public int ammoAmount;

    private bool isCrated;
    private bool wasCrated;

    protected override void Awake()
    {
        // All three models start hidden until SetUp picks one.
        smgAmmo.gameObject.SetActive(false);
        shotgunAmmo.gameObject.SetActive(false);
        rifleAmmo.gameObject.SetActive(false);
    }

    public static AmmoPickup Create(Weapon.Type forGunType, bool less = false)
	{
        // Non-master clients get null.
        if (!PhotonNetwork.isMasterClient) return null;
		AmmoPickup ammoClone = PickupPool.Instance.NewAmmoPickup();
		if (ammoClone != null)
		{
			// The amount is half of AmmoAmount by integer division: LIGHT gives 25, MEDIUM 10,
			// HEAVY 15.
			ammoClone.photonView.RPC("SetUp", PhotonTargets.All, new object[] { (int)forGunType, AmmoAmount(forGunType) / 2 });
			ammoClone.isHidden = false;
		}
		return ammoClone;
	}

    public static int AmmoAmount(Weapon.Type forGunType)
    {
        switch (forGunType)
        {
        // These are full amounts per type; any other type falls through to 0.
        case Weapon.Type.LIGHT: return 50;
        case Weapon.Type.MEDIUM: return 20;
        case Weapon.Type.HEAVY: return 30;
        }
        return 0;
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        // Let the new player know what item this pickup is
        if (photonView.isMine)
        {
            if (isSetUp)
            {
                // Sent only to the joining player, using the values already applied, so the other
                // clients are not set up again.
                photonView.RPC("SetUp", newPlayer, new object[] { (int)ammoType, ammoAmount });
            }
            else if (ServerSideSettings.CurrentSettings().lootSetupRecovery_onJoin && !isSetUp)
            {
                Weapon.Type forGunType = Util.WeightedChoice(new float[] { 1f, 1f, 1f }, new Weapon.Type[] { Weapon.Type.LIGHT, Weapon.Type.MEDIUM, Weapon.Type.HEAVY });
                // The recovery path broadcasts to all with the full, unhalved amount and an
                // equally weighted random type.
                photonView.RPC("SetUp", PhotonTargets.All, new object[] { (int)forGunType, AmmoAmount(forGunType) });
            }
        }
    }

    [PunRPC]
	public void SetUp(int type, int amount)
	{
		ammoType = (Weapon.Type)type;
		ammoAmount = amount;
        smgAmmo.gameObject.SetActive(false);
        shotgunAmmo.gameObject.SetActive(false);
        rifleAmmo.gameObject.SetActive(false);
        switch (ammoType)
        {
        case Weapon.Type.LIGHT:
            smgAmmo.gameObject.SetActive(true);
            break;
        case Weapon.Type.MEDIUM:
            shotgunAmmo.gameObject.SetActive(true);
            break;
        case Weapon.Type.HEAVY:
            rifleAmmo.gameObject.SetActive(true);
            break;
        }
        // Re-hides the pickup in case it was hidden before SetUp switched a model on.
        if (isHidden) Hide();
        Arena.Current().RegisterAmmoPickup(this);
		// OnPhotonPlayerConnected and RecoverSetup check this flag to choose between re-sending
		// and recovering.
		isSetUp = true;
        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>())
        {
            mr.sharedMaterial = PrefabFactory.Instance.ItemMaterial(mr.sharedMaterial);
        }
        DisableShadows();
        MaximizeBoundsForAR();
    }

	[PunRPC]
	private void PickUp(int pickerId)
	{
        // The isHidden guard below stops a second request from granting the same ammo twice.
        // GiveAmmo goes to all clients with the type, amount, position and this view's id.
        if (!PhotonNetwork.isMasterClient) return;
		if (isHidden) return;
		PhotonView pickerView = PhotonView.Find(pickerId);
		if (pickerView != null)
		{
			NetworkedPlayer picker;
			if (NetworkedPlayer.TryGetFromPhotonView(pickerView, out picker))
			{
				if (picker != null)
				{
					picker.photonView.RPC("GiveAmmo", PhotonTargets.All, new object[] {(int)ammoType, ammoAmount, transform.position, photonView.viewID});
					isHidden = true;
                    Uncrate();
				}
			}
		}
	}

	public void Crate(int crateId, Vector3 position)
	{
        if (!PhotonNetwork.isMasterClient) return;
        PhotonView crateView = PhotonView.Find(crateId);
        if (crateView != null)
        {
            CratePickup cp = crateView.GetComponent<CratePickup>();
            if (cp != null)
            {
                // Scatters the pickup by up to 0.25 on x and z around the crate position, so
                // several items in one crate don't overlap exactly. Storing crateId makes Update
                // treat it as crated.
                syncedPosition = position + Vector3.right * UnityEngine.Random.Range(-0.25f, 0.25f) + Vector3.forward * UnityEngine.Random.Range(-0.25f, 0.25f);
                syncedRotation = Quaternion.identity;
                transform.position = syncedPosition;
                transform.rotation = syncedRotation;
                isHidden = false;
                this.crateId = crateId;
            }
        }
    }

    protected override void Update()
    {
        // A crateId of -1 means not crated.
        isCrated = !(crateId == -1);
        if (isHidden != wasHidden || isCrated != wasCrated)
        {
            if (isHidden) Hide();
            else
            {
                if (!isCrated) Show();
                else
                {
                    // A crated item hides its visuals but moves its trigger back into place, so it
                    // can still be picked up.
                    Hide();
                    pickupTrigger.Enable();
                }
                // Snaps to the synced pose each time the pickup becomes visible or crated.
                transform.position = syncedPosition;
                transform.rotation = syncedRotation;
            }
            wasHidden = isHidden;
            wasCrated = isCrated;
        }

        if (PhotonNetwork.isMasterClient)
        {
            // On the master client, anything that falls below -100 is hidden.
            if (transform.position.y < -100f) isHidden = true;
        }
    }

    public override void RecoverSetup()
    {
        if (photonView.isMine)
        {
            if (!isSetUp)
            {
                Weapon.Type forGunType = Util.WeightedChoice(new float[] { 1f, 1f, 1f }, new Weapon.Type[] { Weapon.Type.LIGHT, Weapon.Type.MEDIUM, Weapon.Type.HEAVY });
                photonView.RPC("SetUp", PhotonTargets.All, new object[] { (int)forGunType, AmmoAmount(forGunType) });
                // After a random setup, the pickup is dropped back at its scene position and
                // orientation.
                Drop(scenePosition, sceneOrientation, false);
            }
        }
    }
}
