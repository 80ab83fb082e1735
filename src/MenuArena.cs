/*
 * Switches the arena object on and off, reaching it through the MenuArena that Instance returns.
 */
using UnityEngine;

/// <summary>
/// The arena shown behind the menus.
/// </summary>
public class MenuArena : MonoBehaviour
{
    [SerializeField] private GameObject arena;

    private static MenuArena menuArena;

    public static MenuArena Instance()
    {
        // Null until some MenuArena has run Awake; the last one to wake is returned.
        return menuArena;
    }

    void Awake()
    {
        menuArena = this;
    }

    public void Show()
    {
        arena.SetActive(true);
    }

    public void Hide()
    {
        arena.SetActive(false);
    }
}
