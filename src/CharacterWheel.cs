using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The character picker of the character menu: one entry for each head, locked or unlocked, stood
/// round a wheel that turns to the focused one, whose unlock buttons CharacterSelectButtons shows.
/// Unlocks are kept in PlayerPrefs under the head's id, as Head.IsUnlocked reads them.
/// </summary>
public class CharacterWheel : MonoBehaviour
{
    public class CharacterEntry
    {
        public Head head;
        internal CharacterWheel wheel;
        internal int index;

        public bool IsUnlocked()
        {
            return head.IsUnlocked();
        }

        public Head.UnlockDefinition[] GetUnlockDefinitions()
        {
            return head.unlockDefinitions;
        }

        /// <summary>Unlocks the character if it has a definition of that type whose count is reached.</summary>
        public bool TryUnlockByCount(Head.UnlockType unlockType, int count)
        {
            foreach (Head.UnlockDefinition def in head.unlockDefinitions)
            {
                if (def.unlockType == unlockType && count >= def.count)
                {
                    Unlock();
                    return true;
                }
            }
            return false;
        }

        /// <summary>Turns the wheel to this character (at once if snap) and shows its buttons.</summary>
        public void Focus(bool snap)
        {
            wheel.Focus(this, snap);
        }

        internal void Unlock()
        {
            PlayerPrefs.SetInt(head.id, 1);
        }
    }

    public static CharacterWheel Instance { get; private set; }

    [SerializeField]
    private CharacterSelectButtons buttons;

    [SerializeField]
    private float radius = 2f;

    [SerializeField]
    private float turnSpeed = 360f;

    private readonly List<CharacterEntry> entries = new List<CharacterEntry>();
    private CharacterEntry focused;
    private float angle, targetAngle;

    void Awake()
    {
        Instance = this;
        PrefabFactory.PrefabEntry[] heads = PrefabFactory.HeadEntries();
        for (int i = 0; i < heads.Length; i++)
        {
            CharacterEntry entry = new CharacterEntry { head = Head.Create(heads[i].id), wheel = this, index = i };
            entry.head.transform.SetParent(transform, false);
            entry.head.transform.localPosition = Quaternion.Euler(0f, i * 360f / heads.Length, 0f) * Vector3.back * radius;
            entries.Add(entry);
        }
    }

    void OnEnable()
    {
        StartCoroutine(SnapToSelectedCharacter());
    }

    void Update()
    {
        angle = Mathf.MoveTowardsAngle(angle, targetAngle, turnSpeed * Time.deltaTime);
        transform.localRotation = Quaternion.Euler(0f, angle, 0f);
    }

    /// <summary>The arrows of the wheel: the next (1) or previous (-1) character.</summary>
    public void Turn(int step)
    {
        int index = focused == null ? 0 : focused.index + step;
        Focus(entries[(index % entries.Count + entries.Count) % entries.Count], false);
    }

    private void Focus(CharacterEntry entry, bool snap)
    {
        focused = entry;
        targetAngle = -entry.index * 360f / entries.Count;
        if (snap)
        {
            angle = targetAngle;
            transform.localRotation = Quaternion.Euler(0f, angle, 0f);
        }
        buttons.UpdateButtonUI(entry);
    }

    /// <summary>Waits a frame for the choice to be stored, then faces the selected head.</summary>
    public IEnumerator SnapToSelectedCharacter()
    {
        yield return null;
        string selected = Head.SelectedHeadId();
        CharacterEntry entry = entries.Find(e => e.head.id == selected);
        if (entry != null)
        {
            entry.Focus(true);
        }
    }

    /// <summary>Unlocks the characters sold as that product, alone or in a pack.</summary>
    public void ProcessIAP(string productId)
    {
        foreach (CharacterEntry entry in entries)
        {
            foreach (Head.UnlockDefinition def in entry.head.unlockDefinitions)
            {
                // A pack's definition names the product by the end of its id.
                if ((def.unlockType == Head.UnlockType.IAP_SINGLE || def.unlockType == Head.UnlockType.IAP_PACK)
                    && (productId == def.identifier || productId.EndsWith("_" + def.identifier)))
                {
                    entry.Unlock();
                }
            }
        }
        Refresh();
    }

    /// <summary>Unlocks the characters whose share count is reached; true if any was unlocked now.</summary>
    public bool ProcessShares(int numShares)
    {
        bool unlocked = false;
        foreach (CharacterEntry entry in entries)
        {
            if (!entry.IsUnlocked() && entry.TryUnlockByCount(Head.UnlockType.SHARES, numShares))
            {
                unlocked = true;
            }
        }
        Refresh();
        return unlocked;
    }

    /// <summary>The prize for following on Instagram.</summary>
    public void ProcessInstaUnlock()
    {
        foreach (CharacterEntry entry in entries)
        {
            entry.TryUnlockByCount(Head.UnlockType.FOLLOW_INSTA, int.MaxValue);
        }
        Refresh();
    }

    private void Refresh()
    {
        if (focused != null)
        {
            buttons.UpdateButtonUI(focused);
        }
    }
}
