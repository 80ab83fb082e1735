/// <summary>
/// The menus MenusManager switches between. COUNT stands for no menu and stays last.
/// </summary>
public enum MenuType
{
    START,
    CHARACTER,
    FRIENDS,
    MP_MATCH_OVER,
    COUNT
}
