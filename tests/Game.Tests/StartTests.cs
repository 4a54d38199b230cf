/*
 * Checks a cold start: after 4 s the studio splash shows, after 6.4 s more the lobby shows its
 * main buttons and coins, and PLAY opens the mode choice.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void SplashThenLobbyWithPlay()
    {
        Headless.Start(Play.NewData());
        Headless.Wait(4f);
        Assert.True(Play.Shows("ELTAVAN STUDIOS"));
        Assert.True(Play.Shows("PRESENTS"));
        Headless.Wait(6.4f);
        foreach (string text in new[] { "SHOP", "PASS", "CHARACTERS", "LUCKY WHEELS", "SETTINGS", "COINS", "PLAY" })
            Assert.True(Play.Shows(text), text + " missing:\n" + Headless.ScreenText());
        Play.Click("PLAY");
        Assert.True(Play.Shows("CHOOSE A MODE"));
    }
}
