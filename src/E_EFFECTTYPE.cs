/// <summary>
/// Effects the EffectsManager pools by type: tracers and projectiles, and impact effects; sent as an
/// int in RPCs.
/// </summary>
public enum E_EFFECTTYPE
{
	BULLET_STANDARD,
	BULLET_SHORT,
	BULLET_LONG,
	PROJECTILE_LASERSHORT
}
