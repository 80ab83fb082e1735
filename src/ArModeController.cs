using UnityEngine;

/// <summary>
/// AR mode's chat: the messages of the players on the AR channel.
/// </summary>
public class ArModeController : MonoBehaviour
{
    public static ArModeController Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        for (int i = 0; i < senders.Length; i++)
            Util.LogFormat("AR {0} from {1}: {2}", channelName, senders[i], messages[i]);
    }
}
