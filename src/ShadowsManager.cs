using UnityEngine;

/// <summary>
/// Blob shadows: a flat dark patch under a renderer, cheaper than the shadows the renderer casts.
/// </summary>
public static class ShadowsManager
{
	/// <summary>A blob of that size follows the renderer; replaceCastShadow stops its own shadow.</summary>
	public static GameObject CreateShadow(Renderer caster, bool replaceCastShadow, float size)
	{
		MeshRenderer blob = PrefabFactory.Part<MeshRenderer>(caster.transform, "shadow");
		blob.transform.localScale = new Vector3(size, 0.01f, size);
		blob.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		blob.receiveShadows = false;
		if (replaceCastShadow)
		{
			caster.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}
		return blob.gameObject;
	}
}
