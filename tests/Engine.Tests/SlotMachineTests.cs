using Xunit;
using static Engine.Tests.Slots;

namespace Engine.Tests;

public class SlotMachineTests
{
    public SlotMachineTests() => Workbook.LoadGame(GameBook.Game, GameBook.Levels, GameBook.MachineLevels, GameBook.Bets);

    [Fact]
    public void Spin_PaysTheLine_ChargesTheBet_AndGrantsExp()
    {
        var user = Player();
        user.GetResource("WinPoints").Count = 50;

        var spin = new SlotMachine(Slot(Reel(B, A, B), Reel(B, W, B), Reel(B, A, B))).Spin(10, user);

        Assert.Equal(new[] { 0, 0, 0 }, spin.Result.FinalPositions);
        var win = Assert.IsType<WinningLine>(Assert.Single(spin.Result.Winnings));
        Assert.Equal(2, win.Multiplier);
        Assert.Equal(100, Credits(spin));
        Assert.Equal(1090, user.Credits);
        Assert.Equal(10, spin.Result.SpinExp);
        Assert.Equal(10, user.Exp);
        Assert.Equal(0, user.GetResource("WinPoints").Count);
    }

    [Fact]
    public void Spin_ShiftsTheWindow_OnShiftStops()
    {
        var plus = Strip(Stop(B, 1), Stop(B), Stop(C, 0, "+"), Stop(A), Stop(B));
        var minus = Strip(Stop(B, 1, "-"), Stop(B), Stop(B), Stop(B), Stop(C), Stop(A));

        var spin = new SlotMachine(Slot(plus, minus, Reel(B, A, B))).Spin(1, Player());

        Assert.Equal(new[] { 2, -2, 0 }, spin.Result.PositionShifts);
        Assert.Equal(A, Assert.IsType<WinningLine>(Assert.Single(spin.Result.Winnings)).Payout.Symbol);
    }

    [Fact]
    public void Spin_LineMultiplier_IsTheLargestSymbolTimesTargetedBuffs()
    {
        var user = Player();
        user.BuffManager.ActiveBuffs.Add(new MultiplierBuff { TargetMachine = "Slot", TargetMachineType = "Credits", TargetResource = "Credits", ResourceMultiplier = 3 });
        user.BuffManager.ActiveBuffs.Add(new MultiplierBuff { TargetMachine = "Other", TargetMachineType = "Credits", TargetResource = "Credits", ResourceMultiplier = 7 });

        var spin = new SlotMachine(Slot(Reel(B, W, B), Reel(B, W, B), Reel(B, A, B))).Spin(1, user);

        Assert.Equal(6, Assert.Single(spin.Result.Winnings).Multiplier);
    }

    [Fact]
    public void Spin_Longest_PaysARowOnceInBothDirections()
    {
        var config = Slot(Reel(A, B, C), Reel(A, C, B), Reel(A, B, C));
        config.Paylines.Clear();
        config.Paylines.Add(Line((0, 0), (1, 0), (2, 0)));
        config.Paylines.Add(Line((2, 0), (1, 0), (0, 0)));

        Assert.Equal(2, new SlotMachine(config).Spin(1, Player()).Result.Winnings.Count);
        config.PayoutType = "Longest";
        Assert.Single(new SlotMachine(config).Spin(1, Player()).Result.Winnings);
    }

    [Fact]
    public void Spin_PaysScattersByExactCount_AndIndependentScattersPerCell()
    {
        var config = Slot(Reel(S, B, X), Reel(S, C, X), Reel(S, A, C));
        config.Payouts.Add(new ScatterPayout { Symbol = S, Count = 2, Amount = 1, RewardType = "FreeSpin" });
        config.Payouts.Add(new ScatterPayout { Symbol = S, Count = 3, Amount = 10, RewardType = "FreeSpin" });
        config.Payouts.Add(new IndependantScatterPayout { Symbol = X, Amount = 5, RewardType = "Exp" });
        var user = Player();

        var spin = new SlotMachine(config).Spin(1, user);
        Assert.Equal(10, Assert.IsType<WinningScatter>(Assert.Single(spin.Result.Winnings, w => w.Payout.RewardType == "FreeSpin")).Payout.Amount);
        Assert.Equal(2, spin.Result.Winnings.OfType<WinningIndependantScatter>().Count());
        Assert.Equal(10, user.GetResource("FreeSpin").Count);
        Assert.Equal(1 + 10, user.Exp);

        user.BuffManager.ActiveBuffs.Add(new DoubleExpBuff());
        spin = new SlotMachine(config).Spin(1, user, expMultiplier: 2);
        Assert.Equal(2, spin.Result.Winnings.OfType<WinningIndependantScatter>().Count(w => w.DoubleExpAdded));
        // Spin exp is 1 x 2; the four coins pay 5 each, doubled by the multiplier.
        Assert.Equal(11 + 2 + 40, user.Exp);
    }

    [Fact]
    public void Spin_AnticipatesLineAndScatterReels()
    {
        var config = Slot(Reel(B, A, S), Reel(S, C, B), Reel(B, B, B));
        config.Anticipation.Add(new LineAnticipation { Symbol = A, Count = 2 });
        config.Anticipation.Add(new ScatterAnticipation { Symbol = S, Count = 3 });

        var result = new SlotMachine(config).Spin(1, Player()).Result;

        Assert.Equal(new[] { 1, 2 }, result.AnticipationReels);
        Assert.Equal(new[] { (0, 2), (1, 0) }, result.AnticipatingSymbols.Select(p => (p.X, p.Y)));

        config.Layout[1] = Reel(B, C, B);
        result = new SlotMachine(config).Spin(1, Player()).Result;
        Assert.Equal(new[] { 1 }, result.AnticipationReels);
        Assert.Empty(result.AnticipatingSymbols);
    }

    [Fact]
    public void Spin_GrantsLootAndTrades_ListingCreditsFirst()
    {
        var config = Slot(Reel(B, A, B), Reel(B, A, B), Reel(B, A, B));
        config.ChanceOfResourceGrant = new LootTable { new WeightedResource { Count = 2, Weight = 1 }, new WeightedResource { Count = 5, Weight = 0 } };
        config.ResourceGrantLootTable = new LootTable { new WeightedResource { Name = "Credits", Count = 3, Weight = 1 } };
        config.ResourceTrades = new List<ResourceTrade> { new ResourceTrade { SourceResource = new Resource { Name = "Gems", Count = 4 }, ResultResource = new Resource { Name = "Credits", Count = 100 } } };
        var user = Player();
        user.GetResource("Gems").Count = 6;

        var spin = new SlotMachine(config).Spin(10, user);

        Assert.Equal("Credits", spin.Result.Winnings[0].Payout.RewardType);
        Assert.Equal(2, spin.Result.Winnings.OfType<ResourceGrant>().Count());
        Assert.Equal(6, user.GetResource("CreditsGranted").Count);
        Assert.Equal(2, user.GetResource("Gems").Count);
        Assert.Equal(1000 - 10 + 50 + 6 + 100, user.Credits);
        Assert.Single(spin.Result.Winnings.OfType<TradeResult>());
        // Only the line is a bet multiple; the grants and the trade report their own amount.
        Assert.Equal(50 + 3 + 3 + 100, Credits(spin));
        Assert.Equal(new[] { -4d }, spin.AllWinnings().Where(r => r.Name == "Gems").Select(r => r.Count));
    }

    [Fact]
    public void Spin_ChargesOneUnit_WhenTheBetDoesNotScale_AndLevelsUpTheMachine()
    {
        var config = Slot(Reel(B, C, B), Reel(B, C, B), Reel(B, C, B));
        config.BetResource = "Tokens";
        config.ScalingBet = false;
        config.GrantMachineXP = true;
        var user = Player();
        user.GetResource("Tokens").Count = 5;

        var spin = new SlotMachine(config).Spin(300, user);

        Assert.Equal(4, user.GetResource("Tokens").Count);
        Assert.Equal(300, user.GetResource("MachineXP_Slot").Count);
        Assert.Equal(3, spin.Result.MachineLevelUp.Level.Level);
        Assert.Equal(1000 + 500 + 700, user.Credits);
        Assert.Equal(5, user.GetResource("PrizeWheelSpins").Count);
    }

    [Fact]
    public void Spin_Retry_ReplacesASpinWithoutCredits_ChargingOnce()
    {
        var config = Slot(Reel(B, A, B, C, C), Reel(B, A, B, C, C), Reel(B, A, B, C, C));
        Weigh(config, ResultType.UtterLoss, 1, 1, 1);
        var user = Player();

        // The stored result loses; the retry is a weighted spin, which wins.
        var spin = new SlotMachine(config, Results((ResultType.UtterLoss, "2,2,2", null))).Spin(10, user, retryCount: 30, managedMode: true);

        Assert.Equal(new[] { 0, 0, 0 }, spin.Result.FinalPositions);
        Assert.Equal(1040, user.Credits);
        Assert.Equal(1, user.GetResource("fsRetry").Count);
    }

    [Fact]
    public void CalculateResultsForPosition_EnumeratesEveryLayout()
    {
        var config = Slot(Strip(Stop(A, 1), Stop(B, 1)), Strip(Stop(A, 1), Stop(B, 1)), Strip(Stop(A, 1), Stop(B, 1)));
        config.VisibleSymbolsPerReel = 1;
        config.Paylines[0] = Line((0, 0), (1, 0), (2, 0));
        var machine = new SlotMachine(config);

        Assert.Equal(8, config.Layout.GetTotalStops(1));
        var wins = Enumerable.Range(0, 8).Select(p => machine.CalculateResultsForPosition(p, Player()).Winnings.Count).ToArray();
        Assert.Equal(new[] { 1, 0, 0, 0, 0, 0, 0, 1 }, wins);
        Assert.Throws<Exception>(() => machine.CalculateResultsForPosition(8, Player()));
    }

    [Fact]
    public void GetBetsForLevel_UsesTheMachineColumn_ThenDefault_AndCanSpinChecksTheBetResource()
    {
        var config = Slot();
        var machine = new SlotMachine(config);
        Assert.Equal(new double[] { 100, 200 }, machine.GetBetsForLevel(3).Select(b => b.BetAmount));
        config.Name = "Unlisted";
        Assert.Equal(new double[] { 10, 20 }, machine.GetBetsForLevel(3).Select(b => b.BetAmount));

        Assert.True(machine.CanSpin(50, Player(50)));
        Assert.False(machine.CanSpin(51, Player(50)));
        config.ScalingBet = false;
        Assert.True(machine.CanSpin(500, Player(1)));
        Assert.False(machine.CanSpin(1, Player(0)));
    }
}
