using UnityEngine;

/// <summary>
/// One of the menus MenusManager switches between: open is active, closed is inactive. A menu that must
/// stay awake while closed (the match-over menu is scored, and starts its snapshot, before it opens)
/// shows and hides its first child, which holds all it shows, instead of its own object.
/// </summary>
public class Menu : MonoBehaviour
{
    public MenuType menuType;
    public bool staysAwake;

    protected virtual void Awake()
    {
    }

    public virtual void OpenMenu()
    {
        Shown().SetActive(true);
    }

    public virtual void CloseMenu()
    {
        Shown().SetActive(false);
    }

    GameObject Shown()
    {
        return staysAwake ? transform.GetChild(0).gameObject : gameObject;
    }
}
