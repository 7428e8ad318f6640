/// <summary>
/// Three tile kinds: Wall is 0, Floor is 1 and Abyss is 2.
/// </summary>
public enum TileType
{
	Wall,
	Floor,
	Abyss
}
