using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The friends menu: while it is open, an entry for each friend that NetworkManagerWiz hands over,
/// with the friend's name and whether the friend is offline, online or in a game.
/// </summary>
public class FriendsMenu : Menu
{
    [SerializeField]
    private Transform entryParent;

    [SerializeField]
    private Text entryProto;

    private List<Text> entries = new List<Text>();

    private void OnEnable()
    {
        NetworkManagerWiz.onFriendStatusesChanged += ShowFriends;
        NetworkManagerWiz.Instance().ForceFriendStatusesUpdate();
    }

    private void OnDisable()
    {
        NetworkManagerWiz.onFriendStatusesChanged -= ShowFriends;
    }

    private void ShowFriends(Dictionary<string, NetworkManagerWiz.FriendStatus> statuses)
    {
        foreach (Text entry in entries)
            Destroy(entry.gameObject);
        entries.Clear();

        foreach (NetworkManagerWiz.FriendStatus friend in statuses.Values)
        {
            Text entry = Instantiate(entryProto, entryParent);
            entry.text = string.Format("{0}: {1}", friend.displayName, friend.Ingame() ? "In a game" : friend.isOnline ? "Online" : "Offline");
            entry.gameObject.SetActive(true);
            entries.Add(entry);
        }
    }
}
