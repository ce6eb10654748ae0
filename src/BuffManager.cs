namespace Engine
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The user's active buffs, and the sticky, hidden and stacked symbol buffs that spins add.
	/// </summary>
	public class BuffManager
	{
		private List<Buff> _activeBuffs;
		public List<Buff> ActiveBuffs { get { return _activeBuffs; } set { _activeBuffs = value; } }

		private Random Rand;

		public BuffManager()
		{
			_activeBuffs = new List<Buff>();
			Rand = new Random();
		}

		/// <summary>
		/// The active buffs that apply to the machine: those aimed at it and those aimed at none.
		/// </summary>
		public List<Buff> GetValidActiveBuffs(string machineName, string machineType)
		{
			return ActiveBuffs.FindAll(b => (!b.IsMachineSpecific() || b.TargetMachine == machineName) &&
				(!b.IsMachineTypeSpecific() || b.TargetMachineType == machineType));
		}

		/// <summary>
		/// Holds a wild in its cell, unless a sticky symbol stands there already. Returns the buffs
		/// added.
		/// </summary>
		public List<Buff> TryAddStickyWild(int x, int y, Symbol symbol, string machineName, string machineType)
		{
			return TryAddSticky(new StickySymbolBuff(), x, y, symbol, machineName, machineType);
		}

		/// <summary>
		/// As TryAddStickyWild, for turns spins.
		/// </summary>
		public List<Buff> TryAddMeltingStickyWild(int x, int y, Symbol symbol, int turns, string machineName, string machineType, int reelHeight)
		{
			return TryAddSticky(new MeltingStickySymbolBuff { TurnsRemaining = turns }, x, y, symbol, machineName, machineType);
		}

		private List<Buff> TryAddSticky(StickySymbolBuff buff, int x, int y, Symbol symbol, string machineName, string machineType)
		{
			List<Buff> added = new List<Buff>();
			bool taken = GetValidActiveBuffs(machineName, machineType).Exists(b => b is StickySymbolBuff && ((StickySymbolBuff)b).X == x && ((StickySymbolBuff)b).Y == y);
			if (symbol.IsWild() && !taken)
			{
				added.Add(Place(buff, x, y, symbol, machineName, machineType));
				ActiveBuffs.AddRange(added);
			}
			return added;
		}

		/// <summary>
		/// Every hidden cell shows one symbol drawn from the symbols that are not hidden.
		/// </summary>
		public List<Buff> TryAddSyncHidden(MachineSymbols visibleSymbols, List<Symbol> symbols, string machineName, string machineType)
		{
			return AddReveal<SyncHiddenSymbolBuff>(visibleSymbols, "Hidden", DrawUnhidden(symbols), machineName, machineType);
		}

		/// <summary>
		/// As TryAddSyncHidden, showing the symbol the stored result names.
		/// </summary>
		public List<Buff> TryAddPredeterminedSyncHidden(WeightedResultString result, MachineSymbols visibleSymbols, List<Symbol> symbols, string machineName, string machineType)
		{
			Symbol shown = symbols.Find(s => s.Name == result.MechanicSymbol) ?? DrawUnhidden(symbols);
			return AddReveal<SyncHiddenSymbolBuff>(visibleSymbols, "Hidden", shown, machineName, machineType);
		}

		/// <summary>
		/// Every super stack cell shows one symbol drawn by weight, and a SuperStackVisualBuff tells
		/// the game which.
		/// </summary>
		public List<Buff> TryAddSuperStacks(MachineSymbols visibleSymbols, List<MechanicWeight> mechanicWeights, string machineName, string machineType)
		{
			return AddSuperStacks(visibleSymbols, WeightedPick.Pick(mechanicWeights, w => w.Weight, Rand), machineName, machineType);
		}

		/// <summary>
		/// As TryAddSuperStacks, showing the symbol the stored result names.
		/// </summary>
		public List<Buff> TryAddPredeterminedSuperStacks(WeightedResultString result, MachineSymbols visibleSymbols, List<MechanicWeight> mechanicWeights, string machineName, string machineType)
		{
			MechanicWeight named = mechanicWeights.Find(w => w.Symbol.Name == result.MechanicSymbol);
			return AddSuperStacks(visibleSymbols, named ?? WeightedPick.Pick(mechanicWeights, w => w.Weight, Rand), machineName, machineType);
		}

		private List<Buff> AddSuperStacks(MachineSymbols visibleSymbols, MechanicWeight shown, string machineName, string machineType)
		{
			List<Buff> added = AddReveal<SuperStackSymbolBuff>(visibleSymbols, "SuperStack", shown.Symbol, machineName, machineType);
			if (added.Count > 0)
			{
				Buff visual = new SuperStackVisualBuff { Symbol = shown.Symbol, TargetMachine = machineName, TargetMachineType = machineType };
				ActiveBuffs.Add(visual);
				added.Add(visual);
			}
			return added;
		}

		private Symbol DrawUnhidden(List<Symbol> symbols)
		{
			List<Symbol> shown = symbols.FindAll(s => s.Type != "Hidden");
			return shown[Rand.Next(shown.Count)];
		}

		private List<Buff> AddReveal<T>(MachineSymbols visibleSymbols, string placeholderType, Symbol shown, string machineName, string machineType) where T : ResultLayoutAdjustmentBuff, new()
		{
			List<Buff> added = new List<Buff>();
			for (int x = 0; x < visibleSymbols.Count; ++x)
			{
				for (int y = 0; y < visibleSymbols[x].Count; ++y)
				{
					if (visibleSymbols[x][y].Type == placeholderType)
						added.Add(Place(new T(), x, y, shown, machineName, machineType));
				}
			}
			ActiveBuffs.AddRange(added);
			return added;
		}

		private static ResultLayoutAdjustmentBuff Place(ResultLayoutAdjustmentBuff buff, int x, int y, Symbol symbol, string machineName, string machineType)
		{
			buff.X = x;
			buff.Y = y;
			buff.StuckSymbol = symbol;
			buff.TargetMachine = machineName;
			buff.TargetMachineType = machineType;
			return buff;
		}
	}
}
