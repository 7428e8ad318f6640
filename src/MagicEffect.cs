/// <summary>
/// Eight magic effects numbered 0 to 7; the trailing Count equals 8.
/// </summary>
public enum MagicEffect
{
	CardDestroy,
	CardRotate,
	ChangeSkill,
	ChangeHealth,
	ChangeMana,
	Shield,
	Poison,
	Invisibility,
	Count
}
