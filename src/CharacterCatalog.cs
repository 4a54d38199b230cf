/*
 * Holds a fixed, read-only list of characters, each with an ID, a non-negative coin price and two
 * resource paths, and finds one by exact ordinal ID match. Name and description are not stored;
 * they are looked up as text keys built from the ID on each read. Get returns null for a null,
 * empty or unknown ID, which callers use as the test for a known character.
 */
using System.Collections.Generic;

/// <summary>Static, stable definitions only. A Unity surface cannot affect identity, cost, or resources.</summary>
public sealed class CharacterDefinition
{
    public string Id { get; private set; }
    /// <summary>
    /// The key is rebuilt on every read, e.g. "characters.cartoon-boy.name" for ID "cartoon-boy".
    /// </summary>
    public string Name => CharacterText.T("characters." + Id + ".name");
    public string Description => CharacterText.T("characters." + Id + ".description");
    public int PriceCoins { get; private set; }
    public string PrefabResourcePath { get; private set; }
    public string PortraitResourcePath { get; private set; }

    public CharacterDefinition(string id, int priceCoins, string prefabResourcePath, string portraitResourcePath)
    {
        if (string.IsNullOrEmpty(id)) throw new System.ArgumentException("A stable character ID is required.", "id");
        if (priceCoins < 0) throw new System.ArgumentOutOfRangeException("priceCoins");
        Id = id;
        PriceCoins = priceCoins;
        PrefabResourcePath = prefabResourcePath;
        PortraitResourcePath = portraitResourcePath;
    }
}

public static class CharacterCatalog
{
    /// <summary>
    /// Must name an entry in the list below, since the inventory grants it for free and falls back
    /// to it.
    /// </summary>
    public const string DefaultId = "gelatinoso";
    /// <summary>
    /// The order here is also the order in which owned IDs are written to saves.
    /// </summary>
    private static readonly IReadOnlyList<CharacterDefinition> definitions = System.Array.AsReadOnly(new[]
    {
        new CharacterDefinition("gelatinoso", 0, "MeshyRunner", "Characters/Portraits/Gelatinoso"),
        new CharacterDefinition("cartoon-boy", 500, "Characters/CartoonBoy", "Characters/Portraits/CartoonBoy"),
        new CharacterDefinition("tiny-builder", 500, "Characters/TinyBuilder", "Characters/Portraits/TinyBuilder"),
        new CharacterDefinition("tiny-doctor", 500, "Characters/TinyDoctor", "Characters/Portraits/TinyDoctor")
    });

    public static IReadOnlyList<CharacterDefinition> All => definitions;
    public static CharacterDefinition Get(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        for (int i = 0; i < definitions.Count; i++)
            if (string.Equals(definitions[i].Id, id, System.StringComparison.Ordinal)) return definitions[i];
        return null;
    }
}
