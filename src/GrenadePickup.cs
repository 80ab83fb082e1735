/// <summary>
/// A grenade lying in the world.
/// </summary>
public class GrenadePickup : WorldPickup
{
}
