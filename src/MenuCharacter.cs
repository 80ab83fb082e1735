/// <summary>
/// The character menu.
/// </summary>
public class MenuCharacter : Menu
{
    private static MenuCharacter menuCharacter;

    public static MenuCharacter Instance()
    {
        return menuCharacter;
    }

    protected override void Awake()
    {
        menuCharacter = this;
    }

    public void CheckDoTutorial()
    {
        // TODO [16]
    }

    public void FinishedRewardedVideo()
    {
        // TODO [16] the reward of a COINS_20 video watched in this menu
    }
}
