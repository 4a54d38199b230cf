/*
 * Serializable spin prize entry holding rarity, a weight and a duplicate coin amount.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class SpinReward
{
    public string id;
    public RewardRarity rarity;
    [Min(1)] public int weight;
    [Min(0)] public int duplicateCoins;

    public string Name
    {
        get
        {
            // Uses SpinText.T(id) when CharacterCatalog.Get returns null or its Name is null.
            return CharacterCatalog.Get(id)?.Name ?? SpinText.T(id);
        }
    }
}
