using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled bullet trace: a ray from the muzzle that hits the first other player on its way and
/// stops at obstacles; its line shows for a moment (not for a silenced gun), then it goes back to
/// its pool.
/// </summary>
public class BulletTracer : MonoBehaviour
{
    public NetworkedPlayer shooter;
    public float damage;
    public bool silenced;
    public Weapon.WeaponDescriptor gunDescriptor;

    [SerializeField] private float range = 15f;
    [SerializeField] private LineRenderer line;

    private const float showTime = 0.1f;

    public void Init()
    {
        line.positionCount = 0;
        line.enabled = !silenced;
    }

    public void Cast(bool isAuthority, RaycastHit[] hits, List<RaycastHit> sorted)
    {
        Vector3 origin = transform.position;
        float reach = range * GameController.GlobalWeaponRangeMultiplier;
        Vector3 end = origin + transform.forward * reach;
        int count = Physics.RaycastNonAlloc(new Ray(origin, transform.forward), hits, reach, (1 << LayerMask.NameToLayer("Players")) | (1 << LayerMask.NameToLayer("Obstacles")));

        sorted.Clear();
        for (int i = 0; i < count; i++)
            sorted.Add(hits[i]);
        sorted.Sort((x, y) => x.distance.CompareTo(y.distance));

        foreach (RaycastHit hit in sorted)
        {
            NetworkedPlayer player;
            bool isPlayer = ColliderDictionaryManager.Instance.TryGet(hit.collider, out player);
            if (isPlayer && player == shooter)
                continue;
            end = hit.point;
            if (isPlayer && isAuthority && shooter != null)
            {
                // Teammates are not hurt: the local shooter sees their marker instead, as with a swing.
                if (!shooter.IsTeammate(player))
                    player.photonView.RPC("HitCheck", PhotonTargets.All, damage, player.transform.InverseTransformPoint(hit.point), transform.forward,
                        shooter.photonView.viewID, shooter.AiPhotonViewId(), gunDescriptor != null ? gunDescriptor.effect : Weapon.Effect.NONE);
                else if (shooter == NetworkedPlayer.myPlayer)
                    player.ShowTeammateMarker();
            }
            break;
        }

        line.positionCount = 2;
        line.SetPosition(0, origin);
        line.SetPosition(1, end);
        ObjectPoolManager.DestroyPooled(gameObject, showTime);
    }
}
