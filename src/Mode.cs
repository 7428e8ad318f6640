/// <summary>
/// Three modes: Menu is 0, Inventory is 1 and Skills is 2.
/// </summary>
public enum Mode
{
	Menu,
	Inventory,
	Skills
}
