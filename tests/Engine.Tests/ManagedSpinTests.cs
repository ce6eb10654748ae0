using Xunit;
using static Engine.Tests.Slots;

namespace Engine.Tests;

public class ManagedSpinTests
{
    // Level 1 bands: lower 100, upper 1000, outer 5000; the Game sheet sets the band thresholds 10 and 20.
    public ManagedSpinTests() => Workbook.LoadGame(GameBook.Game, GameBook.Levels);

    static double Count(User user, string name) => user.GetResource(name).Count;

    static void Set(User user, string name, double count) => user.GetResource(name).Count = count;

    [Fact]
    public void ManagedSpin_StopsAtAStoredResultOfTheWeightedType()
    {
        var config = Slot(Reel(B, A, B, C, C), Reel(B, A, B, C, C), Reel(B, A, B, C, C));
        config.ManagedNeutralIncrement = 0.5;
        config.ManagedBigWinThreshold = config.ManagedFreeSpinThreshold = config.ManagedAnyWinThreshold = 100;
        Weigh(config, ResultType.UtterLoss, 1, 0, 0);
        Weigh(config, ResultType.StandardWin, 0, 1, 0);
        var user = Player(500);
        Set(user, "SpinsSinceAnyWin", 3);

        var spin = new SlotMachine(config, Results((ResultType.StandardWin, "0, 2,0", null), (ResultType.UtterLoss, "2,2,2", null)))
            .Spin(10, user, managedMode: true);

        Assert.Equal(new[] { 0, 2, 0 }, spin.Result.FinalPositions);
        Assert.Equal(0, Count(user, "SpinsSinceAnyWin"));
        Assert.Equal(0.5, Count(user, "SpinsSinceBigWin"));
        Assert.Equal(1, Count(user, "SpinsSinceLowerBand"));
        Assert.Equal(SpinResultMode.Neutral, user.ResultMode);
    }

    [Fact]
    public void ThresholdCounters_ForceTheirResult_AndHalveTheOthers()
    {
        var config = Slot();
        config.Payouts.Add(new Payout { RewardType = "Bonus" });
        config.ManagedBigWinThreshold = config.ManagedFreeSpinThreshold = config.ManagedBonusThreshold = config.ManagedAnyWinThreshold = 5;
        Weigh(config, ResultType.UtterLoss, 1, 1, 1);
        var machine = new SlotMachine(config, Results((ResultType.UtterLoss, "0,0,0", null)));
        var user = Player(500);

        Set(user, "SpinsSinceBigWin", 6);
        Set(user, "SpinsSinceFreeSpin", 4);
        Assert.Equal(ResultType.UtterLoss, machine.GetManagedResultType(user, true, true));
        Assert.Equal(ResultType.BigWin, machine.GetManagedResultType(user, true, false));
        Assert.Equal(0, Count(user, "SpinsSinceBigWin"));
        Assert.Equal(2, Count(user, "SpinsSinceFreeSpin"));

        Set(user, "SpinsSinceFreeSpin", 6);
        Assert.Equal(ResultType.Freespin3, machine.GetManagedResultType(user, true, false));
        Set(user, "SpinsSinceBonus", 6);
        Assert.Equal(ResultType.Bonus, machine.GetManagedResultType(user, true, false));

        // The any-win counter forces a standard win four times in ten.
        var results = Enumerable.Range(0, 100).Select(_ => { Set(user, "SpinsSinceAnyWin", 6); return machine.GetManagedResultType(user, true, false); });
        Assert.Contains(ResultType.StandardWin, results);

        // A type with no stored results falls back to a standard win.
        Assert.Equal(ResultType.StandardWin, new SlotMachine(config, Results()).GetManagedResultType(user, true, true));
    }

    [Fact]
    public void Bands_SwitchTheResultMode_AndTheModePicksTheWeights()
    {
        var config = Slot();
        Weigh(config, ResultType.UtterLoss, 1, 0, 0);
        Weigh(config, ResultType.StandardWin, 0, 1, 0);
        Weigh(config, ResultType.BigWin, 0, 0, 1);
        var machine = new SlotMachine(config, Results((ResultType.UtterLoss, "0,0,0", null), (ResultType.StandardWin, "0,0,0", null), (ResultType.BigWin, "0,0,0", null)));
        var user = Player(2000);
        ResultType Pick() => machine.GetManagedResultType(user, false, true);

        user.ResultMode = SpinResultMode.Up;
        Assert.Equal(ResultType.StandardWin, Pick());
        user.Credits = 6000;
        Assert.Equal(ResultType.UtterLoss, Pick());
        user.Credits = 100;
        Assert.Equal(ResultType.StandardWin, Pick());

        user.Credits = 500;
        Set(user, "SpinsSinceLowerBand", 10);
        Assert.Equal(ResultType.UtterLoss, Pick());
        machine.PostSpinManagedWeightCheck(user);
        Assert.Equal(SpinResultMode.Down, user.ResultMode);
        user.Credits = 100;
        machine.PostSpinManagedWeightCheck(user);
        Assert.Equal(SpinResultMode.Neutral, user.ResultMode);

        user.Credits = 500;
        Set(user, "SpinsSinceLowerBand", 0);
        Set(user, "SpinsSinceUpperBand", 20);
        Assert.Equal(ResultType.BigWin, Pick());

        Set(user, "ManagedGraceDays", 1);
        Set(user, "SpinsSinceUpperBand", 30);
        Assert.Equal(ResultType.StandardWin, Pick());
        Assert.Equal(0, Count(user, "SpinsSinceUpperBand"));
    }
}
