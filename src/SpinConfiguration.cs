/*
 * Holds the reward lists for the skin and ability wheels as an editable asset; the field
 * initialisers are the defaults a fresh instance carries.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Eltavan/Rewards/Spin configuration")]
public sealed class SpinConfiguration : ScriptableObject
{
    public bool oneSharedDailySpin;
    /// <summary>
    /// Weights sum to 100, so each is its percentage chance; ids must exist in CharacterCatalog for
    /// Valid to pass.
    /// </summary>
    public SpinReward[] skins = new[]
    {
        new SpinReward { id = "gelatinoso", rarity = RewardRarity.Common, weight = 40, duplicateCoins = 20 },
        new SpinReward { id = "cartoon-boy", rarity = RewardRarity.Rare, weight = 35, duplicateCoins = 40 },
        new SpinReward { id = "tiny-builder", rarity = RewardRarity.Legendary, weight = 20, duplicateCoins = 100 },
        new SpinReward { id = "tiny-doctor", rarity = RewardRarity.Pro, weight = 5, duplicateCoins = 200 }
    };
    public SpinReward[] abilities = new[]
    {
        new SpinReward { id = "trip", rarity = RewardRarity.Rare, weight = 75 },
        new SpinReward { id = "push", rarity = RewardRarity.Legendary, weight = 25 }
    };
}
