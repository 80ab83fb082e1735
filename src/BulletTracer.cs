using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled bullet trace: a ray from the muzzle that hits the first other player on its way.
/// </summary>
public class BulletTracer : MonoBehaviour
{
    public NetworkedPlayer shooter;
    public float damage;
    public bool silenced;
    public Weapon.WeaponDescriptor gunDescriptor;

    public void Init()
    {
        // TODO [12] reset the trace
    }

    public void Cast(bool isAuthority, RaycastHit[] hits, List<RaycastHit> sorted)
    {
        // TODO [12] ray forward, first other player gets HitCheck on the authority, stop at obstacles, draw, back to the pool
    }
}
