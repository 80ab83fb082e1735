using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offers to join the game a friend is in, while that game can be joined.
/// </summary>
public class JoinGamePromptController : MonoBehaviour
{
    [SerializeField] private GameObject prompt;
    [SerializeField] private Text friendNameText;

    private NetworkManagerWiz.FriendStatus friendStatus;

    private static JoinGamePromptController joinGamePromptController;

    public static JoinGamePromptController Instance()
    {
        return joinGamePromptController;
    }

    void Awake()
    {
        joinGamePromptController = this;
    }

    public void DoFriendPrompt(NetworkManagerWiz.FriendStatus status)
    {
        friendStatus = status;
        friendNameText.text = status.displayName;
        prompt.SetActive(true);
    }

    /// <summary>
    /// Closes the prompt if it is for this friend.
    /// </summary>
    public void KillFriendPrompt(NetworkManagerWiz.FriendStatus status)
    {
        if (friendStatus != null && friendStatus.friendId == status.friendId)
            Close();
    }

    public void Join()
    {
        NetworkManagerWiz.Instance().JoinGame(friendStatus.roomName, false, true, null);
        Close();
    }

    public void Close()
    {
        friendStatus = null;
        prompt.SetActive(false);
    }
}
