namespace Engine
{
	/// <summary>
	/// What Count of Symbol pays: Amount of the RewardType resource ("Credits" amounts of the
	/// paytable are bet multiples).
	/// </summary>
	public class Payout
	{
		private Symbol _symbol;
		public Symbol Symbol { get { return _symbol; } set { _symbol = value; } }

		private int _count;
		public int Count { get { return _count; } set { _count = value; } }

		private double _amount;
		public double Amount { get { return _amount; } set { _amount = value; } }

		private string _rewardType;
		public string RewardType { get { return _rewardType; } set { _rewardType = value; } }
	}

	public class ScatterPayout : Payout
	{
		/// <summary>
		/// Exactly Count visible cells must hold the symbol, by name, so each count pays its own row.
		/// </summary>
		public bool ScatterMatches(MachineSymbols visibleSymbols)
		{
			int found = 0;
			foreach (ReelSymbols reel in visibleSymbols)
			{
				found += reel.FindAll(s => s.Name == this.Symbol.Name).Count;
			}
			return found == this.Count;
		}
	}

	/// <summary>
	/// The payout of a resource drawn from the machine's loot table: a count, not a bet multiple.
	/// </summary>
	public class ResourceGrantPayout : Payout
	{
	}
}
