namespace Engine
{
	/// <summary>
	/// A payout won in a spin, scaled by Multiplier. Only paytable credits (lines and scatters) are
	/// also bet multiples; trades and loot grants report their own amount.
	/// </summary>
	public class Winning
	{
		private Payout _payout;
		public Payout Payout { get { return _payout; } set { _payout = value; } }

		private double _multiplier = 1;
		public double Multiplier { get { return _multiplier; } set { _multiplier = value; } }

		private Resource _resource;

		/// <summary>
		/// The resource this winning pays, made once so that changes to it stay.
		/// </summary>
		internal Resource GetResource(double betAmount)
		{
			if (_resource == null)
			{
				double count = Payout.Amount * Multiplier;
				if (Payout.RewardType == "Credits" && (this is WinningLine || this is WinningScatter || this is WinningIndependantScatter))
					count *= betAmount;
				_resource = new Resource { Name = Payout.RewardType, Count = count };
			}
			return _resource;
		}
	}

	public class WinningLine : Winning
	{
		private Payline _payline;
		public Payline Payline { get { return _payline; } set { _payline = value; } }

		private PaylineSymbols _symbols;
		public PaylineSymbols Symbols { get { return _symbols; } set { _symbols = value; } }
	}

	public class WinningScatter : Winning
	{
	}

	public class WinningIndependantScatter : Winning
	{
		private Point2 _pos;
		public Point2 Pos { get { return _pos; } set { _pos = value; } }

		private bool _doubleExpAdded;
		public bool DoubleExpAdded { get { return _doubleExpAdded; } set { _doubleExpAdded = value; } }
	}

	public class ResourceGrant : Winning
	{
	}

	/// <summary>
	/// The resource a trade took.
	/// </summary>
	public class TradeSource : Winning
	{
	}

	/// <summary>
	/// The resource a trade gave.
	/// </summary>
	public class TradeResult : Winning
	{
	}
}
