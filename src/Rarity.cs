/// <summary>
/// Rarity of a weapon or clothing item, in ascending order; COUNT stands for "any" where a rarity is
/// drawn at random.
/// </summary>
public enum Rarity
{
	COMMON,
	UNCOMMON,
	RARE,
	COUNT
}
