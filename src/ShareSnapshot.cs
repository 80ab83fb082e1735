/*
 * Renders a posed character, built from a saved record of the best rank's head, clothing and
 * weapons, through a dedicated camera into a texture that can be attached to a native share sheet.
 * Start hides the rig, waits, and then MakeHighestSnapshot reads or seeds the JSON record in
 * PlayerPrefs and passes it to MakeSnapshot. MakeSnapshot rebuilds the body under bodyParent and
 * starts a coroutine that moves it to the snapshot layer and renders the camera.
 * SnapshotShareCamera's OnPostRender then calls ProcessSnapshot, which copies the render texture
 * into snapshotTexture, and Share needs that texture to exist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

public class ShareSnapshot : Snapshot
{
	[SerializeField]
	private Camera camera;
	[SerializeField]
	private Image snapshotImage;
	[SerializeField]
	private Transform bodyParent;
	[SerializeField]
	private RenderTexture snapshotRenderTexture;
	[SerializeField]
	private CharacterWheel characterWheel;
	[SerializeField]
	private SharesCount sharesCount;
	[SerializeField]
	private GameObject sharesWindow;
	/// <summary>
	/// Copy of the last rendered frame, null until the first ProcessSnapshot; each later call
	/// destroys and replaces it.
	/// </summary>
	private Texture2D snapshotTexture;
	private static ShareSnapshot _instance;
	private int lastRank;
	private ClothingPanelEntry prizeEntry;

	/// <summary>
	/// Best rank from the saved record; 1000 when nothing is stored, which is also the value
	/// written into a new default record.
	/// </summary>
	public static int highestRank = 1000;


	/// <summary>
	/// Stored with JsonUtility under the "highScoreInfo" PlayerPrefs key, so the field names are
	/// the JSON keys that saved records are read back by.
	/// </summary>
	[System.Serializable]
	public class ShareInfo
	{
		public int rank;
		public string headId;
		public Clothing.ClothingComboDescriptor[] armor;
		public Weapon.WeaponDescriptor[] guns;
	};

	/// <summary>
	/// Registers the static instance, keeps the object across scene loads, and records the direct
	/// children so they can be shown and hidden as a group.
	/// </summary>
	private void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
		CollectContents();
	}

	public static ShareSnapshot Instance()
	{
		return _instance;
	}

	IEnumerator Start()
	{	
		// The rig stays hidden from the start, and the first snapshot is built only after the
		// wait.
		HideContents();
		yield return Util.WaitForSeconds(2f, 0.1f);
		MakeHighestSnapshot();
	}

	public void MakeHighestSnapshot()
	{
		ShareInfo info;

		// Falls through to a default record when the key is missing, the string is empty, or
		// parsing yields null.
		if(PlayerPrefs.HasKey("highScoreInfo"))
		{
			string infoString = PlayerPrefs.GetString("highScoreInfo");

			if(!string.IsNullOrEmpty(infoString))
			{
				info = JsonUtility.FromJson<ShareInfo>(infoString);

				if(info != null)	
				{
					highestRank = info.rank;
					makeSnapshot(info.headId, info.armor, info.guns, info.rank);
					return;
				}
			}
		}

		// Default record: rank 1000, the currently selected head, no clothing and only the default
		// weapon; it is saved so the next call loads it instead of building it again.
		info = new ShareInfo();

		info.rank = 1000;
		info.headId = Head.SelectedHeadId();
		info.armor = new Clothing.ClothingComboDescriptor[0];
		info.guns = new Weapon.WeaponDescriptor[] { Weapon.defaultDescriptor };

		string json = JsonUtility.ToJson(info);

		if(!string.IsNullOrEmpty(json))
			PlayerPrefs.SetString("highScoreInfo", json);
			
		MakeSnapshot(info.headId, info.armor, info.guns, info.rank);
	}

	void Update()
	{

	}

	private void makeSnapshot(string headId, Clothing.ClothingComboDescriptor[] armor, Weapon.WeaponDescriptor[] guns, int rank)
	{
		MakeSnapshot(headId, armor, guns, rank);
	}

	/// <summary>
	/// Shows the rig, replaces any previous body, equips it, then leaves the render to a coroutine;
	/// calling it again re-renders with other gear.
	/// </summary>
	public void MakeSnapshot(string headId, Clothing.ClothingComboDescriptor[] armor, Weapon.WeaponDescriptor[] guns, int rank)
	{
		ShowContents();

		// delete old body
		foreach(Transform t in bodyParent)
		{
			if(t != bodyParent)
				Destroy(t.gameObject);
		}

		lastRank = rank;

		// create new one
		Head head = Head.Create(headId);
		Body body = head.CreateBody();

		body.GetComponentInChildren<Animator>().SetTrigger("Snapshot");
		int snapshotPose = 2;
		body.GetComponentInChildren<Animator>().SetInteger("Pose", snapshotPose);
		body.transform.SetParent(bodyParent);
		// The body takes the parent's scale rather than a scale of one.
		body.transform.localScale = bodyParent.localScale;
		body.transform.localPosition = Vector3.zero;
		body.transform.localRotation = Quaternion.Euler(Vector3.zero);
		body.RigHead(head);
		body.RigAimUpPivot();

		// sure, equip clothes
		if(armor != null)
		{
			foreach(Clothing.ClothingComboDescriptor comboDescriptor in armor)
			{
				if(comboDescriptor == null || comboDescriptor.clothingParts == null)
					continue;

				// True only for the first successfully created part of each combo; RigClothing
				// receives it as its second argument.
				bool first = true;

				foreach(Clothing.ClothingDescriptor clothingDescriptor in comboDescriptor.clothingParts)
				{
					Clothing clothing = PrefabFactory.Instance.CreateClothingPrefab(clothingDescriptor.id).GetComponent<Clothing>();

					if(clothing != null)
					{
						// Each part takes the type of its combo, replacing whatever the prefab
						// held.
						clothing.type = comboDescriptor.type;
						body.RigClothing(clothing, first, true);
						first = false;
					}
				}
			}
		}

		if(guns != null)
		{
			// take the first gun
			List<Weapon.WeaponDescriptor> weapons = new List<Weapon.WeaponDescriptor>(guns);
			// Orders nulls last, then by rarity descending, then type descending, so weapons[0] is
			// the highest-rarity gun; e.g. rarities {1, 3, null} sort to 3, 1, null. Only that one
			// gun is rigged.
			weapons.Sort(delegate (Weapon.WeaponDescriptor g1, Weapon.WeaponDescriptor g2) 
			{
				if(g1 == null && g2 == null) return 0;
				if(g1 == null) return 1;
				if(g2 == null) return -1;
				if(g1.rarity > g2.rarity) return -1;
				if(g1.rarity < g2.rarity) return 1;
				if(g1.type > g2.type) return -1;
				if(g1.type < g2.type) return 1;
				return 0;
			});

			if(weapons.Count > 0 && weapons[0] != null)
			{
				Weapon weapon = Weapon.CreateFromDescriptor(weapons[0]);

				if(weapon != null)
				{
					body.RigWeapon(weapon);
				}
			}
		}

		body.GetComponentInChildren<Head>().skipNormalStart = true;
		body.ShowShootingHead();

		StartCoroutine(WaitThenTakeSnapshot(body));
	}

	/// <summary>
	/// Sets the layer one frame after the body is built, renders 0.15 s later, and hides the rig
	/// one frame after the render.
	/// </summary>
	IEnumerator WaitThenTakeSnapshot(Body b)
	{
		yield return null;

		Util.SetLayerRecursively(b.gameObject, LayerMask.NameToLayer("HighScoreSnapshot"));

		yield return new WaitForSeconds(0.15f);

		TakeSnapshot();

		yield return null;

		HideContents();
	}

	private void TakeSnapshot()
	{
		// Manual render; the camera's post-render hook copies the result through ProcessSnapshot.
		camera.Render();
	}

	/// <summary>
	/// Reads the render texture back into a new non-mipmapped ARGB32 Texture2D of the same size,
	/// destroying the previous copy. ReadPixels reads from RenderTexture.active, so that is set for
	/// the read and cleared afterwards.
	/// </summary>
	public void ProcessSnapshot()
	{
		if(snapshotRenderTexture == null)
			return;

		if(snapshotTexture != null)	
			Destroy(snapshotTexture);

		snapshotTexture = new Texture2D(snapshotRenderTexture.width, snapshotRenderTexture.height, TextureFormat.ARGB32, false);
		RenderTexture.active = snapshotRenderTexture;
		snapshotTexture.ReadPixels(new Rect(0, 0, snapshotRenderTexture.width, snapshotRenderTexture.height), 0, 0, false);
		snapshotTexture.Apply();
		RenderTexture.active = null;
	}

	/// <summary>
	/// Returns without doing anything when server settings forbid sharing or no snapshot has been
	/// processed yet.
	/// </summary>
	public void Share()
	{
		if(!ServerSideSettings.CurrentSettings().AllowSharing())
			return;

		if(snapshotTexture == null)
			return;

		string link = "https://play.google.com/store/apps/details?id=com.example.battleroyale";
		ShareSheet shareSheet = new ShareSheet();

		// The match-over screen gets a different localized message; both are followed by the store
		// link.
		if(MenusManager.Instance().GetCurMenuType() == MenuType.MP_MATCH_OVER)
		{
			shareSheet.Text = Localizer.String("gr_426") + "  " + link;
		}
		else
		{			
			shareSheet.Text = Localizer.String("gr_425") + "  " + link;
		}

		shareSheet.AttachImage(snapshotTexture);

		NPBinding.UI.SetPopoverPointAtLastTouchPosition();
        NPBinding.Sharing.ShowView(shareSheet, FinishedSharing);                     
	}

	void FinishedSharing (eShareResult _result)
	{
		Util.Log("Finished sharing\n");
		Util.Log("Share Result = " + _result);

		// Counts every callback, whatever the result value. The confirmation appears only when
		// ProcessShares returns true and the count is exactly 5.
		PlayerPrefs.SetInt("numShares", PlayerPrefs.GetInt("numShares", 0) + 1);
		if(characterWheel.ProcessShares(PlayerPrefs.GetInt("numShares", 0)))
		{
			if(PlayerPrefs.GetInt("numShares", 0) == 5)
			{
				ConfirmationWindow.Instance().Open(Localizer.String("gr_1"));
				sharesWindow.SetActive(false);
			}
		}

		sharesCount.UpdateText();
	}
}
