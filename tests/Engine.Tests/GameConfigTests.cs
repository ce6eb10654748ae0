/*
 * Loads the GameBook.All workbook into the game config and checks the value each sheet yields,
 * then switches to experiment variant 1 and checks the values it replaces. A second test runs the
 * level, luck, doober, machine-level, bet and machine-XP queries on the loaded data. A third feeds
 * malformed one-sheet books to LoadGame and expects the exceptions.
 */
using Engine.Config;
using Xunit;
using static Engine.Tests.Workbook;

namespace Engine.Tests;

public class GameConfigTests
{
    [Fact]
    public void LoadConfig_ReadsEverySheet_AndExperimentSwitchesVariant()
    {
        var config = LoadGame(GameBook.All);

        Assert.True(config.Loaded);
        // FindVersionNumber reads a fresh stream of the same book and gives the same version as
        // the full load.
        Assert.Equal(7, GameConfig.FindVersionNumber(Build(GameBook.All)));
        Assert.Equal(7, config.ConfigVersion);
        Assert.Equal(40, config.ManagedBigWinThreshold);
        Assert.Equal(2, config.LFBM1);
        Assert.True(config.DefaultMinBet());
        // The row numbered 0 ends the sheet: level 9 below it is never read.
        Assert.Equal(new[] { 1, 2, 3 }, config.Levels.Select(l => l.LevelNum));
        Assert.Equal(1000, config.Levels[0].UpperBand);
        Assert.Equal(3, config.MachineLevels.Count);
        Assert.Equal(new[] { "Default", "Slot" }, config.MachineBets.Select(b => b.Name));
        Assert.Equal(new[] { 1, 25, 50 }, config.XPPerDoober);
        Assert.True(config.GetQuest("q1").AllOrNothing);
        Assert.Equal(10, config.GetQuest("q1").ResourceTarget);
        Assert.Equal("Times", Assert.Single(config.Achievements).Target);
        Assert.Equal("BonusBuff", Assert.Single(config.AchievementGroupRewards).Type);
        Assert.Equal(5, config.WheelRewards.Count);
        Assert.Equal(2000, config.WheelRewardPayouts[1].RewardMap[WheelRewardType.MediumCredit]);
        Assert.Equal(WheelFTUEType.Wheel, Assert.Single(config.WheelFTUE).Type);

        // Variant 1 replaces the config version, big-win threshold, minimum-bet default and level
        // 2's required experience.
        config.SetExperimentValues(1);

        Assert.Equal(8, config.ConfigVersion);
        Assert.Equal(60, config.ManagedBigWinThreshold);
        Assert.False(config.DefaultMinBet());
        Assert.Equal(50, config.Levels[1].RequiredExp);
    }

    [Fact]
    public void Queries_AnswerFromTheLoadedSheets()
    {
        var config = LoadGame(GameBook.All);
        var user = new User { BetAmount = 10 };
        user.Credits = 200;

        var level = config.CalculateLevelForExp(150);
        Assert.Equal(2, level.Level.LevelNum);
        // 150 experience falls in level 2, a quarter of the way through its band.
        Assert.Equal(0.25f, level.Percent);
        // Below the low-balance threshold: 10 / 200 * 2 + 0.05 beats the level's 0.1.
        Assert.Equal(0.15, config.CalculateLuck(user, 0), 6);
        // Passing 2 instead of 0 as the second argument leaves only the level's 0.1.
        Assert.Equal(0.1, config.CalculateLuck(user, 2), 6);
        // At the level cap the level's own factor no longer counts.
        user.Exp = 300;
        Assert.Equal(0, config.CalculateLuck(user, 0));

        // 130 experience gives 5 doobers and 60 gives 4; level 9, past the highest level of 3,
        // still gives 5.
        Assert.Equal(5, config.NumberOfXpDoobers(1, 130));
        Assert.Equal(4, config.NumberOfXpDoobers(1, 60));
        Assert.Equal(5, config.NumberOfXpDoobers(9, 250));
        Assert.Equal(3, config.HighestLevel().LevelNum);
        Assert.Equal(2, config.GetMachineLevelForXP(120, 1).Level);
        Assert.Equal(3, config.GetMachineLevelForXP(1000, 0).Level);
        // Level 4 lies past the highest level, yet the bets 10 and 20 are still returned.
        Assert.Equal(new double[] { 10, 20 }, config.GetBetsForLevel(4).Select(b => b.BetAmount));
        Assert.Null(config.GetQuest("none"));

        var bundle = new BundleDescription { Name = "Slot", StartUnlocked = true };
        // A start-unlocked bundle reports 1 while the user has no MachineXP_Slot resource; once it
        // exists with 0, that 0 counts.
        Assert.Equal(1, GameConfig.GetMachineXP(bundle, user));
        user.GetResource("MachineXP_Slot").Count = 0;
        Assert.Equal(0, GameConfig.GetMachineXP(bundle, user));
    }

    [Fact]
    public void LoadConfig_RejectsVariantsOutOfOrderAndUnknownWheelRewards()
    {
        // A Levels1 variant sheet with no base Levels sheet throws InvalidProgramException, and
        // the failed load leaves Loaded false.
        Assert.Throws<InvalidProgramException>(() => LoadGame(Sheet("Levels1", LevelHeader, Level(1, 0))));
        Assert.False(GameConfig.Instance.Loaded);

        // An unknown wheel reward type is named in the exception message.
        var error = Assert.Throws<ArgumentException>(() => LoadGame(Sheet("WheelRewards", Row("Type"), Row("Jackpot", 1, 1))));
        Assert.Equal("Jackpot is an invalid reward type in Game.bytes WheelRewards tab. See WheelRewardType enum.", error.Message);
    }
}
