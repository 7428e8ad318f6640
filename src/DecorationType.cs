/// <summary>
/// Eight decoration kinds numbered 0 to 7 in order, so End is 6 and FoodTable is 7.
/// </summary>
public enum DecorationType
{
	Unusable,
	Chest,
	FountainHealth,
	FountainMana,
	Torch,
	Ladder,
	End,
	FoodTable
}
