/*
 * Plain holders for one row each of the experiment, ad throttle, ad placement and cross-promotion
 * sheets. Every property wraps a private field with a getter and a setter, and nothing here reads,
 * checks or converts the values.
 */
namespace Engine
{
	using System.Collections.Generic;

	/// <summary>
	/// One row of the ExperimentSettings sheet; only "Split" experiments have a salt.
	/// </summary>
	public class Experiment
	{
		/// <summary>
		/// There is no constructor, so an unset field keeps its default: null for strings and
		/// lists, 0 for numbers and false for flags.
		/// </summary>
		private string _name;
		public string Name { get { return _name; } set { _name = value; } }

		private string _type;
		public string Type { get { return _type; } set { _type = value; } }

		private int _value;
		public int Value { get { return _value; } set { _value = value; } }

		/// <summary>
		/// Stays null on rows of any other type, so a reader has to check Type before using it.
		/// </summary>
		private string _salt;
		public string Salt { get { return _salt; } set { _salt = value; } }
	}

	/// <summary>
	/// One row of the AdThrottles sheet.
	/// </summary>
	public class AdThrottle
	{
		private string _name;
		public string Name { get { return _name; } set { _name = value; } }

		private int _throttleTime;
		public int ThrottleTime { get { return _throttleTime; } set { _throttleTime = value; } }
	}

	/// <summary>
	/// One row of an AdPlacements sheet.
	/// </summary>
	public class AdPlacement
	{
		private string _name;
		public string Name { get { return _name; } set { _name = value; } }

		private bool _showToPayers;
		public bool ShowToPayers { get { return _showToPayers; } set { _showToPayers = value; } }

		private bool _useNetworkThrottle;
		public bool UseNetworkThrottle { get { return _useNetworkThrottle; } set { _useNetworkThrottle = value; } }

		/// <summary>
		/// Defaults to false, so a placement built without setting it counts as not active.
		/// </summary>
		private bool _isActive;
		public bool IsActive { get { return _isActive; } set { _isActive = value; } }

		private bool _isSale;
		public bool IsSale { get { return _isSale; } set { _isSale = value; } }

		private string _group;
		public string Group { get { return _group; } set { _group = value; } }

		private string _saleCheck;
		public string SaleCheck { get { return _saleCheck; } set { _saleCheck = value; } }

		/// <summary>
		/// Nothing creates this list, so Networks stays null until one is assigned, and code that
		/// walks it must allow for null.
		/// </summary>
		private List<string> _networks;
		public List<string> Networks { get { return _networks; } set { _networks = value; } }
	}

	/// <summary>
	/// One row of a CrossPromote sheet.
	/// </summary>
	public class CrossPromotion
	{
		private string _id;
		public string ID { get { return _id; } set { _id = value; } }

		private string _placement;
		public string Placement { get { return _placement; } set { _placement = value; } }

		private string _imageURL;
		public string ImageURL { get { return _imageURL; } set { _imageURL = value; } }

		private string _linkURL;
		public string LinkURL { get { return _linkURL; } set { _linkURL = value; } }

		/// <summary>
		/// Priority, ClickLimit and TimeLimit are 0 on a row that never sets them.
		/// </summary>
		private int _priority;
		public int Priority { get { return _priority; } set { _priority = value; } }

		private int _clickLimit;
		public int ClickLimit { get { return _clickLimit; } set { _clickLimit = value; } }

		private int _timeLimit;
		public int TimeLimit { get { return _timeLimit; } set { _timeLimit = value; } }
	}
}
