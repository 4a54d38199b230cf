/*
 * Plays clips from Resources/MenuMusic in shuffled order on two AudioSources that swap roles: one
 * plays, the other fades in the next song. Update drives everything. When the playing clip is near
 * its end it starts a linear crossfade. When the fade finishes it swaps the sources. If a clip
 * stops without a crossfade, it starts the next clip directly. Each new track is announced: its
 * prettified title and start time are exposed for display. Its name is saved to PlayerPrefs so
 * that the next shuffle, even in a later session, does not open with the same song.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Shuffled menu songs without back-to-back repeats, with short crossfades and on-screen track names.</summary>
public class MenuMusicPlayer : MonoBehaviour
{
    const string LastTrackKey = "TumbleRush.MenuMusic.LastTrack";
    const float MusicVolume = 0.72f;
    const float CrossfadeSeconds = 0.85f;
    const float AnnouncementSeconds = 4.2f;

    AudioClip[] tracks;
    AudioSource active;
    AudioSource incoming;
    readonly List<int> order = new List<int>();
    int cursor;
    bool crossfading;
    float crossfadeBegan;
    float lastStartTime;
    /// <summary>
    /// Starting at -100 makes AnnouncementAge far larger than the 4.2 s AnnouncementDuration before
    /// any track has played.
    /// </summary>
    float announcementBegan = -100f;
    string currentTitle = "";

    public string CurrentTitle => currentTitle;
    public float AnnouncementAge => Time.unscaledTime - announcementBegan;
    public float AnnouncementDuration => AnnouncementSeconds;

    void Awake()
    {
        tracks = Resources.LoadAll<AudioClip>("MenuMusic");
        if (tracks == null || tracks.Length == 0)
        {
            Debug.LogWarning("[MenuMusic] Nenhuma faixa encontrada em Resources/MenuMusic.");
            // Disabling the component stops Update; active stays null.
            enabled = false;
            return;
        }
        Array.Sort(tracks, (a, b) => string.CompareOrdinal(a.name, b.name));
        active = CreateSource();
        incoming = CreateSource();
        // The clip name saved in an earlier session is the one to keep out of the first slot.
        Refill(PlayerPrefs.GetString(LastTrackKey, ""));
        StartTrack(active, TakeNextIndex(), MusicVolume);
    }

    AudioSource CreateSource()
    {
        AudioSource source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.loop = false;
        source.spatialBlend = 0f;
        source.priority = 32;
        source.ignoreListenerPause = true;
        source.ignoreListenerVolume = true;
        source.volume = 0f;
        return source;
    }

    void Refill(string avoid)
    {
        order.Clear();
        for (int i = 0; i < tracks.Length; i++) order.Add(i);
        for (int i = order.Count - 1; i > 0; --i)
        {
            int swap = UnityEngine.Random.Range(0, i + 1);
            int value = order[i];
            order[i] = order[swap];
            order[swap] = value;
        }
        // The saved value is a clip name, so the check compares names, not indices. The first
        // later entry with a different name is swapped to the front; if every name matches, the
        // order is left as it is.
        if (order.Count > 1 && !string.IsNullOrEmpty(avoid) && tracks[order[0]].name == avoid)
        {
            for (int i = 1; i < order.Count; i++)
                if (tracks[order[i]].name != avoid) { (order[0], order[i]) = (order[i], order[0]); break; }
        }
        cursor = 0;
    }

    int TakeNextIndex(string avoid = "")
    {
        // The avoid name matters only when a new shuffle is needed; in mid-shuffle the next entry
        // is returned as is.
        if (cursor >= order.Count) Refill(avoid);
        return order[cursor++];
    }

    void StartTrack(AudioSource source, int index, float volume)
    {
        source.clip = tracks[index];
        // A direct start goes straight to full volume, unlike the crossfade path.
        source.volume = volume * GameAudioSettings.Music;
        source.Play();
        lastStartTime = Time.unscaledTime;
        Announce(source.clip);
    }

    void Announce(AudioClip clip)
    {
        currentTitle = PrettyTitle(clip.name);
        announcementBegan = Time.unscaledTime;
        // The name is saved on every announcement, so the next launch can avoid it.
        PlayerPrefs.SetString(LastTrackKey, clip.name);
        PlayerPrefs.Save();
        Debug.Log("[MenuMusic] Tocando: " + currentTitle + " | " + clip.length.ToString("0.0") + "s");
    }

    string PrettyTitle(string raw)
    {
        // Underscores become spaces, empty pieces are dropped and only each first letter is
        // uppercased: "night_drive__mix" becomes "Night Drive Mix".
        string[] words = raw.Replace('_', ' ').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < words.Length; i++)
            if (words[i].Length > 0) words[i] = char.ToUpperInvariant(words[i][0]) + words[i].Substring(1);
        return string.Join(" ", words);
    }

    void BeginCrossfade()
    {
        // The outgoing clip's name is passed so that, if this call reshuffles, the new order does
        // not begin with it.
        int next = TakeNextIndex(active.clip ? active.clip.name : "");
        incoming.clip = tracks[next];
        incoming.volume = 0f;
        incoming.Play();
        crossfadeBegan = Time.unscaledTime;
        crossfading = true;
        Announce(incoming.clip);
    }

    void Update()
    {
        if (active == null || tracks == null || tracks.Length == 0) return;

        if (crossfading)
        {
            // t rises linearly from 0 to 1. At 0.425 s, t = 0.5 and both sources play at half of
            // MusicVolume times the music level.
            float t = Mathf.Clamp01((Time.unscaledTime - crossfadeBegan) / CrossfadeSeconds);
            active.volume = MusicVolume * GameAudioSettings.Music * (1f - t);
            incoming.volume = MusicVolume * GameAudioSettings.Music * t;
            if (t >= 1f)
            {
                active.Stop();
                active.clip = null;
                (active, incoming) = (incoming, active);
                incoming.volume = 0f;
                crossfading = false;
                lastStartTime = Time.unscaledTime;
            }
            return;
        }

        active.volume = MusicVolume * GameAudioSettings.Music;
        // The fade starts when 0.93 s or less remains (0.85 + 0.08), so it ends at about the time
        // the clip does.
        if (active.isPlaying && active.clip && active.clip.length - active.time <= CrossfadeSeconds + 0.08f)
            BeginCrossfade();
        else if (!active.isPlaying && Time.unscaledTime - lastStartTime > 0.65f)
            StartTrack(active, TakeNextIndex(active.clip ? active.clip.name : ""), MusicVolume);
    }
}
