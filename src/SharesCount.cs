using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows how many times the player has shared (PlayerPrefs "numShares").
/// </summary>
public class SharesCount : MonoBehaviour
{
    [SerializeField] Text text;

    void OnEnable()
    {
        UpdateText();
    }

    public void UpdateText()
    {
        text.text = PlayerPrefs.GetInt("numShares", 0).ToString();
    }
}
