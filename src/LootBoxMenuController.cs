using UnityEngine;

/// <summary>
/// The loot box shown after a match.
/// </summary>
public class LootBoxMenuController : MonoBehaviour
{
}
