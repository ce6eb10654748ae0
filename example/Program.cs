/*
 * Reads the game workbook into the shared GameConfig.Instance. It then builds a three-reel machine
 * in code with one middle-row payline and two three-of-a-kind payouts, and spins it five times at
 * a bet of 10 for a user starting with 1000 credits. After each spin it prints the stops, the
 * three visible rows, the winnings and the credits left.
 */
namespace Engine.Example
{
	using System;
	using System.IO;
	using System.Linq;

	/// <summary>
	/// Loads a game workbook, builds a small three-reel machine in code and runs five spins.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			// The first argument names the workbook, else the default path is used. The stream
			// closes when the block ends, so LoadConfig must finish reading it inside.
			using (Stream workbook = File.OpenRead(args.Length > 0 ? args[0] : "example/Game.xls"))
			{
				GameConfig.Instance.LoadConfig(workbook);
			}

			Symbol cherry = new Symbol { Name = "Cherry" };
			Symbol bell = new Symbol { Name = "Bell" };
			Symbol seven = new Symbol { Name = "Seven" };
			Symbol wild = new Symbol { Name = "Wild", Type = "Wild", Multiplier = 2 };

			SlotConfig config = new SlotConfig { Name = "Example", BetResource = "Credits", ScalingBet = true, VisibleSymbolsPerReel = 3 };
			config.Symbols.AddRange(new[] { cherry, bell, seven, wild });
			for (int x = 0; x < 3; x++)
			{
				ReelLayout reel = new ReelLayout();
				// Every reel gets the same eight stops, each of weight 1: three cherries, three
				// bells, one seven and one wild.
				foreach (Symbol symbol in new[] { cherry, bell, cherry, seven, bell, wild, cherry, bell })
					reel.Add(new ReelSymbol { Symbol = symbol, Weight = 1 });
				config.Layout.Add(reel);
			}
			config.Paylines.Add(new Payline { new Point2(0, 1), new Point2(1, 1), new Point2(2, 1) });
			config.Payouts.Add(new LinePayout { Symbol = cherry, Count = 3, Amount = 5, RewardType = "Credits" });
			config.Payouts.Add(new LinePayout { Symbol = bell, Count = 3, Amount = 10, RewardType = "Credits" });

			User user = new User();
			user.Credits = 1000;
			SlotMachine machine = new SlotMachine(config);
			for (int i = 1; i <= 5; i++)
			{
				Spin spin = machine.Spin(10, user);
				Console.WriteLine("Spin {0}: stops {1}", i, string.Join(",", spin.Result.FinalPositions));
				for (int y = 0; y < config.VisibleSymbolsPerReel; y++)
				{
					// Row y of reel x is the stop y past the final position plus shift, wrapped by
					// the reel length. Stop 6, shift 0 and row 2 give 8 % 8 = 0, the first cherry.
					Console.WriteLine("  " + string.Join(" ", config.Layout.Select((reel, x) =>
						reel[(spin.Result.FinalPositions[x] + spin.Result.PositionShifts[x] + y) % reel.Count].Symbol.Name.PadRight(6))));
				}
				// With no winnings the join gives an empty string, which is printed as none.
				string winnings = string.Join(", ", spin.AllWinnings().Select(r => r.Count + " " + r.Name));
				Console.WriteLine("  winnings: {0}", winnings.Length > 0 ? winnings : "none");
				Console.WriteLine("  credits left: {0}", user.Credits);
			}
		}
	}
}
