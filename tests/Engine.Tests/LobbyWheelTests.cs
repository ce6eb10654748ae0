/*
 * Drives LobbyWheelMachine through the first-time rows of the WheelFTUE sheet, which force the
 * reward of successive spins, and checks what each spin pays into the user. Spin results also
 * depend on the count stored under SpinAmountKey and on the level the user's experience gives,
 * which picks the payout row.
 */
using Engine.Config;
using Engine.Machine;
using Xunit;
using static Engine.Tests.Workbook;

namespace Engine.Tests;

public class LobbyWheelTests
{
    [Fact]
    public void Spin_PaysEachReward_WithFirstTimeRowsForcingResults()
    {
        var config = LoadGame(GameBook.Levels, GameBook.WheelRewards, GameBook.WheelRewardPayouts,
            Sheet("WheelFTUE", Row("Type"), Row("Wheel", 2, "PlayerXP"), Row("Wheel", 3, "PlayerXP2"), Row("Wheel", 4, "FreeSpin"),
                Row("Wheel", 5, "BonusGame"), Row("Wheel", 6, "BonusGame"), Row("BonusGame", 1, "SlotB"), Row("BonusGame", 2, "SlotB"), Row(null)));
        var bundles = new List<BundleDescription> { new BundleDescription { Name = "SlotA", Lobby = 1 }, new BundleDescription { Name = "SlotB", Lobby = 2 } };
        var user = new User();
        user.GetResource(LobbyWheelMachine.SpinAmountKey).Count = 4;
        var wheel = new LobbyWheelMachine(config.WheelRewards, config.WheelRewardPayouts, bundles, user);

        Assert.Equal(100, wheel.Spin().CreditGain);
        Assert.Equal(30, wheel.Spin().PlayerXPGain);
        Assert.Equal(60, wheel.Spin().PlayerXPGain);
        // The two XP rewards add up in the user's experience: 30 + 60 = 90.
        Assert.Equal(90, user.Exp);
        Assert.Equal(2, wheel.Spin().FreeSpinGain);
        // The free-spin reward of 2 shows in NumberOfSpins.
        Assert.Equal(2, wheel.NumberOfSpins);

        // The first bonus game awards SlotB as a new machine, lists both bundles as possible, and
        // gives SlotB machine XP of 1.
        var newMachine = wheel.Spin();
        Assert.True(newMachine.isNewMachine);
        Assert.Equal("SlotB", newMachine.AwardedBundle.Name);
        Assert.Equal(new[] { "SlotA", "SlotB" }, newMachine.PossibleBundles.Select(b => b.Name));
        Assert.Equal(1, GameConfig.GetMachineXP(bundles[1], user));

        // A second bonus game landing on the already owned SlotB pays 40000 credits instead.
        var owned = wheel.Spin();
        Assert.False(owned.isNewMachine);
        Assert.Equal(40000, owned.CreditGain);
        Assert.Equal(40100, user.Credits);
        Assert.Null(wheel.Spin());

        // Level 3 has no payout row, so the level-2 row pays. A bonus game rolls only tiers that
        // have bundles, and pays tier-1 credits when there is no bundle to award.
        user.Exp = 300;
        user.GetResource(LobbyWheelMachine.SpinAmountKey).Count = 52;
        Assert.Equal(1000, wheel.Spin().CreditGain);
        var bonusOnly = new List<WheelReward> { new WheelReward { RewardType = WheelRewardType.BonusGame, Chance = 1 } };
        var tierOne = new LobbyWheelMachine(bonusOnly, config.WheelRewardPayouts, bundles.Take(1).ToList(), user);
        // With SlotA as the only bundle, every bonus game awards it.
        Assert.All(Enumerable.Range(0, 50), _ => Assert.Equal("SlotA", tierOne.Spin().AwardedBundle.Name));
        var noTierOne = new LobbyWheelMachine(bonusOnly, config.WheelRewardPayouts, bundles.Skip(1).ToList(), user);
        Assert.Equal(20000, noTierOne.Spin().CreditGain);
    }
}
