/// <summary>
/// Where diamonds come from or are spent: each kind has its own received/spent counter in PlayerModel.
/// </summary>
public enum DiamondTransactionType
{
	Local,
	Server,
	Achievement,
	Fairy
}
