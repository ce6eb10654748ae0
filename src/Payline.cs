namespace Engine
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// The cells a line reads, in reading order, so a line read right to left lists the last reel
	/// first.
	/// </summary>
	public class Payline : List<Point2>
	{
		public PaylineSymbols GetMaskedLine(MachineSymbols visibleSymbols)
		{
			PaylineSymbols line = new PaylineSymbols { Payline = this };
			foreach (Point2 point in this)
			{
				line.Add(new SymbolWithPosition { Symbol = visibleSymbols[point.X][point.Y], X = point.X, Y = point.Y });
			}
			return line;
		}
	}

	public class SymbolWithPosition
	{
		private Symbol _symbol;
		public Symbol Symbol { get { return _symbol; } set { _symbol = value; } }

		private int _x;
		public int X { get { return _x; } set { _x = value; } }

		private int _y;
		public int Y { get { return _y; } set { _y = value; } }
	}

	/// <summary>
	/// The symbols under one payline, in its reading order.
	/// </summary>
	public class PaylineSymbols : List<SymbolWithPosition>
	{
		private Payline _payline;
		public Payline Payline { get { return _payline; } set { _payline = value; } }

		/// <summary>
		/// True when this line's leading run of symbol (or wilds) shares a cell with other's leading
		/// run of it, so the two would pay the same cells.
		/// </summary>
		public bool Overrules(PaylineSymbols other, Symbol symbol)
		{
			List<SymbolWithPosition> run = LeadingRun(symbol);
			return other.LeadingRun(symbol).Any(o => run.Any(s => s.X == o.X && s.Y == o.Y));
		}

		private List<SymbolWithPosition> LeadingRun(Symbol symbol)
		{
			return this.TakeWhile(s => s.Symbol.Name == symbol.Name || s.Symbol.IsWild()).ToList();
		}
	}
}
