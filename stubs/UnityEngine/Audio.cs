// Stand-in for the game engine (headless): audio clips, audio sources playing on unscaled time, the audio listener.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public sealed class AudioClip : Object
    {
        internal int samples, channels, frequency;
        internal bool stream;
        internal float[] Data;

        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            var clip = new AudioClip();
            clip.name = name;
            clip.samples = Math.Max(0, lengthSamples); clip.channels = Math.Max(1, channels); clip.frequency = frequency; clip.stream = stream;
            clip.Data = new float[(long)clip.samples * clip.channels];
            return clip;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0) return false;
            long start = (long)offsetSamples * channels;
            for (long i = 0; i < data.Length && start + i < Data.Length; i++) Data[start + i] = data[i];
            return true;
        }

        protected internal override Object CloneObject()
        {
            AudioClip copy = (AudioClip)base.CloneObject();
            copy.Data = (float[])Data.Clone();
            return copy;
        }
    }

    public class AudioSource : Behaviour
    {
        private bool playing;
        private float startedAt;
        internal int PlayCount;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float reverbZoneMix { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }

        public void Play()
        {
            if (clip == null) { playing = false; return; }
            playing = true; startedAt = Time.unscaledTime; PlayCount++;
        }
        public void Stop() { playing = false; }

        /// <summary>
        /// Play position here is only unscaled real time since Play, so pitch and
        /// AudioListener.pause have no effect. In Unity, pitch changes playback speed and the
        /// listener pause halts sources.
        /// </summary>
        private float Elapsed { get { return Math.Max(0f, Time.unscaledTime - startedAt); } }

        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null) return false;
                if (loop) return clip.length > 0f;
                return Elapsed < clip.length;
            }
        }

        public float time
        {
            get
            {
                if (!playing || clip == null) return 0f;
                float len = clip.length;
                if (len <= 0f) return 0f;
                float t = Elapsed;
                if (loop) return t % len;
                return t < len ? t : 0f;
            }
        }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
        internal static void ResetInternal() { pause = false; volume = 1f; }
    }
}
