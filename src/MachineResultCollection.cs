namespace Engine
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	/// <summary>
	/// The outcome categories a managed spin chooses from.
	/// </summary>
	public enum ResultType
	{
		UtterLoss,
		UtterLossWithWilds,
		LossWAnticipatedBonus,
		LossWAnticipatedFreespin,
		LossWDiamonds,
		StandardWin,
		BigWin,
		Freespin3,
		Freespin4,
		Freespin5,
		Bonus
	}

	/// <summary>
	/// The weight of one outcome category in each result mode.
	/// </summary>
	public class SpinResultWeight
	{
		private ResultType _type;
		public ResultType Type { get { return _type; } set { _type = value; } }

		private float _downWeight;
		public float DownWeight { get { return _downWeight; } set { _downWeight = value; } }

		private float _neutralWeight;
		public float NeutralWeight { get { return _neutralWeight; } set { _neutralWeight = value; } }

		private float _upWeight;
		public float UpWeight { get { return _upWeight; } set { _upWeight = value; } }
	}

	/// <summary>
	/// A stored result: one reel stop per reel, comma-separated ("3,0,17"), and the symbol that a
	/// super stack or sync-hidden reveal shows in it, if any.
	/// </summary>
	public class WeightedResultString
	{
		private string _result;
		public string Result { get { return _result; } set { _result = value; } }

		private double _weight;
		public double Weight { get { return _weight; } set { _weight = value; } }

		private string _mechanicSymbol;
		public string MechanicSymbol { get { return _mechanicSymbol; } set { _mechanicSymbol = value; } }

		public List<int> GetReelPositions()
		{
			List<int> positions = new List<int>();
			foreach (string position in Result.Split(','))
				positions.Add(int.Parse(position.Trim(), CultureInfo.InvariantCulture));
			return positions;
		}
	}

	/// <summary>
	/// The stored results of a machine by outcome category.
	/// </summary>
	public class MachineResultCollection
	{
		private Dictionary<ResultType, List<WeightedResultString>> _results;
		public Dictionary<ResultType, List<WeightedResultString>> Results { get { return _results; } set { _results = value; } }

		public MachineResultCollection()
		{
			_results = new Dictionary<ResultType, List<WeightedResultString>>();
			foreach (ResultType type in Enum.GetValues(typeof(ResultType)))
				_results[type] = new List<WeightedResultString>();
		}

		/// <summary>
		/// Picks one of the category's results by weight.
		/// </summary>
		public WeightedResultString GetResult(ResultType type, Random rand)
		{
			return WeightedPick.Pick(Results[type], r => r.Weight, rand);
		}
	}

	/// <summary>
	/// A symbol a super stack may become, and its weight.
	/// </summary>
	public class MechanicWeight
	{
		private Symbol _symbol;
		public Symbol Symbol { get { return _symbol; } set { _symbol = value; } }

		private double _weight;
		public double Weight { get { return _weight; } set { _weight = value; } }
	}
}
