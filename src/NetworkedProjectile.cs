/*
 * A projectile that the owner spawns over Photon and fires to all clients with a timestamp, and
 * that then moves by Rigidbody velocity; late receivers move it ahead by the time they missed.
 * Only the owner reacts to hits, reporting player hits through HitCheck and exploding otherwise,
 * and every copy destroys itself 3 s after Awake.
 */
using System.Collections;
using UnityEngine;

public class NetworkedProjectile : Photon.MonoBehaviour
{

    public SphereCollider sphereCollider;

    [SerializeField]
    private float speed = 3.0f;
    [SerializeField]
    private float damage = 0.2f;
    private Rigidbody rb;
    private Timeline<Vector3> timeline;

    // Use this for initialization
    void Awake()
    {

        timeline = new Timeline<Vector3>();
        rb = GetComponent<Rigidbody>();

        // Only the owner enables the collider here; other copies keep whatever state the prefab
        // gives them.
        if (photonView.isMine)
        {
            Collider c = GetComponent<Collider>();
            if (c != null)
            {
                c.enabled = true;
            }
        }

        // Make sure projectiles don't stick around forever
        Destroy(gameObject, 3.0f);
    }

    public static NetworkedProjectile Create()
    {
        // Spawned at y -2 and left there until FireRPC or WaitThenFire places it.
        GameObject projectile = PhotonNetwork.Instantiate("Prefabs/NetworkedProjectile", new Vector3(0, -2.0f, 0), Quaternion.identity, 0);
        return projectile.GetComponent<NetworkedProjectile>();
    }

    public void Fire(Vector3 position, Quaternion rotation, double fireTime)
    {
        // The sender's PhotonNetwork.time lets receivers adjust fireTime; the RPC is flushed at
        // once rather than on the next send.
        photonView.RPC("FireRPC", PhotonTargets.All, position, rotation, fireTime, PhotonNetwork.time);
        PhotonNetwork.SendOutgoingCommands();
    }

    // RPCs

    [PunRPC]
    private void FireRPC(Vector3 position, Quaternion rotation, double fireTime, double timeStamp)
    {
        if (!photonView.isMine) {
            fireTime += timeline.RelativeTime(timeStamp);
        }

        // A late shot is placed ahead by the time missed: with speed 3 and fireTime -0.1 it starts
        // 0.3 units along its forward.
        if (fireTime >= 0) {
            StartCoroutine(WaitThenFire(position, rotation, (float)fireTime)); // It can be called before projectile exists, so we must wait
        }
        else {
            transform.position = position;
            transform.rotation = rotation;
            transform.position += transform.forward * speed * (float)(-fireTime);
            rb.velocity = transform.forward * speed;
        }
    }

    IEnumerator WaitThenFire(Vector3 position, Quaternion rotation, float waitTime)
    {
        yield return Util.WaitForSeconds(waitTime);

        transform.position = position;
        transform.rotation = rotation;
        rb.velocity = transform.forward * speed;
    }

    [PunRPC]
    private void Explode() 
    {
        Destroy(gameObject);
    }

    void OnTriggerEnter(Collider c)
    {
        // If we aren't the projectile owner, just return
        if (!photonView.isMine)
            return;

        NetworkedPlayer hitPlayer = c.gameObject.GetComponent<NetworkedPlayer>();

        // Another player's hit is reported to everyone; anything else makes the projectile explode
        if (hitPlayer != null && !hitPlayer.photonView.isMine)
        {
            hitPlayer.photonView.RPC("HitCheck", PhotonTargets.All, damage, hitPlayer.transform.InverseTransformPoint(transform.position), transform.forward, photonView.viewID, -1, Weapon.Effect.NONE);
            // Ignoring this collider pair stops repeat hits on the same player while the
            // projectile keeps flying.
            Physics.IgnoreCollision(sphereCollider, c, true);
        }
        else
        {
            photonView.RPC("Explode", PhotonTargets.All);
        }

        PhotonNetwork.SendOutgoingCommands();
    }
}
