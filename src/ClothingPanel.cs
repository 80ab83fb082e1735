using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The clothing collection of the character menu: a scrolling list of ClothingPanelEntry, one for
/// each item of the catalogue, built the first time the panel opens.
/// </summary>
public class ClothingPanel : MonoBehaviour
{
    [SerializeField]
    private Transform entryParent;

    [SerializeField]
    private ClothingPanelEntry entryProto;

    [SerializeField]
    private ScrollRect scrollRect;

    private int totalIndices;

    void Awake()
    {
        entryProto.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        if (totalIndices == 0)
        {
            string[] ids = PrefabFactory.ClothingIds();
            totalIndices = ids.Length;
            for (int i = 0; i < ids.Length; i++)
            {
                ClothingPanelEntry entry = Instantiate(entryProto, entryParent);
                entry.gameObject.SetActive(true);
                entry.Populate(ids[i], i);
            }
        }
    }

    /// <summary>The list runs from the top (the first entry) down to the bottom (the last).</summary>
    public void ScrollToIndex(int index)
    {
        scrollRect.verticalNormalizedPosition = 1f - Mathf.InverseLerp(0f, totalIndices - 1, index);
        scrollRect.velocity = Vector2.zero;
    }
}
