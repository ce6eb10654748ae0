/*
 * Builds a HiLo bonus config from a two-sheet workbook and checks the machine's reward table and
 * card choices. Picks and rewards come from the Results rows; GetNextValue draws the next card
 * under each filter, and its bool tells whether the guess holds.
 */
using Xunit;
using static Engine.Tests.Workbook;

namespace Engine.Tests;

public class HiLoTests
{
    [Fact]
    public void HiLoBonus_PicksRewardsAndNextCards()
    {
        var config = new HiLoConfig(Build(Sheet("Machine", Row("Name", "HiLo")),
            Sheet("Results", Row("Step", "Reward", "Weight"), Row(1, 0.5, 0), Row(3, 2, 1), Row(5, -1, 5))));
        var machine = new HiLoBonusMachine(config);

        Assert.Equal("HiLo", config.Name);
        // Three Results rows give three picks, and GetReward(3, 10) is step 3's reward of 2 times
        // 10.
        Assert.Equal(3, machine.GetTotalPicks());
        Assert.Equal(20, machine.GetReward(3, 10));
        // GetRewards(10) scales 0.5 and 2 to 5 and 20 and leaves out the row whose reward is -1.
        Assert.Equal(new double[] { 5, 20 }, machine.GetRewards(10));
        // From 8 the logical guess is Hi; from 9 it is Low.
        Assert.Equal(HiLoChoice.Hi, machine.GetLogicalChoice(8));
        Assert.Equal(HiLoChoice.Low, machine.GetLogicalChoice(9));

        int next;
        // Fail forces a miss, so a Low guess from 5 gets a card between 6 and 14.
        Assert.False(machine.GetNextValue(5, HiLoChoice.Low, HiLoNextFilter.Fail, out next));
        Assert.InRange(next, 6, 14);
        // No card on the forced side: the next card ties the current one, which still misses.
        Assert.False(machine.GetNextValue(14, HiLoChoice.Low, HiLoNextFilter.Fail, out next));
        Assert.Equal(14, next);
        Assert.True(machine.GetNextValue(2, HiLoChoice.Hi, HiLoNextFilter.LogicalOrRandom, out next));
        Assert.True(machine.GetNextValue(2, HiLoChoice.Hi, HiLoNextFilter.LogicalOnlyCentered, out next));
        Assert.InRange(next, 4, 12);
        // Three or fewer cards on the chosen side: the guess fails, still with a centered card.
        Assert.All(Enumerable.Range(0, 50), _ =>
        {
            Assert.False(machine.GetNextValue(12, HiLoChoice.Hi, HiLoNextFilter.LogicalOnlyCentered, out next));
            Assert.InRange(next, 4, 11);
        });
        // Random with no choice still counts as a hit and never repeats the current card.
        Assert.True(machine.GetNextValue(7, HiLoChoice.None, HiLoNextFilter.Random, out next));
        Assert.NotEqual(7, next);
    }
}
