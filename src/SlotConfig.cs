/*
 * Holds one slot machine's settings: scalar values that a settings sheet can fill by property
 * name, and the symbol, reel, payline, payout and weight lists the machine is built from. The
 * constructor gives the core lists empty instances so code can add to them directly, as the
 * example program does. Bets are not stored here but looked up through the shared GameConfig by
 * this machine's Name.
 */
namespace Engine
{
	using System.Collections.Generic;

	using Engine.Config;

	/// <summary>
	/// The settings of one slot machine. ChanceOfResourceGrant, ResourceGrantLootTable and
	/// ResourceTrades stay null on a machine without them.
	/// </summary>
	public class SlotConfig : MachineConfig
	{
		/// <summary>
		/// Each string, int, double and bool property here has a type that
		/// BaseConfig.PopulateSettings can set. A settings row whose column 0 holds, say,
		/// BigWinThreshold sets that property. The list and loot-table properties have none of
		/// those types, so they are never set that way. Name also picks this machine's column of
		/// the Bets sheet in GetBetsForLevel.
		/// </summary>
		private string _name;
		public string Name { get { return _name; } set { _name = value; } }

		private string _betResource;
		public string BetResource { get { return _betResource; } set { _betResource = value; } }

		private string _payoutType;
		public string PayoutType { get { return _payoutType; } set { _payoutType = value; } }

		private string _stickyPattern;
		public string StickyPattern { get { return _stickyPattern; } set { _stickyPattern = value; } }

		private string _stickyClearPattern;
		public string StickyClearPattern { get { return _stickyClearPattern; } set { _stickyClearPattern = value; } }

		private bool _scalingBet;
		public bool ScalingBet { get { return _scalingBet; } set { _scalingBet = value; } }

		private bool _highRoller;
		public bool HighRoller { get { return _highRoller; } set { _highRoller = value; } }

		private bool _grantMachineXP;
		public bool GrantMachineXP { get { return _grantMachineXP; } set { _grantMachineXP = value; } }

		private int _machineRarity;
		public int MachineRarity { get { return _machineRarity; } set { _machineRarity = value; } }

		private int _visibleSymbolsPerReel;
		/// <summary>
		/// The example prints this many rows per reel, and payline cells need Y below it. With 3
		/// rows, Y runs from 0 to 2 and Y 1 is the middle row.
		/// </summary>
		public int VisibleSymbolsPerReel { get { return _visibleSymbolsPerReel; } set { _visibleSymbolsPerReel = value; } }

		private double _bigWinThreshold;
		public double BigWinThreshold { get { return _bigWinThreshold; } set { _bigWinThreshold = value; } }

		private double _megaWinThreshold;
		public double MegaWinThreshold { get { return _megaWinThreshold; } set { _megaWinThreshold = value; } }

		private double _ultraWinThreshold;
		public double UltraWinThreshold { get { return _ultraWinThreshold; } set { _ultraWinThreshold = value; } }

		private double _managedAnyWinThreshold;
		public double ManagedAnyWinThreshold { get { return _managedAnyWinThreshold; } set { _managedAnyWinThreshold = value; } }

		private double _managedBigWinThreshold;
		public double ManagedBigWinThreshold { get { return _managedBigWinThreshold; } set { _managedBigWinThreshold = value; } }

		private double _managedBonusThreshold;
		public double ManagedBonusThreshold { get { return _managedBonusThreshold; } set { _managedBonusThreshold = value; } }

		private double _managedFreeSpinThreshold;
		public double ManagedFreeSpinThreshold { get { return _managedFreeSpinThreshold; } set { _managedFreeSpinThreshold = value; } }

		private double _managedDownIncrement;
		public double ManagedDownIncrement { get { return _managedDownIncrement; } set { _managedDownIncrement = value; } }

		private double _managedNeutralIncrement;
		public double ManagedNeutralIncrement { get { return _managedNeutralIncrement; } set { _managedNeutralIncrement = value; } }

		private double _managedUpIncrement;
		public double ManagedUpIncrement { get { return _managedUpIncrement; } set { _managedUpIncrement = value; } }

		private List<Symbol> _symbols;
		public List<Symbol> Symbols { get { return _symbols; } set { _symbols = value; } }

		private MachineLayout _layout;
		public MachineLayout Layout { get { return _layout; } set { _layout = value; } }

		/// <summary>
		/// Each payline point indexes the visible grid as [X][Y], reel first, so every point must
		/// fall within the reel count and VisibleSymbolsPerReel.
		/// </summary>
		private List<Payline> _paylines;
		public List<Payline> Paylines { get { return _paylines; } set { _paylines = value; } }

		private List<Payout> _payouts;
		public List<Payout> Payouts { get { return _payouts; } set { _payouts = value; } }

		private List<Anticipation> _anticipation;
		public List<Anticipation> Anticipation { get { return _anticipation; } set { _anticipation = value; } }

		private List<SpinResultWeight> _spinResultWeights;
		public List<SpinResultWeight> SpinResultWeights { get { return _spinResultWeights; } set { _spinResultWeights = value; } }

		/// <summary>
		/// BuffManager draws the super stack symbol from these with a chance in proportion to
		/// Weight. Weights 3 and 1 give 75% and 25%, and an entry of weight 0 is never drawn.
		/// </summary>
		private List<MechanicWeight> _mechanicWeights;
		public List<MechanicWeight> MechanicWeights { get { return _mechanicWeights; } set { _mechanicWeights = value; } }

		private LootTable _chanceOfResourceGrant;
		public LootTable ChanceOfResourceGrant { get { return _chanceOfResourceGrant; } set { _chanceOfResourceGrant = value; } }

		private LootTable _resourceGrantLootTable;
		public LootTable ResourceGrantLootTable { get { return _resourceGrantLootTable; } set { _resourceGrantLootTable = value; } }

		/// <summary>
		/// GenerateTradeList turns each trade into a debit and a credit. A source of 100 Exp yields
		/// a Resource named Exp with Count -100, followed by the ResultResource object itself.
		/// </summary>
		private List<ResourceTrade> _resourceTrades;
		public List<ResourceTrade> ResourceTrades { get { return _resourceTrades; } set { _resourceTrades = value; } }

		/// <summary>
		/// Only these seven collections are created here. The example's Add and AddRange calls on
		/// Symbols, Layout, Paylines and Payouts depend on them not being null.
		/// </summary>
		public SlotConfig()
		{
			_symbols = new List<Symbol>();
			_layout = new MachineLayout();
			_paylines = new List<Payline>();
			_payouts = new List<Payout>();
			_anticipation = new List<Anticipation>();
			_spinResultWeights = new List<SpinResultWeight>();
			_mechanicWeights = new List<MechanicWeight>();
		}

		/// <summary>
		/// The bets of this machine's column of the Bets sheet up to the level, by amount; empty when
		/// the sheet has no column named after the machine.
		/// </summary>
		public List<Bet> GetBetsForLevel(int level)
		{
			// Reads GameConfig.Instance, so the workbook must already be loaded there; this config
			// holds no bets of its own.
			return GameConfig.Instance.GetBetsForLevel(level, Name);
		}
	}
}
