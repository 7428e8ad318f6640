/// <summary>
/// An internal class with an empty public constructor and no fields or other members.
/// </summary>
internal class Placeholder
{
	public Placeholder()
	{
	}
}
