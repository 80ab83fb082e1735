/*
 * Makes every MeshRenderer under this object, inactive ones included, use one shared material,
 * built either from a color or from a material the caller supplies.
 */
using UnityEngine;

public class SkinPart : MonoBehaviour
{
	/// <summary>
	/// The first renderer's material is the template for SkinMaterial. Every renderer's own
	/// instance is destroyed and replaced by the result, which is returned so other parts can reuse
	/// it through ShareMaterial. Returns null when there are no renderers.
	/// </summary>
	public Material Colorize(Color color)
	{
		Material sharedMaterial = null;

		foreach(MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true))
		{
			if(sharedMaterial != null)
			{
				Destroy(mr.material);
				mr.sharedMaterial = sharedMaterial;
			}
			else
			{
				sharedMaterial = PrefabFactory.Instance.SkinMaterial(color, mr.material);
				Destroy(mr.material);
				mr.sharedMaterial = sharedMaterial;
			}
		}

		return sharedMaterial;
	}

	public void ShareMaterial(Material sharedMaterial)
	{
		foreach(MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true))
		{
			Destroy(mr.material);
			mr.sharedMaterial = sharedMaterial;
		}
	}

	void OnDestroy()
	{
	}
}
