/*
 * Keeps the coin balance, owned character IDs, equipped ID and spin-wheel state, and persists them
 * as one JSON record under a fixed key through an injected store. Equips, purchases and spins each
 * build the next values and pass them to Commit, which writes and saves before replacing the
 * in-memory state, so a throwing store leaves that state unchanged. Loading happens once in the
 * constructor. Empty, unparsable or other-version saves are ignored and the defaults stay.
 * LocalCharacterInventory wraps one lazily created PlayerPrefs-backed instance and supplies the
 * clock and random sample for spins.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Transactional owner of local economy, inventory, and equipped character understanding.</summary>
public sealed class CharacterInventory
{
    public const string SaveKey = "TumbleRush.Characters.LocalInventory.v1";
    public const int DataVersion = 1;
    public const int StartingCoins = 1250;
    private readonly ICharacterSaveStore store;
    /// <summary>
    /// Ordinal set that always holds DefaultId, added in the constructor.
    /// </summary>
    private HashSet<string> ownedIds = new HashSet<string>(System.StringComparer.Ordinal);
    private int coins = StartingCoins;
    private string selectedId = CharacterCatalog.DefaultId;
    private SpinSaveData spin = new SpinSaveData();

    public int Coins => coins;
    /// <summary>
    /// Checked on every read, so a selection that is not owned reports DefaultId.
    /// </summary>
    public string SelectedId => Owns(selectedId) ? selectedId : CharacterCatalog.DefaultId;

    public CharacterInventory(ICharacterSaveStore store)
    {
        if (store == null) throw new System.ArgumentNullException("store");
        this.store = store;
        // Granted before Load, so the free character is owned even with no save or a save that
        // omits it.
        ownedIds.Add(CharacterCatalog.DefaultId);
        Load();
    }

    public bool Owns(string id) { return CharacterCatalog.Get(id) != null && ownedIds.Contains(id); }
    public bool TryEquip(string id)
    {
        if (!Owns(id)) return false;
        // Re-equipping the current character returns true without writing.
        if (SelectedId == id) return true;
        Commit(coins, ownedIds, id);
        return true;
    }
    public CharacterPurchaseResult TryPurchase(string id)
    {
        var definition = CharacterCatalog.Get(id);
        if (definition == null) return CharacterPurchaseResult.UnknownCharacter;
        if (Owns(id)) return CharacterPurchaseResult.AlreadyOwned;
        if (coins < definition.PriceCoins) return CharacterPurchaseResult.InsufficientCoins;
        // A copy, so ownedIds stays unchanged until Commit has saved.
        var nextOwned = new HashSet<string>(ownedIds, System.StringComparer.Ordinal);
        nextOwned.Add(id);
        // Example: with 1250 coins, buying "cartoon-boy" at 500 commits 750 and keeps the current
        // selection.
        Commit(coins - definition.PriceCoins, nextOwned, SelectedId);
        return CharacterPurchaseResult.Success;
    }

    private void Load()
    {
        string json = store.GetString(SaveKey, null);
        if (string.IsNullOrWhiteSpace(json)) return;
        SaveData data;
        // Malformed JSON is treated like a missing save; only ArgumentException is caught.
        try { data = JsonUtility.FromJson<SaveData>(json); }
        catch (System.ArgumentException) { return; }
        if (data == null || data.version != DataVersion) return;
        // A negative saved balance becomes 0. Unknown saved IDs are dropped, and known ones join
        // the default already owned.
        coins = System.Math.Max(0, data.coins);
        if (data.ownedIds != null)
            for (int i = 0; i < data.ownedIds.Length; i++)
                if (CharacterCatalog.Get(data.ownedIds[i]) != null) ownedIds.Add(data.ownedIds[i]);
        selectedId = Owns(data.selectedId) ? data.selectedId : CharacterCatalog.DefaultId;
        if (data.spin != null) spin = data.spin;
    }

    private void Commit(int nextCoins, HashSet<string> nextOwned, string nextSelected, SpinSaveData nextSpin = null)
    {
        // Owned IDs are written in catalog order rather than set order, so the same ownership
        // always gives the same JSON.
        var ordered = new List<string>();
        foreach (var definition in CharacterCatalog.All)
            if (nextOwned.Contains(definition.Id)) ordered.Add(definition.Id);
        // A null nextSpin keeps the current spin state, which is what equips and purchases pass.
        var data = new SaveData { version = DataVersion, coins = nextCoins, ownedIds = ordered.ToArray(), selectedId = nextSelected, spin = nextSpin ?? spin };
        store.SetString(SaveKey, JsonUtility.ToJson(data));
        store.Save();
        // Memory changes only after Save returns.
        coins = nextCoins; ownedIds = nextOwned; selectedId = nextSelected; spin = data.spin;
    }

    [System.Serializable] private sealed class SaveData
    {
        public int version; public int coins; public string selectedId; public string[] ownedIds;
        public SpinSaveData spin;
    }

    /// <summary>
    /// A null reserved list counts as empty.
    /// </summary>
    public bool OwnsAbility(string id) { return SpinCatalog.KnownAbility(id) && System.Array.IndexOf(spin.reservedAbilities ?? System.Array.Empty<string>(), id) >= 0; }
    public bool CanSpin(SpinWheel wheel, System.DateTimeOffset utc)
    {
        if (!SpinCatalog.Valid(wheel)) return false;
        // In shared mode both wheels check sharedDay; otherwise each wheel checks its own field.
        string scheduled = SpinCatalog.Configuration.oneSharedDailySpin
            ? spin.sharedDay
            : wheel == SpinWheel.Skins ? spin.skinDay : spin.abilityDay;
        // A missing or invalid stored key allows a spin. Otherwise the key for utc must sort after
        // the stored one.
        return !BrasiliaSpinDay.Valid(scheduled) || string.CompareOrdinal(BrasiliaSpinDay.Key(utc), scheduled) > 0;
    }

    public SpinResult TrySpin(SpinWheel wheel, System.DateTimeOffset utc, double sample, out SpinReceipt receipt)
    {
        receipt = null;
        if (!SpinCatalog.Valid(wheel)) return SpinResult.InvalidCatalog;
        if (!CanSpin(wheel, utc)) return SpinResult.DailyUsed;
        int index = SpinCatalog.Pick(wheel, sample);
        var reward = SpinCatalog.Rewards(wheel)[index];
        // Checked before the reward is added, so it reflects ownership before this spin.
        bool duplicate = wheel == SpinWheel.Skins ? Owns(reward.id) : OwnsAbility(reward.id);
        var nextOwned = new HashSet<string>(ownedIds, System.StringComparer.Ordinal);
        var reserved = new List<string>(spin.reservedAbilities ?? System.Array.Empty<string>());
        // A skin is added even if already owned, which changes nothing. An ability is added only
        // when it is new, so the reserved list holds no duplicates.
        if (wheel == SpinWheel.Skins) nextOwned.Add(reward.id);
        else if (!duplicate) reserved.Add(reward.id);
        string key = BrasiliaSpinDay.Key(utc);
        // sharedDay is stamped on every spin, whichever wheel, so shared mode blocks both wheels
        // once either was spun that day.
        var nextSpin = new SpinSaveData
        {
            skinDay = wheel == SpinWheel.Skins ? key : spin.skinDay,
            abilityDay = wheel == SpinWheel.Abilities ? key : spin.abilityDay,
            sharedDay = key,
            lastRewardId = reward.id,
            reservedAbilities = reserved.ToArray()
        };
        // Only duplicate skins pay coins; a duplicate ability grants none.
        int granted = duplicate && wheel == SpinWheel.Skins ? reward.duplicateCoins : 0;
        // The sum is done in long and capped at int.MaxValue. granted is then recomputed, so the
        // receipt shows coins actually added. Example: at int.MaxValue − 10 with 50 duplicate
        // coins, it records 10.
        int nextCoins = (int)System.Math.Min((long)int.MaxValue, (long)coins + granted);
        granted = nextCoins - coins;
        Commit(nextCoins, nextOwned, SelectedId, nextSpin);
        receipt = new SpinReceipt { wheel = wheel, reward = reward, index = index, duplicate = duplicate, coinsGranted = granted };
        return SpinResult.Success;
    }
}

/// <summary>Static facade for the current immediate vertical slice.</summary>
public static class LocalCharacterInventory
{
    /// <summary>
    /// Created on first access and cleared at SubsystemRegistration, so a new play session reloads
    /// from PlayerPrefs.
    /// </summary>
    private static CharacterInventory current;
    /// <summary>
    /// One shared generator supplies the sample in [0, 1) for every spin.
    /// </summary>
    private static readonly System.Random spinRandom = new System.Random();
    private static CharacterInventory Current
    {
        get { if (current == null) current = new CharacterInventory(new PlayerPrefsCharacterSaveStore()); return current; }
    }
    public static string SelectedId => Current.SelectedId;
    public static int Coins => Current.Coins;
    public static bool Owns(string id) { return Current.Owns(id); }
    public static bool TryEquip(string id) { return Current.TryEquip(id); }
    public static CharacterPurchaseResult TryPurchase(string id) { return Current.TryPurchase(id); }
    public static bool OwnsAbility(string id) { return Current.OwnsAbility(id); }
    public static bool CanSpin(SpinWheel wheel) { return Current.CanSpin(wheel, System.DateTimeOffset.UtcNow); }
    public static SpinResult TrySpin(SpinWheel wheel, out SpinReceipt receipt)
    {
        return Current.TrySpin(wheel, System.DateTimeOffset.UtcNow, spinRandom.NextDouble(), out receipt);
    }
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetCachedInstance() { current = null; }
}
