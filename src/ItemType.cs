/// <summary>
/// Nine item kinds numbered 0 to 8; the trailing Count equals 9.
/// </summary>
public enum ItemType
{
	Weapon,
	Armour,
	Food,
	LightSource,
	MagicRune,
	MagicPotion,
	MagicScroll,
	Book,
	Map,
	Count
}
