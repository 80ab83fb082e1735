/*
 * Shows at most one of four prompts at a time. Every public method routes through Show, which
 * turns each prompt on only if it is the one asked for, so opening one hides any other.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prompt over the menus while a match is being joined, or when joining failed.
/// </summary>
public class ConnectionOverlay : MonoBehaviour
{
    [SerializeField] private GameObject loadingPrompt;
    [SerializeField] private GameObject connectingPrompt;
    [SerializeField] private GameObject joinFriendFailPrompt;
    [SerializeField] private GameObject joinFailPrompt;
    [SerializeField] private Text joinFailCodeText;

    private static ConnectionOverlay connectionOverlay;

    public static ConnectionOverlay Instance()
    {
        return connectionOverlay;
    }

    void Awake()
    {
        // The most recent Awake sets the shared instance; Instance returns null before any overlay
        // has woken.
        connectionOverlay = this;
    }

    public void ShowLoadingPrompt()
    {
        Show(loadingPrompt);
    }

    public void ShowConnectingPrompt()
    {
        Show(connectingPrompt);
    }

    public void ShowJoinFriendFailPrompt()
    {
        Show(joinFriendFailPrompt);
    }

    /// <summary>
    /// The code is Photon's error code, -1 when unknown.
    /// </summary>
    public void ShowJoinFailPrompt(int code)
    {
        // The code is written before the prompt is shown, so the prompt displays the current
        // failure's code.
        joinFailCodeText.text = code.ToString();
        Show(joinFailPrompt);
    }

    public void Hide()
    {
        // Null matches none of the prompts, so all four are turned off.
        Show(null);
    }

    private void Show(GameObject prompt)
    {
        loadingPrompt.SetActive(prompt == loadingPrompt);
        connectingPrompt.SetActive(prompt == connectingPrompt);
        joinFriendFailPrompt.SetActive(prompt == joinFriendFailPrompt);
        joinFailPrompt.SetActive(prompt == joinFailPrompt);
    }
}
