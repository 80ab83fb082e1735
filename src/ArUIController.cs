using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// AR mode's screen: quitting leaves the AR room and goes back to the first scene, the menu.
/// </summary>
public class ArUIController : MonoBehaviour
{
    public static ArUIController Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    public void OnQuitPressed()
    {
        PhotonNetwork.LeaveRoom();
        SceneManager.LoadScene(0);
    }
}
