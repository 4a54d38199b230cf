/*
 * Plays one generated jump sound for runners through a shared object created on first use. Play
 * ignores inactive or immobile runners and paused or silent audio. PlayRunner then sends the human
 * runner to a non-spatial voice and nearby bots to the first free of four 3D voices. Voices are
 * stopped and freed while time or audio is paused.
 */
#nullable disable
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public sealed class RunnerJumpAudio : MonoBehaviour
{
    const int VoiceCount = 5;
    [Range(0f, 1f)] public float playerVolume = .52f;
    [Range(0f, 1f)] public float botVolume = .16f;
    [Min(1f)] public float botAudibleDistance = 18f;

    static RunnerJumpAudio instance;
    readonly AudioSource[] voices = new AudioSource[VoiceCount];
    readonly float[] busyUntil = new float[VoiceCount];
    AudioClip clip;
    uint variation;

    public int PlayedCount { get; private set; }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetStatics() { instance = null; }

    void Awake()
    {
        // Keeps a single instance: a later copy destroys its own GameObject, and ResetStatics
        // clears the reference at startup.
        if (instance && instance != this) { Destroy(gameObject); return; }
        instance = this;
        clip = CreateClip();
        for (int i = 0; i < VoiceCount; ++i)
        {
            GameObject child = new GameObject(i == 0 ? "Human jump" : "Nearby jump " + i);
            child.transform.SetParent(transform, false);
            AudioSource source = child.AddComponent<AudioSource>();
            source.playOnAwake = false; source.loop = false; source.clip = clip;
            source.spatialBlend = i == 0 ? 0f : 1f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 2f; source.maxDistance = botAudibleDistance;
            source.dopplerLevel = 0f; source.priority = i == 0 ? 48 : 150;
            source.reverbZoneMix = 0f;
            voices[i] = source;
        }
    }

    public static void Play(Player runner)
    {
        if (!runner || !runner.MovementEnabled || !runner.isActiveAndEnabled ||
            Time.timeScale <= 0f || AudioListener.pause || AudioListener.volume <= 0f) return;
        if (!instance) new GameObject("Runner jump audio").AddComponent<RunnerJumpAudio>();
        instance.PlayRunner(runner);
    }

    void PlayRunner(Player runner)
    {
        int slot = 0;
        // A bot is heard only when a main camera is within botAudibleDistance and one of voices 1
        // to 4 is free; otherwise its jump is silent.
        if (runner.IsBot)
        {
            Camera view = Camera.main;
            if (!view || (view.transform.position - runner.transform.position).sqrMagnitude >
                         botAudibleDistance * botAudibleDistance) return;
            slot = -1;
            for (int i = 1; i < VoiceCount; ++i)
                if (Time.unscaledTime >= busyUntil[i]) { slot = i; break; }
            if (slot < 0) return;
        }
        AudioSource voice = voices[slot];
        voice.transform.position = runner.transform.position;
        variation++;
        // variation cycles the pitch through .99, 1.00, 1.01, 1.02 and .98. busyUntil adds the
        // clip length divided by pitch, in unscaled time.
        voice.pitch = .98f + (variation % 5u) * .01f;
        voice.volume = runner.IsBot ? botVolume : playerVolume;
        voice.maxDistance = botAudibleDistance;
        busyUntil[slot] = Time.unscaledTime + clip.length / voice.pitch;
        voice.Play(); PlayedCount++;
    }

    void Update()
    {
        if (Time.timeScale > 0f && !AudioListener.pause) return;
        for (int i = 0; i < VoiceCount; ++i) { voices[i].Stop(); busyUntil[i] = 0f; }
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
        if (clip) Destroy(clip);
    }

    static AudioClip CreateClip()
    {
        const int rate = 24000;
        // The clip is 4560 samples, .19 s at 24000 Hz.
        float[] data = new float[Mathf.RoundToInt(rate * .19f)];
        double phase = 0;
        for (int i = 0; i < data.Length; ++i)
        {
            float progress = (float)i / (data.Length - 1);
            float time = i / (float)rate;
            // Frequency sweeps from 220 Hz up to 640 Hz at 62.5% of the clip and back down to
            // about 467 Hz. Accumulating phase keeps the wave continuous as frequency changes.
            float frequency = 220f + 420f * Mathf.Sin(progress * Mathf.PI * .8f);
            phase += Math.PI * 2d * frequency / rate;
            float attack = Mathf.SmoothStep(0f, 1f, time / .014f);
            float release = 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(.8f, 1f, progress));
            // The level is shaped by a 14 ms attack, a (1 - progress)^1.5 decay and a release over
            // the last 20%.
            float envelope = attack * Mathf.Pow(1f - progress, 1.5f) * release;
            // Upper harmonics are muted as the sound decays.
            float tone = 1f - .65f * progress;
            float wave = (float)(.70 * Math.Sin(phase) +
                                 tone * (.075 * Math.Sin(phase * 2) + .018 * Math.Sin(phase * 3)));
            // Wave amplitude is at most .70 + .075 + .018 = .793, so samples stay within about
            // ±.57.
            data[i] = .72f * envelope * wave;
        }
        AudioClip result = AudioClip.Create("Eltavan Original - Rounded Jump v3", data.Length, 1, rate, false);
        result.SetData(data, 0);
        return result;
    }
}
