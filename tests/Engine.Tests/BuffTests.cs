/*
 * Exercises the buff system through spins of small three-reel machines built with the Slots
 * helpers, checking both the line wins of later spins and the buffs left in the user's BuffManager
 * between them. Each test builds its own SlotConfig and edits its Layout between spins, so a win
 * on a later spin can only come from a buff carried over from an earlier one. The last test drives
 * BuffManager directly, without a machine.
 */
using Xunit;
using static Engine.Tests.Slots;

namespace Engine.Tests;

public class BuffTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the level workbook is loaded into the game
    /// config again before every one.
    /// </summary>
    public BuffTests() => Workbook.LoadGame(GameBook.Levels);

    /// <summary>
    /// Builds a machine whose middle cell is W and sets the pattern that picks the buff a spin
    /// leaves; clear is the optional pattern for when that buff ends, empty by default.
    /// </summary>
    static SlotConfig Sticky(string pattern, string clear = "")
    {
        var config = Slot(Reel(B, A, B), Reel(B, W, B), Reel(B, A, B));
        config.StickyPattern = pattern;
        config.StickyClearPattern = clear;
        return config;
    }

    /// <summary>
    /// Spins at bet 1 and counts only the line wins, so other kinds of winning never change the
    /// count.
    /// </summary>
    static int LineWins(SlotMachine machine, User user) => machine.Spin(1, user).Result.Winnings.OfType<WinningLine>().Count();

    [Fact]
    public void StickyWilds_StayInTheirCell_OnLaterSpins()
    {
        var config = Sticky("Wilds");
        var machine = new SlotMachine(config);
        var user = Player();

        Assert.Equal(1, LineWins(machine, user));
        // Replacing the middle reel takes W off the strip, so the two further wins must come from
        // the cell the buff holds.
        config.Layout[1] = Reel(B, C, B);
        Assert.Equal(1, LineWins(machine, user));
        Assert.Equal(1, LineWins(machine, user));
        // Repeated spins do not stack buffs: a single StickySymbolBuff stays, at X 1, Y 1, for the
        // machine named "Slot".
        var buff = Assert.IsType<StickySymbolBuff>(Assert.Single(user.BuffManager.ActiveBuffs));
        Assert.Equal((1, 1, "Slot"), (buff.X, buff.Y, buff.TargetMachine));
    }

    [Theory]
    [InlineData("Spins:2", 2)]
    [InlineData("", 3)]
    public void MeltingWilds_StayForTheirTurns(string clear, int turns)
    {
        var config = Sticky("MeltingWilds", clear);
        var machine = new SlotMachine(config);
        var user = Player();

        Assert.Equal(1, LineWins(machine, user));
        config.Layout[1] = Reel(B, C, B);
        // With "Spins:2" the buff covers two spins in all and with no clear pattern three; for
        // turns 2 the loop runs once, then spin 3 loses and the buff list is empty.
        for (int spin = 2; spin <= turns; spin++)
            Assert.Equal(1, LineWins(machine, user));
        Assert.Equal(0, LineWins(machine, user));
        Assert.Empty(user.BuffManager.ActiveBuffs);
    }

    [Fact]
    public void SyncHidden_ShowsOneSymbolInEveryHiddenCell_ForOneSpin()
    {
        // The symbol list is cut to A and H, and the assertions expect the spin to pay on A even
        // though the stored result names B, leaving one SyncHiddenSymbolBuff per reel that holds
        // A.
        var config = Slot(Reel(B, H, B), Reel(B, H, B), Reel(B, H, B));
        config.StickyPattern = "SyncHidden";
        config.Symbols.Clear();
        config.Symbols.AddRange(new[] { A, H });
        Weigh(config, ResultType.StandardWin, 1, 1, 1);
        var machine = new SlotMachine(config, Results((ResultType.StandardWin, "0,0,0", "B")));
        var user = Player();

        var spin = machine.Spin(1, user);
        Assert.Equal(A, Assert.Single(spin.Result.Winnings).Payout.Symbol);
        Assert.All(user.BuffManager.ActiveBuffs, b => Assert.Equal(A, Assert.IsType<SyncHiddenSymbolBuff>(b).StuckSymbol));
        Assert.Equal(3, user.BuffManager.ActiveBuffs.Count);

        // Once B is back in the list, the managed spin pays on B, so the symbol shown in the H
        // cells is chosen again for each spin rather than kept from the last.
        config.Symbols.Add(B);
        spin = machine.Spin(1, user, managedMode: true);
        Assert.Equal(B, Assert.Single(spin.Result.Winnings).Payout.Symbol);

        // Without H on the middle reel the line no longer pays, and buffs remain only for reels 0
        // and 2.
        config.Layout[1] = Reel(B, C, B);
        Assert.Equal(0, LineWins(machine, user));
        Assert.Equal(new[] { 0, 2 }, user.BuffManager.ActiveBuffs.Cast<SyncHiddenSymbolBuff>().Select(b => b.X));
    }

    [Fact]
    public void SuperStacks_BecomeOneWeightedSymbol_ForOneSpin()
    {
        var config = Slot(Reel(B, Stack, B), Reel(B, Stack, B), Reel(B, A, B));
        config.StickyPattern = "SuperStack";
        // A has weight 1 and B weight 0, so the stacks become A, as the visual buff shows, with
        // one SuperStackSymbolBuff for each of the two stacked reels.
        config.MechanicWeights.Add(new MechanicWeight { Symbol = A, Weight = 1 });
        config.MechanicWeights.Add(new MechanicWeight { Symbol = B, Weight = 0 });
        Weigh(config, ResultType.StandardWin, 1, 1, 1);
        var machine = new SlotMachine(config, Results((ResultType.StandardWin, "0,0,0", "B")));
        var user = Player();

        Assert.Equal(1, LineWins(machine, user));
        Assert.Equal(A, user.BuffManager.ActiveBuffs.OfType<SuperStackVisualBuff>().Single().Symbol);
        Assert.Equal(2, user.BuffManager.ActiveBuffs.OfType<SuperStackSymbolBuff>().Count());

        // With reel 2 all B, the managed spin pays on B and the visual buff now names B.
        config.Layout[2] = Reel(B, B, B);
        Assert.Equal(B, Assert.Single(machine.Spin(1, user, managedMode: true).Result.Winnings).Payout.Symbol);
        Assert.Equal(B, user.BuffManager.ActiveBuffs.OfType<SuperStackVisualBuff>().Single().Symbol);

        // Taking the stacks off both reels breaks the line and ends every buff.
        config.Layout[0] = config.Layout[1] = Reel(B, C, B);
        Assert.Equal(0, LineWins(machine, user));
        Assert.Empty(user.BuffManager.ActiveBuffs);
    }

    [Fact]
    public void Retry_RemovesTheStickyWildsOfTheDiscardedSpin()
    {
        var config = Sticky("Wilds");
        config.Layout[1] = Reel(B, C, B, B, W, B);
        Weigh(config, ResultType.StandardWin, 1, 1, 1);
        var user = Player();

        // The stored result lands the wild on a losing line; the weighted retry shows none.
        new SlotMachine(config, Results((ResultType.StandardWin, "0,3,2", null))).Spin(1, user, retryCount: 1, managedMode: true);

        // The retry discards the stored spin, and no buff from it survives.
        Assert.Empty(user.BuffManager.ActiveBuffs);
    }

    [Fact]
    public void BuffManager_FiltersByMachineAndType_AndHoldsOneStickyACell()
    {
        var manager = new BuffManager();
        Buff any = new DoubleExpBuff(), slot = new DoubleExpBuff { TargetMachine = "Slot" }, gems = new DoubleExpBuff { TargetMachineType = "Gems" },
            both = new DoubleExpBuff { TargetMachine = "Slot", TargetMachineType = "Credits" }, other = new DoubleExpBuff { TargetMachine = "Other" };
        manager.ActiveBuffs.AddRange(new[] { any, slot, gems, both, other });

        // A buff with no target fits every machine; a machine target must match the name and a
        // type target the type, both must match when both are set, and the result keeps the order
        // of ActiveBuffs.
        Assert.Equal(new[] { any, slot, both }, manager.GetValidActiveBuffs("Slot", "Credits"));
        Assert.Equal(new[] { any, gems }, manager.GetValidActiveBuffs("Third", "Gems"));

        // A yields no sticky buff; once W holds cell (0, 0) on "Slot", a melting buff there is
        // refused, while another machine or another cell gets its own.
        Assert.Empty(manager.TryAddStickyWild(0, 0, A, "Slot", "Credits"));
        Assert.Single(manager.TryAddStickyWild(0, 0, W, "Slot", "Credits"));
        Assert.Empty(manager.TryAddMeltingStickyWild(0, 0, W, 3, "Slot", "Credits", 3));
        Assert.Single(manager.TryAddStickyWild(0, 0, W, "Other", "Credits"));
        Assert.Single(manager.TryAddStickyWild(0, 1, W, "Slot", "Credits"));
    }
}
