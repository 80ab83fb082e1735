using UnityEngine;

/// <summary>
/// The match camera that follows the player; there is none in the menus. It stays over the player,
/// ahead where the player moves or aims (NetworkedPlayer.CameraOffset), and shakes when the player is hit.
/// </summary>
public class FollowPlayer : MonoBehaviour
{
    private NetworkedPlayer player;
    private float shakeAmount;
    private float shakeEnd;
    private float shakeDuration;

    private static FollowPlayer followPlayer;

    public static FollowPlayer Instance()
    {
        return followPlayer;
    }

    void Awake()
    {
        followPlayer = this;
    }

    public void SetPlayer(NetworkedPlayer player)
    {
        this.player = player;
        if (player != null)
            transform.position = player.transform.position;
    }

    /// <summary>The camera shakes by up to amount metres, dying away over duration seconds.</summary>
    public void Shake(float amount, float duration)
    {
        shakeAmount = amount;
        shakeDuration = duration;
        shakeEnd = Time.time + duration;
    }

    void LateUpdate()
    {
        if (player == null)
            return;
        Vector3 target = player.transform.position + player.CameraOffset();
        transform.position = Vector3.Lerp(transform.position, target, Mathf.Clamp01(5f * Time.deltaTime));
        if (Time.time < shakeEnd)
            transform.position += Random.insideUnitSphere * shakeAmount * (shakeEnd - Time.time) / shakeDuration;
    }
}
