/*
 * Spawns pooled effects and projectiles by looking up an effect type in an inspector-filled table.
 * The first matching entry is created through ObjectPoolManager. Results pass through
 * Util.MaximizeBoundsForAR before they are returned, and a type with no usable entry gives null.
 */
using UnityEngine;

public class EffectsManager : Singleton<EffectsManager>
{
    [SerializeField]
    private EffectPrefab[] effectPrefabs;

    public GameObject CreateEffect(E_EFFECTTYPE type, Vector3 position, Quaternion rotation, NetworkedPlayer player = null)
    {
        for (int i = 0; i < effectPrefabs.Length; i++)
        {
            if (effectPrefabs[i].type == type)
            {
                GameObject effectObj = effectPrefabs[i].Create(position, rotation);

                // The effect is moved onto the player only when a player is given and the effect's
                // ImpactEffect has parentToPlayer set. In that case it also gets identity local
                // rotation, unit scale and the player as its parent. Any other effect keeps the
                // given position and rotation.
                if (player != null)
                {
                    ImpactEffect impactEffect = effectObj.GetComponent<ImpactEffect>();
                    if (impactEffect != null && impactEffect.parentToPlayer)
                    {
                        effectObj.transform.position = player.transform.position;
                        effectObj.transform.localRotation = Quaternion.identity;
                        effectObj.transform.localScale = Vector3.one;
                        impactEffect.parent = player;
                    } 
                }

                Util.MaximizeBoundsForAR(effectObj);

                return effectObj;
            }
        }
        return null;
    }

    public Projectile CreateProjectile(E_EFFECTTYPE type, Vector3 position, Quaternion rotation, bool isAuthority, NetworkedPlayer shooter, float damage, Collider[] ignoreColliders)
    {
        for (int i = 0; i < effectPrefabs.Length; i++)
        {
            if (effectPrefabs[i].type == type)
            {
                GameObject effectObj = effectPrefabs[i].Create(position, rotation);

                Projectile projectile = effectObj.GetComponent<Projectile>();
                if (projectile != null)
                {
                    projectile.Init(isAuthority, shooter, damage, ignoreColliders);

                    Util.MaximizeBoundsForAR(projectile.gameObject);

                    return projectile;
                }
                else // Someone added a projectile prefab in the effects manager without making it a pooled projectile
                {
                    // The object is destroyed outright rather than pooled. The loop then
                    // continues, so a later entry of the same type that does carry a Projectile
                    // can still be returned.
                    GameObject.DestroyImmediate(effectObj);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Serializable so that the array appears and saves in the inspector as type and prefab pairs.
    /// </summary>
    [System.Serializable]
    public class EffectPrefab
    {
        public E_EFFECTTYPE type;
        public GameObject prefab;

        public GameObject Create(Vector3 position, Quaternion rotation)
        {
            return ObjectPoolManager.CreatePooled(prefab, position, rotation);
        }
    }
}
