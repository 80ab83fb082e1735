/*
 * Keeps a persistent display character under bodyParent, built from the selected head and the
 * default weapon. Each enable, or an explicit Repopulate call, recycles the existing clothing,
 * destroys the old children and builds a fresh body in the Menu animation state. One frame later
 * the body moves to the UI_World layer.
 */
using UnityEngine;
using System.Collections;

public class SoldierStand : MonoBehaviour
{
	[SerializeField]
	private Transform bodyParent;

	private static SoldierStand _instance; 

	public static SoldierStand Instance()
	{
		return _instance;
	}
	
	void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void OnEnable()
	{
		Repopulate();
	}

	public void Repopulate()
	{
		// Clothing anywhere under bodyParent is recycled first, then every direct child is
		// destroyed.
		foreach(Clothing c in bodyParent.GetComponentsInChildren<Clothing>())
		{
			if(c != bodyParent)
				c.Recycle();
		}

		foreach(Transform t in bodyParent)
		{
			if(t != bodyParent)
				Destroy(t.gameObject);
		}

		Head head = Head.Create(Head.SelectedHeadId());
		Body body = head.CreateBody();
		
		body.GetComponentInChildren<Animator>().SetTrigger("Menu");
		body.transform.SetParent(bodyParent);
		// Scale is reset to one here, not copied from the parent.
		body.transform.localScale = Vector3.one;
		body.transform.localPosition = Vector3.zero;
		body.transform.localRotation = Quaternion.identity;
		
		body.RigHead(head);
		body.RigAimUpPivot();

		Weapon weapon = Weapon.CreateFromDescriptor(Weapon.defaultDescriptor);
		body.RigWeapon(weapon);

		StartCoroutine(WaitThenChangeLayer(body));
	}

	IEnumerator WaitThenChangeLayer(Body b)
	{
		yield return null;

		Util.SetLayerRecursively(b.gameObject, LayerMask.NameToLayer("UI_World"));
	}

	void Update()
	{

	}
}
