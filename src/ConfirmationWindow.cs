using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A window confirming that something happened, such as a prize or a purchase.
/// </summary>
public class ConfirmationWindow : MonoBehaviour
{
    [SerializeField] GameObject window;
    [SerializeField] Text text;

    private static ConfirmationWindow confirmationWindow;

    public static ConfirmationWindow Instance()
    {
        return confirmationWindow;
    }

    void Awake()
    {
        confirmationWindow = this;
    }

    public void Open(string msg)
    {
        text.text = msg;
        window.SetActive(true);
    }
}
