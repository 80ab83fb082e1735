using UnityEngine;

/// <summary>
/// A character's body: the pivots the player turns (body, legs, head) and the places its head,
/// weapon, clothing and emote effect are rigged on, under a model child that carries the Animator.
/// Its skin parts share one material of the head's skin colour.
/// </summary>
public class Body : MonoBehaviour
{
	public Transform bodyPivot;
	public Transform bodyPivotAnim;
	public Transform headPivot;
	public Transform legsPivot;
	public Transform attackTransform;

	/// <summary>The ground under the feet, as the footstep sounds name it.</summary>
	[HideInInspector]
	public int surfaceType;

	[SerializeField]
	private Transform aimUpPivot;
	[SerializeField]
	private Transform rightArmPivot;
	[SerializeField]
	private Transform weaponPivot;
	[SerializeField]
	private Transform emotePivot;
	[SerializeField]
	private float aimUpAngle = 60f;
	[SerializeField]
	private bool male;

	private Head head;
	private Material skinMaterial;

	internal static Body Create(bool male)
	{
		Body body = new GameObject(male ? "MaleBody" : "FemaleBody").AddComponent<Body>();
		body.male = male;
		Transform model = PrefabFactory.Node(body.transform, "model");
		model.gameObject.AddComponent<Animator>();
		body.legsPivot = PrefabFactory.Node(model, "legsPivot");
		PrefabFactory.Part<SkinPart>(body.legsPivot, "legs");
		body.bodyPivot = PrefabFactory.Node(model, "bodyPivot");
		body.bodyPivotAnim = PrefabFactory.Node(body.bodyPivot, "bodyPivotAnim");
		PrefabFactory.Part<SkinPart>(body.bodyPivotAnim, "torso");
		body.headPivot = PrefabFactory.Node(body.bodyPivotAnim, "headPivot", new Vector3(0f, 1.6f, 0f));
		body.aimUpPivot = PrefabFactory.Node(body.bodyPivotAnim, "aimUpPivot", new Vector3(0.3f, 1.3f, 0f));
		body.rightArmPivot = PrefabFactory.Node(body.bodyPivotAnim, "rightArmPivot", new Vector3(0.3f, 1.3f, 0f));
		PrefabFactory.Part<SkinPart>(body.rightArmPivot, "arm");
		body.weaponPivot = PrefabFactory.Node(body.rightArmPivot, "weaponPivot", new Vector3(0f, -0.2f, 0.4f));
		body.attackTransform = PrefabFactory.Node(body.bodyPivotAnim, "attackTransform", new Vector3(0.3f, 1.1f, 0.8f));
		body.emotePivot = PrefabFactory.Node(body.bodyPivotAnim, "emotePivot", new Vector3(0f, 2f, 0f));
		return body;
	}

	/// <summary>Puts the head on its pivot and gives every skin part one material of its skin colour.</summary>
	public void RigHead(Head head)
	{
		this.head = head;
		Attach(head.transform, headPivot);
		skinMaterial = null;
		foreach (SkinPart part in GetComponentsInChildren<SkinPart>(true))
		{
			if (skinMaterial == null)
			{
				skinMaterial = part.Colorize(head.skinColor);
			}
			else
			{
				part.ShareMaterial(skinMaterial);
			}
		}
	}

	/// <summary>The right arm, and the weapon it holds, then turn about the aim-up pivot.</summary>
	public void RigAimUpPivot()
	{
		rightArmPivot.SetParent(aimUpPivot, true);
	}

	public void AimUp()
	{
		aimUpPivot.localRotation = Quaternion.Euler(-aimUpAngle, 0f, 0f);
	}

	public void AimDown()
	{
		aimUpPivot.localRotation = Quaternion.identity;
	}

	public Transform RightArmPivot()
	{
		return rightArmPivot;
	}

	/// <summary>The weapon goes in the hand, in place of the one held before, which returns to its pool.</summary>
	public void RigWeapon(Weapon weapon)
	{
		foreach (Weapon held in weaponPivot.GetComponentsInChildren<Weapon>(true))
		{
			if (held != weapon)
			{
				held.Recycle();
			}
		}
		Attach(weapon.transform, weaponPivot);
		ShowOwnParts(weapon);
	}

	/// <summary>
	/// Puts an item on the pivot of its type: the first item of a combo takes off what was worn of
	/// that type. Only the parts made for this body's gender show; with shareSkin the item's skin
	/// parts take the body's skin material.
	/// </summary>
	public void RigClothing(Clothing clothing, bool firstOfCombo, bool shareSkin)
	{
		if (firstOfCombo)
		{
			foreach (Clothing worn in GetComponentsInChildren<Clothing>(true))
			{
				if (worn != clothing && worn.type == clothing.type)
				{
					worn.Recycle();
				}
			}
		}
		Transform pivot = bodyPivotAnim;
		if (clothing.type == Clothing.Type.HEAD_ARMOR || clothing.type == Clothing.Type.MASK)
		{
			pivot = headPivot;
		}
		else if (clothing.type == Clothing.Type.LEG_ARMOR || clothing.type == Clothing.Type.SHOES)
		{
			pivot = legsPivot;
		}
		Attach(clothing.transform, pivot);
		ShowOwnParts(clothing);
		if (shareSkin && skinMaterial != null)
		{
			foreach (SkinPart part in clothing.GetComponentsInChildren<SkinPart>(true))
			{
				part.ShareMaterial(skinMaterial);
			}
		}
	}

	/// <summary>A copy of the emote effect, riding above the body.</summary>
	public T RigEmoteEffect<T>(T effectPrefab) where T : Component
	{
		T effect = Instantiate(effectPrefab, emotePivot, false);
		effect.transform.localPosition = Vector3.zero;
		effect.transform.localRotation = Quaternion.identity;
		return effect;
	}

	/// <summary>The body takes the layer of the player that carries it, which the cameras and visibility checks go by.</summary>
	public void InitVisibility()
	{
		if (transform.parent != null)
		{
			Util.SetLayerRecursively(gameObject, transform.parent.gameObject.layer);
		}
	}

	public void ShowShootingHead()
	{
		if (head != null)
		{
			head.ShowShootingHead();
		}
	}

	public void ShowNormalHead()
	{
		if (head != null)
		{
			head.ShowNormalHead();
		}
	}

	public void TakeDamage(float amount, Vector3 direction)
	{
		GetComponentInChildren<Animator>().SetTrigger("Hit");
	}

	/// <summary>The model, as it stands, goes over to the ragdoll, which flies off with the velocity.</summary>
	public void Ragdollify(Transform ragdoll, Vector3 velocity)
	{
		Animator animator = GetComponentInChildren<Animator>();
		animator.enabled = false;
		animator.transform.SetParent(ragdoll, true);
		foreach (Rigidbody rb in ragdoll.GetComponentsInChildren<Rigidbody>())
		{
			rb.velocity = velocity;
		}
	}

	private void ShowOwnParts(Component item)
	{
		foreach (ClothingPart part in item.GetComponentsInChildren<ClothingPart>(true))
		{
			part.gameObject.SetActive(part.male == male);
		}
	}

	private static void Attach(Transform item, Transform pivot)
	{
		item.SetParent(pivot, false);
		item.localPosition = Vector3.zero;
		item.localRotation = Quaternion.identity;
		item.localScale = Vector3.one;
	}
}
