// Stand-in for the game engine (headless): Application and SystemLanguage.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string dataPath;

        // Setting null or empty picks a fresh temporary folder.
        public static string persistentDataPath
        {
            // On first read this makes a new temp folder with a random name, so the path differs
            // on every run unless it is set. Unity gives a fixed per-application folder.
            get => dataPath ??= NewTempFolder();
            internal set => dataPath = string.IsNullOrEmpty(value) ? NewTempFolder() : Path.GetFullPath(value);
        }
        public static bool isMobilePlatform { get; internal set; }
        public static SystemLanguage systemLanguage { get; internal set; } = SystemLanguage.English;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;

        private static string NewTempFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "unity-standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Hindi = 42,
        Unknown = 43,
        Hungarian = 18,
    }
}
