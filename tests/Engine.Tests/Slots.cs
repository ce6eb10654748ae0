using Xunit;

namespace Engine.Tests;

/// <summary>
/// Small slot machines whose reels always stop where the tests need them.
/// </summary>
public static class Slots
{
    public static readonly Symbol A = new Symbol { Name = "A" }, B = new Symbol { Name = "B" }, C = new Symbol { Name = "C" },
        W = new Symbol { Name = "W", Type = "Wild", Multiplier = 2 }, S = new Symbol { Name = "S" }, X = new Symbol { Name = "X" },
        H = new Symbol { Name = "H", Type = "Hidden" }, Stack = new Symbol { Name = "Stack", Type = "SuperStack" };

    public static ReelSymbol Stop(Symbol symbol, int weight = 0, string shift = null) => new ReelSymbol { Symbol = symbol, Weight = weight, ShiftType = shift };

    public static ReelLayout Strip(params ReelSymbol[] stops)
    {
        var reel = new ReelLayout();
        reel.AddRange(stops);
        return reel;
    }

    /// <summary>A reel that always stops on its first symbol, showing the first three.</summary>
    public static ReelLayout Reel(params Symbol[] symbols) => Strip(symbols.Select((s, i) => Stop(s, i == 0 ? 1 : 0)).ToArray());

    public static Payline Line(params (int X, int Y)[] cells)
    {
        var line = new Payline();
        line.AddRange(cells.Select(c => new Point2(c.X, c.Y)));
        return line;
    }

    /// <summary>Three reels of three rows, a middle-row payline, and A and B paying 5 credits for three.</summary>
    public static SlotConfig Slot(params ReelLayout[] reels)
    {
        var config = new SlotConfig { Name = "Slot", BetResource = "Credits", ScalingBet = true, VisibleSymbolsPerReel = 3, MachineRarity = 1, StickyClearPattern = "" };
        config.Symbols.AddRange(new[] { A, B, W });
        config.Layout.AddRange(reels);
        config.Paylines.Add(Line((0, 1), (1, 1), (2, 1)));
        config.Payouts.Add(new LinePayout { Symbol = A, Count = 3, Amount = 5, RewardType = "Credits" });
        config.Payouts.Add(new LinePayout { Symbol = B, Count = 3, Amount = 4, RewardType = "Credits" });
        return config;
    }

    public static User Player(double credits = 1000)
    {
        var user = new User();
        user.Credits = credits;
        return user;
    }

    /// <summary>Stored results, one per type, each with the reel stops and mechanic symbol given.</summary>
    public static MachineResultCollection Results(params (ResultType Type, string Stops, string Mechanic)[] results)
    {
        var collection = new MachineResultCollection();
        foreach (var r in results)
            collection.Results[r.Type].Add(new WeightedResultString { Result = r.Stops, Weight = 1, MechanicSymbol = r.Mechanic });
        return collection;
    }

    public static void Weigh(SlotConfig config, ResultType type, float down, float neutral, float up) =>
        config.SpinResultWeights.Add(new SpinResultWeight { Type = type, DownWeight = down, NeutralWeight = neutral, UpWeight = up });

    public static double Credits(Spin spin) => spin.AllWinnings().Where(r => r.Name == "Credits").Sum(r => r.Count);
}
