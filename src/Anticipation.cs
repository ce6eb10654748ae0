namespace Engine
{
	using System.Collections.Generic;

	/// <summary>
	/// Count of Symbol makes a win; the reels that could complete it are anticipated.
	/// </summary>
	public class Anticipation
	{
		private Symbol _symbol;
		public Symbol Symbol { get { return _symbol; } set { _symbol = value; } }

		private int _count;
		public int Count { get { return _count; } set { _count = value; } }
	}

	public class ScatterAnticipation : Anticipation
	{
		/// <summary>
		/// Reading the reels left to right, once Count-1 of the symbol have been seen, every later
		/// reel is anticipated and positions holds the cells seen. Both lists are empty when no reel
		/// is anticipated.
		/// </summary>
		public bool IsAnticipated(MachineSymbols visibleSymbols, SlotConfig config, out List<int> reels, out List<Point2> positions)
		{
			reels = new List<int>();
			positions = new List<Point2>();
			for (int x = 0; x < visibleSymbols.Count; ++x)
			{
				if (positions.Count >= this.Count - 1)
				{
					reels.Add(x);
					continue;
				}
				for (int y = 0; y < visibleSymbols[x].Count; ++y)
				{
					if (visibleSymbols[x][y].Name == this.Symbol.Name)
						positions.Add(new Point2(x, y));
				}
			}

			if (reels.Count == 0)
				positions.Clear();
			return reels.Count > 0;
		}
	}
}
