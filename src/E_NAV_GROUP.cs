/// <summary>
/// The agent sizes the navigation mesh is sampled for.
/// </summary>
public enum E_NAV_GROUP
{
	HUMAN,
	SMALL
}
