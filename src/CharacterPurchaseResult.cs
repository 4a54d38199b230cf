/// <summary>
/// Outcomes of a character purchase: success, or the reason it was refused.
/// </summary>
public enum CharacterPurchaseResult
{
	Success,
	AlreadyOwned,
	InsufficientCoins,
	UnknownCharacter
}
