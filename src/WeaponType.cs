/// <summary>
/// Five weapon kinds numbered 0 to 4; the trailing Count equals 5.
/// </summary>
public enum WeaponType
{
	Blade,
	Blunt,
	Bow,
	MagicMissile,
	DeadlyTouch,
	Count
}
