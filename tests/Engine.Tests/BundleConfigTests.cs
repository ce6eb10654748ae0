/*
 * Checks BundleConfig against an in-memory workbook built with the Workbook helpers, one sheet for
 * each table the constructor reads. The first test walks every lookup the config offers after
 * construction; the second drives the choice of cross-promotion through the dates stored on a
 * User, where the order of clicks and views decides which promotion is shown.
 */
using Xunit;
using static Engine.Tests.Workbook;
using Platform = Engine.BundleConfig.PromoPlatform;

namespace Engine.Tests;

public class BundleConfigTests
{
    /// <summary>
    /// Each sheet starts with a header row; the assertions expect the nameless row under SlotA and
    /// the HighRoller row with no bundle to be left out, and the text "TRUE" and "FALSE" to read
    /// like booleans.
    /// </summary>
    static MemoryStream Book() => Build(
        Sheet("Bundles", Row("Name"), Row("SlotA", "http://cdn/", "a.bundle", 3, 0, 1, "Remote", "Slot A", 1, true), Row(null, "x"),
            Row("SlotB", "http://cdn/", "b.bundle", 1, 0, 5, "Remote", "Slot B", 2)),
        Sheet("Bundles2", Row("Name"), Row("SlotC", "http://cdn/", "c.bundle", 1, 0, 1, "Local", "Slot C")),
        Sheet("HighRoller", Row("Id"), Row("Gold", "gold.bundle", 5000000000L), Row("Empty", null, 1)),
        Sheet("Lobbies", Row("Index"), Row(2, "Lobby2.unity3d", true, false, 1), Row(1, "LobbyFull.unity3d", false, true, 3),
            Row(2, "Lobby2b.unity3d", "TRUE", "FALSE", 2), Row(0, "Skipped.unity3d")),
        Sheet("Config", Row("ConfigVersion", 12), Row("LobbyCardsVersion", 4)),
        Sheet("ExperimentSettings", Row("Name"), Row("Economy", "Split", 1, "pepper"), Row("Ads", "Flag", 0, "unused")),
        Sheet("Gifts", Row("Id"), Row("Default", "Credits", 100), Row("g1", "Gems", 5)),
        Sheet("AdThrottles", Row("Name"), Row("Interstitial", 30)),
        Sheet("AdPlacementsIOS", Row("Name"), Row("Start", true, false, true, false, "G", "none", "NetA", null, "NetB")),
        Sheet("CrossPromoteIOS", Row("Id"), Row("p1", "Lobby", "img1", "link1", 1, 1, 60),
            Row("p2", "Lobby", "img2", "link2", 2, 5, 60), Row("p0", "Store", "img0", "link0", 0, 5, 60)));

    [Fact]
    public void Constructor_ReadsEverySheet_ForTheLookups()
    {
        // Book is called again for the constructor so each reader starts at the beginning of its
        // own stream.
        Assert.Equal(12, BundleConfig.FindVersionNumber(Book()));
        var config = new BundleConfig(Book());

        Assert.Equal(12, config.ConfigVersion);
        Assert.Equal(4, config.LobbyCardsVersion);
        Assert.Equal(new[] { "SlotA", "SlotB" }, config.GetBundles(0).Select(b => b.Name));
        Assert.True(config.GetBundle("SlotA", 0).StartUnlocked);
        Assert.Equal(2, config.GetBundle("SlotB", 0).Lobby);
        // Index 1 of GetBundles addresses the Bundles2 sheet, which does not hold SlotA.
        Assert.Equal("SlotC", Assert.Single(config.GetBundles(1)).Name);
        Assert.Null(config.GetBundle("SlotA", 1));
        Assert.Equal(5000000000L, Assert.Single(config.HighRollerConfigs).CreditAmount);
        // Index 2 is defined twice and the later row stays; index 0 is left out.
        Assert.Equal(new[] { 1, 2 }, config.Lobbies.Select(l => l.Index));
        Assert.Equal("Lobby2b.unity3d", config.GetLobbyConfig(2).Filename);
        // IsRemote comes from the text "TRUE" in the later lobby-2 row.
        Assert.True(config.GetLobbyConfig(2).IsRemote);
        Assert.Null(config.GetLobbyConfig(3));
        // Lobby 1's row sets the full-lobby flag.
        Assert.True(config.IsFullLobby());
        // The Flag experiment's salt comes back empty while the Split one keeps its own.
        Assert.Equal(new[] { "pepper", "" }, config.Experiments.Select(e => e.Salt));
        Assert.Equal("Gems", config.GetGift("g1").Name);
        // An unknown gift id falls back to the Default row and its 100 credits.
        Assert.Equal(100, config.GetGift("unknown").Count);
        Assert.Equal(30, Assert.Single(config.AdThrottles).ThrottleTime);
        var placement = Assert.Single(config.GetAdPlacements(Platform.IOS));
        Assert.True(placement.IsActive);
        // The empty cell between the two network names is dropped.
        Assert.Equal(new[] { "NetA", "NetB" }, placement.Networks);
        // The book has no Web placement sheet, which yields an empty list rather than an error.
        Assert.Empty(config.GetAdPlacements(Platform.Web));
    }

    [Fact]
    public void CrossPromotion_FollowsPriority_UntilClickOrTimeLimit()
    {
        var config = new BundleConfig(Book());
        var user = new User();
        // p1 comes first for Lobby on iOS; Android has no promotion sheet and gets null.
        var p1 = config.GetCrossPromotion(user, "Lobby", Platform.IOS);
        Assert.Equal("p1", p1.ID);
        Assert.Null(config.GetCrossPromotion(user, "Lobby", Platform.Android));

        // Once clicked, p1 is passed over and the next promotion, p2, is offered.
        config.RegisterCrossPromoClick(user, p1);
        var p2 = config.GetCrossPromotion(user, "Lobby", Platform.IOS);
        Assert.Equal("p2", p2.ID);

        config.RegisterCrossPromoFirstView(user, p2);
        // A first view alone does not hide p2 while its time limit runs.
        Assert.Equal("p2", config.GetCrossPromotion(user, "Lobby", Platform.IOS).ID);

        // An hour after the first view, a later view does not restart the time limit.
        user.SetDate("PromoView_p2", DateTime.UtcNow.AddMinutes(-61));
        config.RegisterCrossPromoFirstView(user, p2);
        // With its first view stored 61 minutes back, p2 has run out and no Lobby promotion
        // remains, but the Store screen still offers p0.
        Assert.Null(config.GetCrossPromotion(user, "Lobby", Platform.IOS));
        Assert.Equal("p0", config.GetCrossPromotion(user, "Store", Platform.IOS).ID);
    }
}
