/*
 * Spins a three-reel high-roller slot with achievement sheets loaded into the game config and
 * follows the user's credits, resources and stats from spin to spin. The first test checks which
 * achievements and group rewards each spin completes and that each pays once. The second checks
 * the day, win, lose and big-win streaks the spins keep as user resources.
 */
using Engine.Config;
using Xunit;
using static Engine.Tests.Slots;
using static Engine.Tests.Workbook;

namespace Engine.Tests;

public class HighRollerTests
{
    static SlotConfig HighRoller()
    {
        var config = Slot(Reel(B, A, B), Reel(B, A, B), Reel(B, A, B));
        config.HighRoller = true;
        return config;
    }

    /// <summary>
    /// Whole days since a fixed local date, the unit in which HRLastDaySpin is set below.
    /// </summary>
    static int Today => (int)(DateTime.Now - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Local)).TotalDays;

    [Fact]
    public void HighRollerSpins_CompleteAchievementsAndGroups_PayingOnce()
    {
        LoadGame(GameBook.Levels, Sheet("Achievements", Row("Id"),
                Row("times", 1, "T", "i", "d", "Spin", 2, "Times", 100), Row("days", 1, "T", "i", "d", "Spin", 1, "Days", 50),
                Row("winA", 2, "T", "i", "d", "Win", 2, "A", 10), Row("five", 2, "T", "i", "d", "FiveOfKind", 1, null, 7)),
            Sheet("AchievementGroupReward", Row("Group"), Row(1, "BonusBuff", 5, "t"), Row(2, "TimeAdjustment", 3, "t")));
        var machine = new SlotMachine(HighRoller());
        var user = Player(0);

        // A high-roller spin gives no experience; "days" needs 1 and completes at once, and the
        // credits trace the bet of 1, a return of 5 and the 50 for "days".
        var first = machine.Spin(1, user).Result;
        Assert.Equal(0, first.SpinExp);
        Assert.Equal("days", Assert.Single(first.CompletedAchievements).Id);
        Assert.Null(first.CompletedGroupAchievements);
        Assert.Equal(-1 + 5 + 50, user.Credits);

        var second = machine.Spin(1, user).Result;
        Assert.Equal("times", Assert.Single(second.CompletedAchievements).Id);
        // The second spin completes "times" and with it group 1, whose BonusBuff of 5 lands in
        // DailyBonusCreditBuff.
        Assert.Equal(1, Assert.Single(second.CompletedGroupAchievements).Group);
        Assert.Equal(5, user.GetResource("DailyBonusCreditBuff").Count);

        var third = machine.Spin(1, user).Result;
        Assert.Equal("winA", Assert.Single(third.CompletedAchievements).Id);
        // 54 carried over, two spins of net 4 each, 100 for "times" and 10 for "winA".
        Assert.Equal(54 + 4 + 100 + 4 + 10, user.Credits);

        var five = GameConfig.Instance.Achievements.Last();
        // This buff completes "five" on the next spin, which finishes group 2 and its
        // TimeAdjustment of 3, and the buff is then removed.
        user.BuffManager.ActiveBuffs.Add(new AchievementCompleteBuff { Achievement = five });
        var fourth = machine.Spin(1, user).Result;
        Assert.Equal("five", Assert.Single(fourth.CompletedAchievements).Id);
        Assert.Equal(3, user.GetResource("DailyBonusTimeMod").Count);
        Assert.Empty(user.BuffManager.ActiveBuffs);
        // A fifth spin completes nothing new, and all five spins count toward
        // HighRollerTotalSpins.
        Assert.Empty(machine.Spin(1, user).Result.CompletedAchievements);
        Assert.Equal(5, user.Stats.HighRollerTotalSpins);
        Assert.NotNull(user.Stats.HighRollerTierStartDate);
    }

    [Fact]
    public void HighRollerSpins_KeepDayAndWinStreaks()
    {
        LoadGame(GameBook.Levels, Sheet("Achievements", Row("Id"),
            Row("days", 1, "T", "i", "d", "Spin", 9, "Days", 1), Row("days20", 1, "T", "i", "d", "Spin", 20, "Days", 1),
            Row("lose", 1, "T", "i", "d", "Spin", 9, "Lose", 1), Row("win", 1, "T", "i", "d", "Spin", 9, "Win", 1), Row("big", 1, "T", "i", "d", "BigWin", 9, null, 1)));
        var config = HighRoller();
        config.BigWinThreshold = 5;
        config.MegaWinThreshold = 50;
        config.UltraWinThreshold = 500;
        var user = Player();
        double Progress(string key) => user.GetResource(key).Count;

        // A last spin day of yesterday extends the 3-day streak to 4, a second spin the same day
        // leaves it at 4, and a gap of three days restarts it at 1.
        user.GetResource("HRLastDaySpin").Count = Today - 1;
        user.GetResource("HRSpinDays").Count = 3;
        user.GetResource("HRSpinLose").Count = 2;
        // The win resets the lose streak of 2 to 0 and, with BigWinThreshold 5, counts as a big
        // win.
        new SlotMachine(config).Spin(1, user);
        Assert.Equal(4, Progress("HRSpinDays"));
        Assert.Equal(1, Progress("HRSpinWin"));
        Assert.Equal(0, Progress("HRSpinLose"));
        Assert.Equal(1, Progress("HRBigWin"));

        new SlotMachine(config).Spin(1, user);
        Assert.Equal(4, Progress("HRSpinDays"));

        user.GetResource("HRLastDaySpin").Count = Today - 3;
        // With C across reel 0 the spin loses, so the win streak resets and the lose streak starts
        // at 1.
        config.Layout[0] = Reel(C, C, C);
        new SlotMachine(config).Spin(1, user);
        Assert.Equal(1, Progress("HRSpinDays"));
        Assert.Equal(0, Progress("HRSpinWin"));
        Assert.Equal(1, Progress("HRSpinLose"));

        // A retried simulation spin stays a simulation: no streak moves.
        new SlotMachine(config).Spin(1, user, retryCount: 1, simulationMode: true);
        Assert.Equal(1, Progress("HRSpinLose"));
    }
}
