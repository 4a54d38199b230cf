/// <summary>
/// Reward rarity tiers numbered 0 to 3, with Pro after Legendary.
/// </summary>
public enum RewardRarity
{
	Common,
	Rare,
	Legendary,
	Pro
}
