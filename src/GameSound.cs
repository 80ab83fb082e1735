/// <summary>
/// Sounds SoundManager plays, matched to clips in its list.
/// </summary>
public enum GameSound
{
    /// <summary>
    /// Menu_ sounds belong to the menus and Gameplay_ sounds to matches; both are played through
    /// SoundManager.
    /// </summary>
    Menu_Forward,
    Menu_Back,
    Menu_Error,
    Menu_Switch,
    Menu_unlock,
    Menu_gunLoad,
    Menu_TitleSound,
    Menu_Coin_ChaChing,
    Menu_Results_First,
    Menu_Results_Regular,
    Gameplay_Equip_Weapon,
    Gameplay_Equip_Clothing,
    Gameplay_DryFire,
    Gameplay_Bite,
    Gameplay_Mount,
    Gameplay_Dismount,
    /// <summary>
    /// Pain and death sounds each have male and female variants.
    /// </summary>
    Gameplay_Player_Pain_1,
    Gameplay_Player_Pain_2,
    Gameplay_Player_PainFemale_1,
    Gameplay_Player_PainFemale_2,
    Gameplay_Player_Die,
    Gameplay_Player_DieFemale,
    Gameplay_Water_Splash,
    Gameplay_MatchEnd,
    Gameplay_Swing,
    /// <summary>
    /// Shot sounds come in light, medium, heavy and laser kinds.
    /// </summary>
    Gameplay_Shot_Light,
    Gameplay_Shot_Medium,
    Gameplay_Shot_Heavy,
    Gameplay_Shot_Laser,
    Gameplay_Impact,
    Gameplay_Explosion,
    Gameplay_Emote
}
