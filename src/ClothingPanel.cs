using UnityEngine;

/// <summary>
/// The clothing collection of the character menu: a scrolling list of ClothingPanelEntry.
/// </summary>
public class ClothingPanel : MonoBehaviour
{
    public void ScrollToIndex(int index)
    {
        // TODO [16] populate the entries; scroll to this one
    }
}
