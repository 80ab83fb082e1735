using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows how many times the player has shared (PlayerPrefs "numShares").
/// </summary>
public class SharesCount : MonoBehaviour
{
    [SerializeField] Text text;

    public void UpdateText()
    {
        // TODO [15] the text of the count
    }
}
