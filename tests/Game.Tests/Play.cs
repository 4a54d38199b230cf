using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game through the stand-in as the host does, and reads what it draws.</summary>
static class Play
{
    public static string NewData() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tr-tests-" + Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>Starts the game (splash first) and waits until the lobby is up.</summary>
    public static string ToLobby(string data = null, bool mobile = false, SystemLanguage? language = null)
    {
        data ??= NewData();
        Headless.Start(data, mobile, language);
        Headless.Wait(10.4f);
        return data;
    }

    public static bool Shows(string text) => Headless.Screen.Any(e => (e.Text ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);

    public static void Click(string text) => Assert.True(Headless.Click(text), "nothing on the screen shows \"" + text + "\":\n" + Headless.ScreenText());

    /// <summary>Runs frames until the condition holds; fails after the given seconds of game time.</summary>
    public static void Until(Func<bool> condition, float seconds, string what)
    {
        for (int frames = Mathf.CeilToInt(seconds * 60f); frames > 0; frames--)
        {
            if (condition()) return;
            Headless.Frame();
        }
        Assert.True(condition(), "timed out waiting for " + what);
    }

    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();
}
