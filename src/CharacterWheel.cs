using System.Collections;
using UnityEngine;

/// <summary>
/// The character picker of the character menu: one entry for each head, locked or unlocked.
/// </summary>
public class CharacterWheel : MonoBehaviour
{
    public class CharacterEntry
    {
        public Head head;

        public bool IsUnlocked()
        {
            return head.IsUnlocked();
        }

        public Head.UnlockDefinition[] GetUnlockDefinitions()
        {
            return head.unlockDefinitions;
        }

        public bool TryUnlockByCount(Head.UnlockType unlockType, int count)
        {
            // TODO [16] unlock when the count reaches the definition's
            return false;
        }

        public void Focus(bool snap)
        {
            // TODO [16]
        }
    }

    public static CharacterWheel Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    public IEnumerator SnapToSelectedCharacter()
    {
        // TODO [16] focus the entry of the selected head
        yield break;
    }

    public void ProcessIAP(string productId)
    {
        // TODO [16] unlock the characters of the product
    }

    public bool ProcessShares(int numShares)
    {
        // TODO [16] unlock the SHARES characters whose count is reached
        return false;
    }

    public void ProcessInstaUnlock()
    {
        // TODO [16] unlock the FOLLOW_INSTA characters
    }
}
