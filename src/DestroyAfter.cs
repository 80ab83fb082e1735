using UnityEngine;

/// <summary>
/// A pooled effect that puts itself away once it has been shown for its lifetime. It times itself
/// from Update, since effects have their own OnEnable.
/// </summary>
public class DestroyAfter : MonoBehaviour
{
	[SerializeField]
	protected float lifetime = 1f;

	private float shownSince = -1f;

	/// <summary>Runs just before the object goes back to its pool.</summary>
	protected virtual void PreDestroy()
	{
	}

	private void Update()
	{
		if (shownSince < 0f)
		{
			shownSince = Time.time;
		}
		else if (Time.time - shownSince >= lifetime)
		{
			shownSince = -1f;
			PreDestroy();
			ObjectPoolManager.DestroyPooled(gameObject);
		}
	}

	private void OnDisable()
	{
		shownSince = -1f;
	}
}
