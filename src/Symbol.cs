namespace Engine
{
	using System.Collections.Generic;

	/// <summary>
	/// A reel symbol. Type marks the wild ("Wild") and the placeholders that buffs replace
	/// ("Hidden", "SuperStack").
	/// </summary>
	public class Symbol
	{
		private string _name;
		public string Name { get { return _name; } set { _name = value; } }

		private string _type;
		public string Type { get { return _type; } set { _type = value; } }

		private double _multiplier;
		public double Multiplier { get { return _multiplier; } set { _multiplier = value; } }

		public bool IsWild()
		{
			return Type == "Wild";
		}
	}

	/// <summary>
	/// One reel's visible symbols, top to bottom.
	/// </summary>
	public class ReelSymbols : List<Symbol>
	{
	}

	/// <summary>
	/// The visible symbols of every reel, left to right: [x][y].
	/// </summary>
	public class MachineSymbols : List<ReelSymbols>
	{
	}

	/// <summary>
	/// One stop of a reel strip. Luck adds LuckWeight times the luck factor to its weight; a
	/// ShiftType of "+" or "-" nudges the reel when the stop shows at the bottom or top.
	/// </summary>
	public class ReelSymbol
	{
		private Symbol _symbol;
		public Symbol Symbol { get { return _symbol; } set { _symbol = value; } }

		private int _weight;
		public int Weight { get { return _weight; } set { _weight = value; } }

		private int _luckWeight;
		public int LuckWeight { get { return _luckWeight; } set { _luckWeight = value; } }

		private string _shiftType;
		public string ShiftType { get { return _shiftType; } set { _shiftType = value; } }

		public int GetWeight(double luckFactor)
		{
			return Weight + (int)(LuckWeight * luckFactor);
		}
	}

	/// <summary>
	/// One reel strip.
	/// </summary>
	public class ReelLayout : List<ReelSymbol>
	{
		public int GetTotalStops(double luckFactor)
		{
			int total = 0;
			foreach (ReelSymbol reelSymbol in this)
				total += reelSymbol.GetWeight(luckFactor);
			return total;
		}
	}

	/// <summary>
	/// The reel strips, left to right.
	/// </summary>
	public class MachineLayout : List<ReelLayout>
	{
		/// <summary>
		/// The number of distinct layouts: the product of the reels' stops.
		/// </summary>
		public int GetTotalStops(double luckFactor)
		{
			int total = 1;
			foreach (ReelLayout reel in this)
				total *= reel.GetTotalStops(luckFactor);
			return total;
		}
	}

	public class Point2
	{
		private int _x;
		public int X { get { return _x; } set { _x = value; } }

		private int _y;
		public int Y { get { return _y; } set { _y = value; } }

		public Point2(int x, int y)
		{
			_x = x;
			_y = y;
		}
	}
}
