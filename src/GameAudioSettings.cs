using UnityEngine;

/// <summary>
/// The saved music and game-sounds levels (0..1). Music is read by the music players each frame;
/// the game-sounds level is what the effects hear, through AudioListener.volume (the music
/// players ignore the listener volume).
/// </summary>
public static class GameAudioSettings
{
    const string MusicKey = "TumbleRush.Audio.Music";
    const string EffectsKey = "TumbleRush.Audio.Effects";

    static bool loaded;
    static float music = 1f, effects = 1f;

    public static float Music
    {
        get { Load(); return music; }
        set { Load(); music = Mathf.Clamp01(value); }
    }

    static float Effects
    {
        get { Load(); return effects; }
        set { Load(); effects = Mathf.Clamp01(value); AudioListener.volume = effects; }
    }

    static void Load()
    {
        if (loaded) return;
        loaded = true;
        music = Mathf.Clamp01(PlayerPrefs.GetInt(MusicKey, 100) / 100f);
        effects = Mathf.Clamp01(PlayerPrefs.GetInt(EffectsKey, 100) / 100f);
        AudioListener.volume = effects;
    }

    public static void Flush()
    {
        Load();
        PlayerPrefs.SetInt(MusicKey, Mathf.RoundToInt(music * 100f));
        PlayerPrefs.SetInt(EffectsKey, Mathf.RoundToInt(effects * 100f));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// One settings row: the level's name and value on the left, its slider on the right. A change
    /// is applied and saved at once. Null slider styles fall back to the current skin's.
    /// </summary>
    public static void DrawRow(Rect row, bool music, GUIStyle label, GUIStyle slider, GUIStyle thumb)
    {
        float level = music ? Music : Effects;
        string title = L10n.T(music ? "settings.music_volume" : "settings.effects_volume");
        GUI.Label(new Rect(row.x, row.y, row.width * .45f, row.height), title + "  " + Mathf.RoundToInt(level * 100f) + "%", label);
        Rect track = new Rect(row.x + row.width * .48f, row.y + row.height * .5f - 9f, row.width * .52f, 18f);
        float changed = GUI.HorizontalSlider(track, level, 0f, 1f, slider ?? GUI.skin.horizontalSlider, thumb ?? GUI.skin.horizontalSliderThumb);
        if (Mathf.Abs(changed - level) < .001f) return;
        if (music) Music = changed; else Effects = changed;
        Flush();
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics() { loaded = false; }
}
