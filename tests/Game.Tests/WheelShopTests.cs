/*
 * Drives the lucky wheels and the shop through the lobby and compares what is drawn with the
 * inventory and spin catalog. The helpers read the screen as a flat list of elements in draw
 * order: After reads the text a fixed number of elements past a label, which is how the wallet,
 * the odds and the reward rows are found, and Tap clicks the centre of an element. The wheel test
 * restarts on the same data folder to check that coins, rewards and used spins are kept.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class WheelShopTests
{
    static ScreenElement Shown(string text) => Headless.Screen.FirstOrDefault(e => e.Text == text);
    // The text drawn `skip` elements after the last element showing exactly `text` (rows come after the wheel).
    static string After(string text, int skip = 1)
    {
        var screen = Headless.Screen.ToList();
        int i = screen.FindLastIndex(e => e.Text == text);
        // Uses the last match, so rows drawn after the wheel win over earlier copies of a label;
        // null when the label is missing or the offset runs past the end.
        return i < 0 || i + skip >= screen.Count ? null : screen[i + skip].Text;
    }
    static ScreenElement Action => Headless.Screen.Last(e => e.Kind == "button"); // the page's spin button, drawn last
    static string ActionText => Headless.Screen.Last().Text; // its label
    static void Tap(ScreenElement e) => Headless.Click(e.Rect.x + e.Rect.width / 2f, e.Rect.y + e.Rect.height / 2f);
    /// <summary>
    /// The wallet amount is drawn right after the coins label.
    /// </summary>
    static string Wallet => After(CharacterText.T("common.coins"));

    static void ShowsOdds(SpinWheel wheel)
    {
        var rewards = SpinCatalog.Rewards(wheel);
        for (int i = 0; i < rewards.Count; i++)
            Assert.Equal((SpinCatalog.Chance(wheel, i) * 100).ToString("0.#", CultureInfo.CurrentCulture) + "%", After(rewards[i].Name, 2));
    }

    [Fact]
    public void LuckyWheelsSpinOncePerDayAndKeepTheResult()
    {
        string data = Play.ToLobby();
        Play.Click("LUCKY WHEELS");
        ShowsOdds(SpinWheel.Skins);
        int coins = LocalCharacterInventory.Coins;
        Assert.Equal(coins.ToString("N0"), Wallet);
        var skins = SpinCatalog.Rewards(SpinWheel.Skins);
        var ownedBefore = skins.Where(r => LocalCharacterInventory.Owns(r.id)).Select(r => r.id).ToList();
        // Reads the menu's private spin length by reflection so the waits below follow it.
        float spinSeconds = (float)typeof(MainMenu).GetField("SpinSeconds", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        Tap(Shown(SpinText.T("spin")));
        // A quarter second before the spin ends the button still says spinning; 0.3 s more lands
        // 0.05 s past the end.
        Headless.Wait(spinSeconds - .25f);
        Assert.Equal(SpinText.T("spinning"), ActionText);
        Headless.Wait(.3f);
        ScreenElement status = Shown(SpinText.T("new")) ?? Shown(SpinText.T("duplicate"));
        Assert.True(status != null, Headless.ScreenText());
        // The text drawn right after the status starts with the won reward's name.
        SpinReward won = skins.Single(r => After(status.Text).StartsWith(r.Name));
        bool duplicate = ownedBefore.Contains(won.id);
        Assert.Equal(duplicate ? SpinText.T("duplicate") : SpinText.T("new"), status.Text);
        // Coins only change when the reward was already owned.
        coins += duplicate ? won.duplicateCoins : 0;
        Assert.Equal(coins.ToString("N0"), Wallet);

        // A second spin of the same wheel today is refused.
        Assert.False(Action.Enabled);
        Assert.StartsWith(SpinText.T("tomorrow"), ActionText);
        // Tapping the disabled button changes neither the coins nor the label.
        Tap(Action);
        Assert.Equal(coins, LocalCharacterInventory.Coins);
        Assert.StartsWith(SpinText.T("tomorrow"), ActionText);

        // The abilities wheel has its own daily spin, which reserves an ability and pays nothing.
        Play.Click(SpinText.T("abilities"));
        ShowsOdds(SpinWheel.Abilities);
        Tap(Shown(SpinText.T("spin")));
        Headless.Wait(spinSeconds + .05f);
        SpinReward ability = SpinCatalog.Rewards(SpinWheel.Abilities).Single(r => r.Name == After(SpinText.T("reserved")));
        Assert.Equal(coins, LocalCharacterInventory.Coins);

        // Started again with the same data folder: the coins, the character, the ability and the used spins remain.
        Play.ToLobby(data);
        Assert.True(Play.Shows(coins.ToString("N0")), Headless.ScreenText());
        Play.Click("LUCKY WHEELS");
        Assert.Equal(coins.ToString("N0"), Wallet);
        // An owned skin's row shows its rarity and the coins a duplicate would pay.
        Assert.Equal(SpinText.T(won.rarity.ToString()) + "  ·  " + string.Format(SpinText.T("duplicateHint"), won.duplicateCoins), After(won.Name));
        Assert.True(LocalCharacterInventory.Owns(won.id));
        Assert.StartsWith(SpinText.T("tomorrow"), ActionText);
        Play.Click(SpinText.T("abilities"));
        Assert.Equal(SpinText.T(ability.rarity.ToString()) + "  ·  " + SpinText.T("reserved"), After(ability.Name));
        Assert.StartsWith(SpinText.T("tomorrow"), ActionText);
    }

    [Fact]
    public void ShopShowsPacksButSellsNothing()
    {
        Play.ToLobby();
        Play.Click("SHOP");
        foreach (string key in new[] { "store", "storeNote", "coinPack", "boost", "storeFuture" })
            Assert.True(Shown(SpinText.T(key)) != null, key + " missing:\n" + Headless.ScreenText());
        int coins = LocalCharacterInventory.Coins;
        // The matching cards are copied to a list first, so the taps do not run while the live
        // screen is being enumerated.
        foreach (ScreenElement card in Headless.Screen.Where(e => e.Text == SpinText.T("coinPack") || e.Text == SpinText.T("boost")).ToList())
            Tap(card);
        Assert.Equal(coins, LocalCharacterInventory.Coins);
        Assert.Equal(coins.ToString("N0"), Wallet);
        Assert.NotNull(Shown(SpinText.T("store")));
        Play.Click("BACK");
        // BACK closes the store page and the lobby shows again.
        Assert.Null(Shown(SpinText.T("store")));
        Assert.True(Play.Shows("PLAY") && Play.Shows("LUCKY WHEELS"), Headless.ScreenText());
    }
}
