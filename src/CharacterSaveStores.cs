/*
 * Two ICharacterSaveStore implementations: one forwards each call to Unity PlayerPrefs, the other
 * keeps strings in an ordinal dictionary and counts writes and saves.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Thin local device persistence boundary; validation lives in CharacterInventory.</summary>
public sealed class PlayerPrefsCharacterSaveStore : ICharacterSaveStore
{
    public string GetString(string key, string defaultValue) { return PlayerPrefs.GetString(key, defaultValue); }
    public void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }
    public void Save() { PlayerPrefs.Save(); }
}

public sealed class MemoryCharacterSaveStore : ICharacterSaveStore
{
    private readonly Dictionary<string, string> values = new Dictionary<string, string>(System.StringComparer.Ordinal);
    public int WriteCount { get; private set; }
    public int SaveCount { get; private set; }
    /// <summary>
    /// A missing key returns the caller's default.
    /// </summary>
    public string GetString(string key, string defaultValue) { return values.TryGetValue(key, out string value) ? value : defaultValue; }
    public void SetString(string key, string value) { values[key] = value; WriteCount++; }
    /// <summary>
    /// Only counts calls; values live in the dictionary alone.
    /// </summary>
    public void Save() { SaveCount++; }
}
