/// <summary>
/// Thirteen skills numbered 0 to 12; the trailing Count equals 13.
/// </summary>
public enum Skill
{
	Str,
	Dex,
	Int,
	MaxHealth,
	MaxMana,
	Blade,
	Blunt,
	Bow,
	Speed,
	Block,
	Dodge,
	Awareness,
	Tracking,
	Count
}
