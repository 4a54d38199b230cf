/*
 * Serves the reward wheels from a SpinConfiguration loaded from Resources, or from a hidden
 * default instance when none exists. Valid checks a wheel before Pick maps a sample in [0,1) to an
 * index chosen in proportion to weight. Chance gives one entry's share of the total weight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SpinCatalog
{
    private static SpinConfiguration config;
    public static SpinConfiguration Configuration
    {
        get
        {
            // A cached config that was destroyed compares false and is loaded again.
            if (!config) config = Resources.Load<SpinConfiguration>("SpinConfiguration");
            if (!config)
            {
                config = ScriptableObject.CreateInstance<SpinConfiguration>();
                config.hideFlags = HideFlags.HideAndDontSave;
            }
            return config;
        }
    }
    /// <summary>
    /// Any wheel value other than Skins returns the abilities list.
    /// </summary>
    public static IReadOnlyList<SpinReward> Rewards(SpinWheel wheel)
    { return wheel == SpinWheel.Skins ? Configuration.skins : Configuration.abilities; }

    public static bool Valid(SpinWheel wheel)
    {
        if (wheel != SpinWheel.Skins && wheel != SpinWheel.Abilities) return false;
        IReadOnlyList<SpinReward> rewards = Rewards(wheel);
        if (rewards == null || rewards.Count == 0) return false;
        HashSet<string> ids = new HashSet<string>();
        foreach (SpinReward reward in rewards)
        {
            if (reward == null || string.IsNullOrEmpty(reward.id) || reward.weight <= 0
                || reward.duplicateCoins < 0 || !ids.Add(reward.id)) return false;
            if (wheel == SpinWheel.Skins ? CharacterCatalog.Get(reward.id) == null : !KnownAbility(reward.id)) return false;
        }
        return true;
    }
    public static bool KnownAbility(string id) { return id == "trip" || id == "push"; }
    public static double Chance(SpinWheel wheel, int index)
    {
        IReadOnlyList<SpinReward> rewards = Rewards(wheel);
        double total = 0;
        foreach (SpinReward reward in rewards) total += reward.weight;
        // Valid is not checked here; with the default skin weights 40/35/20/5, index 3 gives 5/100
        // = 0.05.
        return rewards[index].weight / total;
    }
    public static int Pick(SpinWheel wheel, double unitSample)
    {
        if (!Valid(wheel) || double.IsNaN(unitSample) || unitSample < 0d || unitSample >= 1d)
            throw new ArgumentOutOfRangeException("unitSample");
        IReadOnlyList<SpinReward> rewards = Rewards(wheel);
        double total = 0;
        foreach (SpinReward reward in rewards) total += reward.weight;
        // Walks the cumulative weights: for skins 40/35/20/5 a sample of 0.80 gives cursor 80,
        // which stays non-negative after 40 and 35 and turns negative at the third entry,
        // returning index 2.
        double cursor = unitSample * total;
        for (int i = 0; i < rewards.Count; i++)
        {
            cursor -= rewards[i].weight;
            if (cursor < 0) return i;
        }
        // Reached only if rounding leaves the cursor at or above zero after the last weight.
        return rewards.Count - 1;
    }
    public static SpinReward Skin(string id)
    {
        foreach (SpinReward reward in Rewards(SpinWheel.Skins)) if (reward.id == id) return reward;
        return null;
    }
    public static Color Color(RewardRarity rarity)
    {
        switch (rarity)
        {
            case RewardRarity.Legendary: return new Color(1f, .70f, .18f);
            case RewardRarity.Rare: return new Color(.32f, .51f, 1);
            case RewardRarity.Common: return new Color(.24f, .79f, .85f);
            default: return new Color(.95f, .29f, .72f);
        }
    }
    /// <summary>
    /// Clears the cache at subsystem registration so entering play mode without a domain reload
    /// does not keep a stale asset.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void Reset() { config = null; }
}
