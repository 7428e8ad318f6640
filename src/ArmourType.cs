/// <summary>
/// Five armour slots with implicit values 0 to 4; the trailing Count equals 5.
/// </summary>
public enum ArmourType
{
	Shoes,
	Trousers,
	Armour,
	Helmet,
	Shield,
	Count
}
