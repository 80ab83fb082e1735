/// <summary>
/// Weapon kinds the AI names: nunchucks are the melee weapons found as loot.
/// </summary>
public static class GunType
{
	public const Weapon.Type NUNCHUCKS = Weapon.Type.MELEE;
}
