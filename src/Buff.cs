namespace Engine
{
	using Engine.Config;

	/// <summary>
	/// An effect on the user's spins. TargetMachine is a machine name and TargetMachineType a bet
	/// resource; an empty one matches every machine.
	/// </summary>
	public class Buff
	{
		private string _targetMachine;
		public string TargetMachine { get { return _targetMachine; } set { _targetMachine = value; } }

		private string _targetMachineType;
		public string TargetMachineType { get { return _targetMachineType; } set { _targetMachineType = value; } }

		public bool IsMachineSpecific()
		{
			return !string.IsNullOrEmpty(TargetMachine);
		}

		public bool IsMachineTypeSpecific()
		{
			return !string.IsNullOrEmpty(TargetMachineType);
		}
	}

	/// <summary>
	/// Puts StuckSymbol into cell (X, Y) of the layout before it is scored.
	/// </summary>
	public class ResultLayoutAdjustmentBuff : Buff
	{
		private int _x;
		public int X { get { return _x; } set { _x = value; } }

		private int _y;
		public int Y { get { return _y; } set { _y = value; } }

		private Symbol _stuckSymbol;
		public Symbol StuckSymbol { get { return _stuckSymbol; } set { _stuckSymbol = value; } }
	}

	public class StickySymbolBuff : ResultLayoutAdjustmentBuff
	{
	}

	/// <summary>
	/// A sticky symbol that is gone once its turns have run out.
	/// </summary>
	public class MeltingStickySymbolBuff : StickySymbolBuff
	{
		private int _turnsRemaining;
		public int TurnsRemaining { get { return _turnsRemaining; } set { _turnsRemaining = value; } }
	}

	/// <summary>
	/// What a hidden cell shows for one spin.
	/// </summary>
	public class SyncHiddenSymbolBuff : ResultLayoutAdjustmentBuff
	{
	}

	/// <summary>
	/// What a super stack cell shows for one spin.
	/// </summary>
	public class SuperStackSymbolBuff : ResultLayoutAdjustmentBuff
	{
	}

	/// <summary>
	/// The symbol the super stacks of a spin became, for the game to show.
	/// </summary>
	public class SuperStackVisualBuff : Buff
	{
		private Symbol _symbol;
		public Symbol Symbol { get { return _symbol; } set { _symbol = value; } }
	}

	/// <summary>
	/// A buff on the wins of one resource.
	/// </summary>
	public class ResourceInflowBuff : Buff
	{
		private string _targetResource;
		public string TargetResource { get { return _targetResource; } set { _targetResource = value; } }
	}

	/// <summary>
	/// Multiplies line wins of TargetResource.
	/// </summary>
	public class MultiplierBuff : ResourceInflowBuff
	{
		private double _resourceMultiplier;
		public double ResourceMultiplier { get { return _resourceMultiplier; } set { _resourceMultiplier = value; } }
	}

	/// <summary>
	/// Pays experience scatters twice.
	/// </summary>
	public class DoubleExpBuff : Buff
	{
	}

	/// <summary>
	/// Completes Achievement on the next high-roller spin.
	/// </summary>
	public class AchievementCompleteBuff : Buff
	{
		private Achievement _achievement;
		public Achievement Achievement { get { return _achievement; } set { _achievement = value; } }
	}
}
