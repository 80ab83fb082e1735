/*
 * A popup window used as a singleton. Awake stores the instance in a static field, and Open sets
 * the title and body text and shows the window.
 */
using UnityEngine;
using UnityEngine.UI;


public class AlertWindow : MonoBehaviour
{
    #region Unity Inspector

    [SerializeField] GameObject window;
    [SerializeField] Text text;
    [SerializeField] Text titleText;

    #endregion


    // singleton instance
    public static AlertWindow alertWindow;

    void Awake()
    {
        // If several instances wake, the last one overwrites the earlier ones. Instance returns
        // null before any Awake has run.
        alertWindow = this;
    }

    /// <summary>
    /// Return single instance (singleton)
    /// </summary>
    public static AlertWindow Instance()
    {
    	return alertWindow;
    }

    public void Open(string msg, string titleMsg)
	{
		titleText.text = titleMsg;
		text.text = msg;
		window.SetActive(true);
	}
}
