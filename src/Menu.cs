using UnityEngine;

/// <summary>
/// One of the menus MenusManager switches between: open is active, closed is inactive.
/// </summary>
public class Menu : MonoBehaviour
{
    public MenuType menuType;

    protected virtual void Awake()
    {
    }

    public virtual void OpenMenu()
    {
        gameObject.SetActive(true);
    }

    public virtual void CloseMenu()
    {
        gameObject.SetActive(false);
    }
}
