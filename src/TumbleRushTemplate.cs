/*
 * Holds branding text, player metadata, image resource paths and feature flags in an asset. A
 * lazily loaded, cached static accessor exposes it. When the asset is missing, the accessor falls
 * back to an in-memory instance that carries the field defaults.
 */
using UnityEngine;

/// <summary>
/// Template-level configuration for branding and prepared features.
/// Keep this asset in Resources so it can be loaded at runtime.
/// </summary>
[CreateAssetMenu(fileName = "TumbleRushTemplateSettings", menuName = "Eltavan/TUMBLE RUSH/Template Settings")]
public sealed class TumbleRushTemplateSettings : ScriptableObject
{
    public bool localWifiDemoAvailable;

    [Header("Demo branding")]
    public string openingMark = "ELTAVAN";
    public string studioName = "ELTAVAN STUDIOS";
    public string gameTitle = "TUMBLE RUSH";
    public string conceptVersion = "V0.1";

    [Header("Unity player metadata")]
    public string companyName = "Eltavan Studios";
    public string productName = "Tumble Rush";
    public string bundleVersion = "0.1.0";
    public string applicationIdentifier = "com.eltavangames.tumblerush";

    [Header("Brand image resources")]
    [Tooltip("Resource path without extension, relative to an Assets/Resources folder.")]
    public string openingSplashResource = "EltavanSplash";
    [Tooltip("Resource path without extension, relative to an Assets/Resources folder.")]
    public string gameTitleResource = "TumbleRushTitle";

    [Header("Template feature presentation")]
    public bool trainingAvailable = true;
    public bool botRaceDemoAvailable = true;
    public bool onlineIsPresentationOnly = true;
    public bool rankedIsPresentationOnly = true;
}

public static class TumbleRushTemplate
{
    private const string ResourcePath = "TumbleRushTemplateSettings";
    private static TumbleRushTemplateSettings current;

    public static TumbleRushTemplateSettings Settings
    {
        get
        {
            // A destroyed cached instance compares false, so it is reloaded instead of returned.
            if (current) return current;
            current = Resources.Load<TumbleRushTemplateSettings>(ResourcePath);
            if (current) return current;

            // The fallback is created once and cached, so the warning is logged once per cache
            // lifetime; HideAndDontSave keeps it hidden and out of saved scenes.
            current = ScriptableObject.CreateInstance<TumbleRushTemplateSettings>();
            current.hideFlags = HideFlags.HideAndDontSave;
            Debug.LogWarning("[Template] Resources/TumbleRushTemplateSettings.asset was not found. Using the original Eltavan Studios demo defaults.");
            return current;
        }
    }

    /// <summary>
    /// Clears the cache so the next Settings access loads the asset again, for example after it has
    /// been added or edited.
    /// </summary>
    public static void Reload() { current = null; }
}
