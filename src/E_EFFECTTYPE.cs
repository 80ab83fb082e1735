/// <summary>
/// Effects the EffectsManager pools by type: tracers and projectiles, and impact effects (a hit, a
/// bite, the laser's impact and its blast); sent as an int in RPCs.
/// </summary>
public enum E_EFFECTTYPE
{
	BULLET_STANDARD,
	BULLET_SHORT,
	BULLET_LONG,
	PROJECTILE_LASERSHORT,
	HIT_IMPACT,
	BITE_IMPACT,
	LASER_IMPACT,
	LASER_EXPLOSION
}
