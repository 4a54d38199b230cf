/*
 * Loads every clip under Resources/MatchMusic, sorts them by name and plays them one at a time in
 * shuffled order on a non-looping 2D AudioSource that it adds to its own object. Update sets the
 * volume each frame from the shared music level and starts the next clip once the current one
 * stops. Mute is not a separate flag: it writes the shared music level as 0 or 1.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Plays one random match song at a time without repetition; toggle keeps choice for next course.</summary>
public class MatchMusicPlayer : MonoBehaviour
{
    const string MutedKey = "TumbleRush.MatchMusic.Muted";
    const float MusicVolume = 0.72f;

    public bool Muted => SavedMuted;
    /// <summary>
    /// Any music level at or below zero counts as muted.
    /// </summary>
    public static bool SavedMuted => GameAudioSettings.Music <= 0f;
    public static void SaveMuted(bool muted)
    {
        // Unmuting writes 1, so any level between 0 and 1 is replaced by full volume.
        GameAudioSettings.Music = muted ? 0 : 1;
        GameAudioSettings.Flush();
    }

    AudioClip[] tracks;
    AudioSource source;
    readonly List<int> order = new List<int>();
    int cursor;
    int lastIndex = -1;

    void Awake()
    {
        tracks = Resources.LoadAll<AudioClip>("MatchMusic");
        if (tracks == null || tracks.Length == 0) return;
        // Ordinal sorting gives the clips a fixed index order whatever order they load in, so
        // shuffled indices point at a stable list.
        System.Array.Sort(tracks, (a, b) => string.CompareOrdinal(a.name, b.name));
        source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.loop = false;
        source.spatialBlend = 0f;
        source.priority = 36;
        // With these two flags, AudioListener pause and volume have no effect; only MusicVolume
        // times the music level sets loudness.
        source.ignoreListenerPause = true;
        source.ignoreListenerVolume = true;
        source.volume = MusicVolume * GameAudioSettings.Music;
        Refill();
        PlayNext();
    }

    void Refill()
    {
        order.Clear();
        for (int i = 0; i < tracks.Length; i++) order.Add(i);
        // Fisher–Yates shuffle that swaps each slot with a random slot at or below it; the integer
        // Random.Range excludes its max, so i + 1 lets a slot stay put.
        for (int i = order.Count - 1; i > 0; --i)
        {
            int swap = Random.Range(0, i + 1);
            int value = order[i]; order[i] = order[swap]; order[swap] = value;
        }
        // Avoid back-to-back repeats across the refill boundary.
        if (order.Count > 1 && order[0] == lastIndex)
        {
            // With a single track the swap is skipped, so that track repeats.
            int first = order[0];
            order[0] = order[1];
            order[1] = first;
        }
        cursor = 0;
    }

    void PlayNext()
    {
        if (source == null || tracks == null || tracks.Length == 0) return;
        // lastIndex still holds the clip that just finished, so Refill can keep it out of the new
        // first slot.
        if (cursor >= order.Count) Refill();
        lastIndex = order[cursor++];
        source.clip = tracks[lastIndex];
        source.Play();
    }

    public void SetMuted(bool muted)
    {
        SaveMuted(muted);
        if (source != null) source.volume = MusicVolume * GameAudioSettings.Music;
    }

    void Update()
    {
        if (source == null) return;
        source.volume = MusicVolume * GameAudioSettings.Music;
        // isPlaying turns false when a non-looping clip ends, which advances the playlist.
        if (!source.isPlaying) PlayNext();
    }
}
