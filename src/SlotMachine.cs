/*
 * Runs one slot machine for a user: each spin picks a stop on every reel, builds the grid of
 * visible symbols, scores that grid, and then applies the cost, experience, rewards and
 * achievements to the user. Reel stops come either from a weighted random draw over each reel's
 * symbols or, in managed mode, from a stored result string. That string is chosen by
 * GetManagedResultType, which steers outcomes with per-user counters and credit bands kept as user
 * resources. Spin calls CalculateResultsForLayout to score the grid, and it may call itself again
 * to replace a spin with no credit win. Buffs held by the user's BuffManager persist between spins
 * and change the grid, the multipliers and the cleanup at the start of the next spin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine.Config;

namespace Engine
{
  public class SlotMachine
  {
    public SlotConfig Config { get { return config; } }
    private Random Rand;
    /// <summary>
    /// Shared seed source: each instance draws its own seed from it, so machines created close
    /// together get different random sequences.
    /// </summary>
    private static Random RandSeed = new Random();
    private SlotConfig config;
    /// <summary>
    /// May be null; it must be set before any managed spin, because GetManagedResultType and Spin
    /// index into it without a check.
    /// </summary>
    private MachineResultCollection resultsCollection;

    public SlotMachine(SlotConfig slotConfig, MachineResultCollection results = null)
    {
      config = slotConfig;
      Rand = new Random(RandSeed.Next());
      resultsCollection = results;
    }

    /// <summary>
    /// Uses the machine's own bet list for the level and falls back to the game-wide list only when
    /// that list is empty.
    /// </summary>
    public List<Bet> GetBetsForLevel(int level)
    {
      List<Bet> bets = config.GetBetsForLevel(level);
      if (bets.Count == 0)
        return GameConfig.Instance.GetBetsForLevel(level);
      return bets;
    }

    /// <summary>
    /// A scaling machine needs a balance of at least the bet, because Spin charges the full bet.
    /// Any other machine needs at least 1, because it is always charged 1. Example: with a bet of
    /// 50 and a balance of 40, a scaling machine refuses the spin and a non-scaling one allows it.
    /// </summary>
    public bool CanSpin(double bet, User user)
    {
      Resource featureRes = user.GetResource(Config.BetResource);
      if (config.ScalingBet && featureRes.Count < bet)
      {
        return false;
      }
      else if (!config.ScalingBet && featureRes.Count < 1)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Only active achievements whose action and target both match are touched, so progress for
    /// finished achievements is not changed. Matching achievements share one progress resource,
    /// so it is updated once.
    /// </summary>
    public void TriggerAchievement(AchievementAction action, string target, AchievementProgress progress, double amount, User user)
    {
      List<Achievement> achievements = GameConfig.Instance.GetActiveAchievements(user);
      
      string targetValue = null;
      foreach (var a in achievements)
      {
        // An empty target is turned into null, so achievements without a target match calls that
        // pass a null target.
        targetValue = string.IsNullOrEmpty(a.Target) ? null : a.Target;

        if (a.Action == action.ToString() && target == targetValue)
        {
          // Increment adds the amount through UpdateResource. Reset replaces the stored resource
          // outright, so a Reset with amount 0 clears the progress.
          if (progress == AchievementProgress.Increment)
            user.UpdateResource(new Resource { Name = Achievement.GetResourceKey(action, target), Count = amount });
          else if (progress == AchievementProgress.Reset)
          {
            string key = Achievement.GetResourceKey(action, target);
            user.Resources[key] = new Resource { Name = key, Count = amount };
          }
          // The loop stops at the first match, so several matching achievements still cause only
          // one update.
          break;
        }
      }
    }

    /// <summary>
    /// Runs after a managed spin and ends Down mode as soon as credits fall to the level's
    /// LowerBand or below. Example: with LowerBand 1000, a balance of exactly 1000 already switches
    /// the user back to Neutral.
    /// </summary>
    public void PostSpinManagedWeightCheck(User user)
    {
      if (user.ResultMode == SpinResultMode.Down &&
          user.GetResource("Credits").Count <= user.Level.LowerBand)
      {
        user.ResultMode = SpinResultMode.Neutral;
      }
    }

    public bool IsBigWinType(ResultType type)
    {
			return type == ResultType.BigWin;
    }

    /// <summary>
    /// Chooses the result category for a managed spin in three stages. Forced results from the
    /// threshold counters come first, then credit-band logic sets the user's ResultMode, then a
    /// weighted draw over SpinResultWeights uses that mode. The function also updates the counters
    /// it reads, so every call changes the user's state.
    /// </summary>
    public ResultType GetManagedResultType(User user, bool ignoreManagedBands, bool ignoreThresholdCounters)
    {
      // A machine counts as a bonus machine only if some payout has the "Bonus" reward type.
      // Otherwise SpinsSinceBonus is never read or written.
      bool bonusMode = config.Payouts.Find(p => p.RewardType == "Bonus") != null;

      // Forced results are checked in a fixed priority: big win, then free spin, then bonus, then
      // any win. The first counter over its threshold wins and returns at once. Its counter goes
      // to zero and the other counters are halved. Example: when a big win is forced, a
      // SpinsSinceFreeSpin of 80 becomes 40. Forced returns skip the per-spin counter increments
      // at the end.
      if (!ignoreThresholdCounters)
      {
				if (user.GetResource("SpinsSinceBigWin").Count > Config.ManagedBigWinThreshold)
				{
          user.GetResource("SpinsSinceBigWin").Count = 0;
          user.GetResource("SpinsSinceFreeSpin").Count /= 2;
          if (bonusMode)
            user.GetResource("SpinsSinceBonus").Count /= 2;
          user.GetResource("SpinsSinceAnyWin").Count /= 2;
          return ResultType.BigWin;
        }
        else if (user.GetResource("SpinsSinceFreeSpin").Count > Config.ManagedFreeSpinThreshold)
				{
          user.GetResource("SpinsSinceFreeSpin").Count = 0;
					user.GetResource("SpinsSinceBigWin").Count /= 2;
					if (bonusMode)
						user.GetResource("SpinsSinceBonus").Count /= 2;
					user.GetResource("SpinsSinceAnyWin").Count /= 2;
					return ResultType.Freespin3;
				}
        else if (bonusMode && user.GetResource("SpinsSinceBonus").Count > Config.ManagedBonusThreshold)
        {
          user.GetResource("SpinsSinceBonus").Count = 0;
					user.GetResource("SpinsSinceBigWin").Count /= 2;
					user.GetResource("SpinsSinceFreeSpin").Count /= 2;
					user.GetResource("SpinsSinceAnyWin").Count /= 2;
					return ResultType.Bonus;
        }
        else if (user.GetResource("SpinsSinceAnyWin").Count > Config.ManagedAnyWinThreshold && Rand.NextDouble() < 0.4)
				{
          user.GetResource("SpinsSinceAnyWin").Count = 0;
          return ResultType.StandardWin;
        }
      }

			// While the user has grace days left, both band counters are cleared and the mode is
			// pinned to Neutral, and the band checks are skipped.
			if (user.GetResource("ManagedGraceDays").Count > 0)
			{
        // Reset counters.
        user.GetResource("SpinsSinceUpperBand").Count = 0;
        user.GetResource("SpinsSinceLowerBand").Count = 0;

        // Set to standard mode of operation.
        user.ResultMode = SpinResultMode.Neutral;
			}
			else if (!ignoreManagedBands)
      {
				// Check whether we've surpassed the upper band.
				if (user.GetResource("Credits").Count > user.Level.UpperBand)
				{
					// Credits above UpperBand restart the upper counter and end Up mode. Above
					// UpperBandOuter, Down mode is forced at once. Each spin at or below UpperBand
					// adds one to the counter.
					user.GetResource("SpinsSinceUpperBand").Count = 0;
					
					if (user.ResultMode == SpinResultMode.Up)
					{
            user.ResultMode = SpinResultMode.Neutral;
					}

          // Above the outer band, force us into down mode.	
					if (user.GetResource("Credits").Count > user.Level.UpperBandOuter)
					{
            user.ResultMode = SpinResultMode.Down;
          }
        }
				else
				{
          user.GetResource("SpinsSinceUpperBand").Count += 1;
        }
				
        // Check whether we've went beneath the lower band.
				if (user.GetResource("Credits").Count <= user.Level.LowerBand)
				{
					user.GetResource("SpinsSinceLowerBand").Count = 0;
					
					if (user.ResultMode == SpinResultMode.Down)
					{
            user.ResultMode = SpinResultMode.Neutral;
					}
        }
				else
				{
					user.GetResource("SpinsSinceLowerBand").Count += 1;
				}

        // Staying above the lower band too long pushes the user Down, and staying at or below the
        // upper band too long pushes them Up. Both can be true while credits sit between the
        // bands. Down is checked first, so it takes precedence.
        if (user.GetResource("SpinsSinceLowerBand").Count > GameConfig.Instance.ManagedLowerBandThreshold)
        {
          user.ResultMode = SpinResultMode.Down;
        }
        else if (user.GetResource("SpinsSinceUpperBand").Count > GameConfig.Instance.ManagedUpperBandThreshold)
        {
          user.ResultMode = SpinResultMode.Up;
        }
      }
			
			// The total covers only the weights of the current mode. If ResultMode is none of the
			// three modes, the total stays 0.
			float weightTotal = 0;
			foreach (var weight in Config.SpinResultWeights)
			{
				if (user.ResultMode == SpinResultMode.Down)
					weightTotal += weight.DownWeight;
				else if (user.ResultMode == SpinResultMode.Neutral)
					weightTotal += weight.NeutralWeight;
				else if (user.ResultMode == SpinResultMode.Up)
					weightTotal += weight.UpWeight;
			}
			
			// The draw is a point in [0, total). Each entry's weight is subtracted until the point
			// falls inside one entry. Example: weights 2, 0, 3 and a point of 3.1. Entry 0 fails
			// and leaves 1.1, entry 1 is skipped because its weight is 0, and entry 2 is picked
			// since 1.1 < 3.
			float randWeight = (float)Rand.NextDouble() * weightTotal;
			int resultIndex = 0;
			for (int index = 0; index < config.SpinResultWeights.Count; index++)
			{
				var weight = config.SpinResultWeights[index];
				float res = 0;
		
				if (user.ResultMode == SpinResultMode.Down)
					res = weight.DownWeight;
				else if (user.ResultMode == SpinResultMode.Neutral)
					res = weight.NeutralWeight;
				else if (user.ResultMode == SpinResultMode.Up)
					res = weight.UpWeight;
			
				// Zero-weight entries can never be picked. If the loop finishes with no pick,
				// resultIndex stays 0.
				if (res != 0 && randWeight < res)
				{
					resultIndex = index;
					break;
				}
		
				randWeight -= res;
			}
			
			ResultType resulttype = config.SpinResultWeights[resultIndex].Type;

			// If the collection holds no result strings for the chosen type, the result falls back
			// to StandardWin so that GetResult has something to return.
			if (resultsCollection.Results[resulttype].Count == 0)
			{
				resulttype = ResultType.StandardWin;
			}

      // The mode sets how fast the big-win, bonus and free-spin counters grow. The any-win counter
      // always grows by exactly 1.
      var ManagedIncrement = Config.ManagedDownIncrement;
      if (user.ResultMode == SpinResultMode.Up)
      {
        ManagedIncrement = Config.ManagedUpIncrement;
      }
      else if (user.ResultMode == SpinResultMode.Down)
      {
        ManagedIncrement = Config.ManagedDownIncrement;
      }
      else
      {
        ManagedIncrement = Config.ManagedNeutralIncrement;
      }

			// Counters are increased first and then cleared by the result type below, so a counter
			// that matches this spin's result ends at 0.
			user.GetResource("SpinsSinceAnyWin").Count += 1;
			user.GetResource("SpinsSinceBigWin").Count += ManagedIncrement;
			if (bonusMode)
				user.GetResource("SpinsSinceBonus").Count += ManagedIncrement;
			user.GetResource("SpinsSinceFreeSpin").Count += ManagedIncrement;

			// Any type outside these five loss types counts as a win. A win clears
			// SpinsSinceAnyWin, and the matching big-win, bonus or free-spin counter is cleared as
			// well.
			if (resulttype != ResultType.UtterLoss &&
				resulttype != ResultType.LossWAnticipatedBonus &&
				resulttype != ResultType.LossWAnticipatedFreespin &&
				resulttype != ResultType.LossWDiamonds &&
				resulttype != ResultType.UtterLossWithWilds)
			{
				user.GetResource("SpinsSinceAnyWin").Count = 0;
				if (IsBigWinType(resulttype))
				{
					user.GetResource("SpinsSinceBigWin").Count = 0;
				}

				if (bonusMode)
				{
					if (resulttype == ResultType.Bonus)
						user.GetResource("SpinsSinceBonus").Count = 0;
				}

				if (resulttype == ResultType.Freespin3 ||
					resulttype == ResultType.Freespin4 ||
					resulttype == ResultType.Freespin5)
				{
					user.GetResource("SpinsSinceFreeSpin").Count = 0;
				}
			}
			
			return resulttype;
    }

    /// <summary>
    /// Performs one full spin and applies it to the user. luckFactor feeds the reel weights,
    /// retryCount is how many replacement spins are allowed when nothing pays credits, and
    /// simulationMode skips the high-roller achievement handling. The bet is charged only on the
    /// spin that is finally returned.
    /// </summary>
    public Spin Spin(double bet, User user, double luckFactor = 0, int retryCount = 0, double expMultiplier = 1, bool verbose = false, bool managedMode = false, bool ignoreManagedBands = false, bool simulationMode = false)
    {
      MachineSymbols visibleSymbols = new MachineSymbols();

			// Cleanup FS buffs, we need to make sure these get removed once they're never used.

      List<Buff> stuckBuffs = new List<Buff>();

			// Melting sticky buffs with no turns left are dropped, and sync-hidden and super-stack
			// buffs are dropped on every spin; the sticky-pattern step below may create new ones.
			// The buffs are collected first and removed afterwards, so ActiveBuffs stays unchanged
			// while the loop runs.
			List<Buff> buffsToDestroy = new List<Buff>();
      foreach (Buff buff in user.BuffManager.GetValidActiveBuffs(config.Name, config.BetResource))
      {
        if (buff is MeltingStickySymbolBuff)
        {
          var msbuff = buff as MeltingStickySymbolBuff;
          
					if (msbuff.TurnsRemaining <= 0)
					{
						buffsToDestroy.Add(msbuff);
						continue;
					}
				}
				else if (buff is SyncHiddenSymbolBuff ||
						 buff is SuperStackSymbolBuff ||
						 buff is SuperStackVisualBuff)
				{
					buffsToDestroy.Add(buff);
				}
			}

			foreach (var buff in buffsToDestroy)
        user.BuffManager.ActiveBuffs.Remove(buff);

			// Setup Achievements
			var existingAchievements = GameConfig.Instance.GetActiveAchievements(user);

			// Reels records each reel's landing index and ReelShifts its display shift. Both are
			// copied into the result as FinalPositions and PositionShifts.
			var Reels = new List<int>();
			var ReelShifts = new List<int>();

      WeightedResultString weightedResultString = null;
      List<int> predeterminedStopResult = null;
      
			if (managedMode)
      {
        // Forced threshold results apply only on machines whose bet resource is Credits. Any other
        // machine goes straight to the band logic and the weighted draw.
        var ignoreThresholdCounters = config.BetResource != "Credits";
				weightedResultString = resultsCollection.GetResult(GetManagedResultType(user, ignoreManagedBands, ignoreThresholdCounters), Rand);
        // The result string supplies one stop per reel, read by reel order through Reels.Count. It
        // must have at least as many positions as the layout has reels.
        predeterminedStopResult = weightedResultString.GetReelPositions();
      }
      
      foreach (var layout in config.Layout)
      {
        int landingIndex = 0;
				if (managedMode == true)
				{
					landingIndex = predeterminedStopResult[Reels.Count];
				}
				else
				{
					// The weighted stop draw picks a random number below the reel's total weight,
					// then walks the entries until the running total passes it. Example: weights
					// 1, 3, 2 (total 6) and a draw of 4. Entry 0 gives 1, which is not > 4, and
					// entry 1 gives 4, which is not > 4. Entry 2 gives 6 > 4, so the landing index
					// is 2.
					int totalWeight = 0;
					foreach (var reelSym in layout)
						totalWeight += reelSym.GetWeight(luckFactor);

					int randomWeight = Rand.Next(totalWeight);

					int innerCntr = 0;

					for (int index = 0; index < layout.Count; index++)
					{
						if (innerCntr + layout[index].GetWeight(luckFactor) > randomWeight)
						{
							break;
						}
						landingIndex++;
						innerCntr += layout[index].GetWeight(luckFactor);
					}

					// If every weight is zero, the total is 0, Rand.Next(0) returns 0, no entry
					// passes the test, and this throws.
					if (landingIndex >= layout.Count)
						throw new Exception("Index issue!!!");

					if (verbose)
					{
						Console.WriteLine("Index: " + landingIndex + " " + totalWeight);
					}
				}
        Reels.Add(landingIndex);

				// The shift scans the visible window. A "+" symbol in one of the last two rows
				// sets a shift of 2 (last row) or 1, and a "-" symbol in row 0 or 1 sets a shift
				// of -2 or -1. A later match overwrites an earlier one. Example: with 3 visible
				// rows, a "+" symbol in row 2 gives a shift of 2.
				int randomShift = 0;

				for (int i = 0; i < config.VisibleSymbolsPerReel; i++)
				{
					Symbol CurrentReelSymbol = null;

					int reelIndex = (landingIndex + i) % layout.Count;
					CurrentReelSymbol = layout[reelIndex].Symbol;
					var reel = layout[reelIndex];

					if (CurrentReelSymbol != null)
					{
						if (reel.ShiftType == "+")
						{
							// Index of item below landed symbol
							if (i < (config.VisibleSymbolsPerReel - 2))
							{
								continue;
							}

							// Landed symbol is visible (non-shifted reels)
							if (i == config.VisibleSymbolsPerReel - 1)
							{
								randomShift = 2;
							}
							// Landed symbol is shifted
							else if (i == config.VisibleSymbolsPerReel - 2)
							{
								randomShift = 1;
							}
						}
						else if (reel.ShiftType == "-")
						{
							// Index of item below landed symbol
							if (i > 1)
							{
								continue;
							}

							// Landed symbol is visible (non-shifted reels)
							if (i == 0)
							{
								randomShift = -2;
							}
							// Landed symbol is shifted
							else if (i == 1)
							{
								randomShift = -1;
							}
						}
					}
				}

				ReelShifts.Add(randomShift);

				var shiftedReel = new ReelSymbols();
				for (int i = 0; i < config.VisibleSymbolsPerReel; ++i)
				{
					Symbol CurrentReelSymbol = null;

					// Adding layout.Count keeps the index non-negative for negative shifts, so the
					// window wraps around the reel. Example: landing 0, shift -2, row 0 on a
					// 20-stop reel gives (0-2+0+20)%20 = 18.
					int randomizedShift = (landingIndex + randomShift + i + layout.Count) % layout.Count;

					CurrentReelSymbol = layout[randomizedShift].Symbol;

					if (CurrentReelSymbol != null)
          {
            shiftedReel.Add(CurrentReelSymbol);
          }
          else
          {
            throw new Exception("Symbol not found!");
          }
        }
        visibleSymbols.Add(shiftedReel);
      }

      // Wilds and MeltingWilds sticky patterns apply in every mode. SuperStack and SyncHidden use
      // the predetermined variants when a managed result string exists, and the random variants
      // otherwise.
      if (!String.IsNullOrEmpty(Config.StickyPattern) && config.StickyPattern == "Wilds")
      {
        for (int x = 0; x < visibleSymbols.Count; ++x)
        {
          for (int y = 0; y < visibleSymbols[x].Count; ++y)
          {
            // stuckBuffs gathers the buffs of every cell, so a retry can remove them all.
            stuckBuffs.AddRange(user.BuffManager.TryAddStickyWild(x, y, visibleSymbols[x][y], config.Name, config.BetResource));
          }
        }
      }
      else if (!String.IsNullOrEmpty(Config.StickyPattern) && config.StickyPattern == "MeltingWilds")
      {
				// A clear pattern of the form "Spins:N" sets how many turns melting wilds last,
				// and anything else keeps 3. Example: "Spins:5" gives 5 turns. A non-numeric N
				// makes Convert.ToInt32 throw.
				var mwilds = config.StickyClearPattern.Split(':');
				int turnsCount = 3;
				if (mwilds.Length == 2 && mwilds[0] == "Spins")
				{
					turnsCount = Convert.ToInt32(mwilds[1]);
				}
				for (int x = 0; x < visibleSymbols.Count; ++x)
				{
          for (int y = 0; y < visibleSymbols[x].Count; ++y)
          {
						stuckBuffs.AddRange(user.BuffManager.TryAddMeltingStickyWild(x, y, visibleSymbols[x][y], turnsCount, config.Name, config.BetResource, visibleSymbols[x].Count));
					}
				}
			}
      else if (managedMode && weightedResultString != null)
      {
        if (config.StickyPattern == "SuperStack")
        {
          stuckBuffs = user.BuffManager.TryAddPredeterminedSuperStacks(weightedResultString, visibleSymbols, config.MechanicWeights, Config.Name, Config.BetResource);
        }
        else if (!String.IsNullOrEmpty(Config.StickyPattern) && config.StickyPattern == "SyncHidden")
        {
          stuckBuffs = user.BuffManager.TryAddPredeterminedSyncHidden(weightedResultString, visibleSymbols, config.Symbols, Config.Name, Config.BetResource);
        }
      }
      else
      {
        if (!String.IsNullOrEmpty(Config.StickyPattern) && config.StickyPattern == "SyncHidden")
        {
          stuckBuffs = user.BuffManager.TryAddSyncHidden(visibleSymbols, config.Symbols, Config.Name, Config.BetResource);
        }
        else if (!String.IsNullOrEmpty(Config.StickyPattern) && config.StickyPattern == "SuperStack")
        {
          stuckBuffs = user.BuffManager.TryAddSuperStacks(visibleSymbols, config.MechanicWeights, Config.Name, Config.BetResource);
        }
      }
		
			// Active buffs, including any just added, overwrite grid cells inside
			// CalculateResultsForLayout before scoring.
			SpinResult results = CalculateResultsForLayout(visibleSymbols, user);

      results.FinalPositions = Reels;
      results.PositionShifts = ReelShifts;

      Spin spin = new Spin
      {
        BetAmount = bet,
        Result = results,
        User = user
      };

      // Retries skip managed mode and band handling so the replacement is a plain weighted spin;
      // a simulation stays a simulation.
      if ((retryCount > 0) && (spin.Result.Winnings.Find(w => w.Payout.RewardType == "Credits") == null))
      {
        // Each retry passes retryCount - 1, so fsRetry goes up at most once per chain, on the call
        // made with a count of 30.
        if (retryCount == 30)
        {
          user.GetResource("fsRetry").Count += 1;
        }

				// Buffs stuck during the discarded spin are removed so they do not carry into the
				// replacement spin.
				if (stuckBuffs != null)
				{
					foreach (var buff in stuckBuffs)
					{
						if (user.BuffManager.ActiveBuffs.Contains(buff))
						{
							user.BuffManager.ActiveBuffs.Remove(buff);
						}
					}

					stuckBuffs.Clear();
					stuckBuffs = null;
				}

				// The recursive call returns before any charging or rewarding, so discarded spins
				// cost nothing. At most retryCount replacement spins are made.
				return Spin(bet, user, luckFactor, retryCount - 1, expMultiplier, verbose, false, false, simulationMode);
      }
			// Decrement Buff counters
			var validBuffs = user.BuffManager.GetValidActiveBuffs(config.Name, config.BetResource);
			// Melting buffs lose one turn per returned spin. Once at zero, they are removed at the
			// start of the next spin.
			foreach (var buff in validBuffs)
			{
				var msbuff = buff as MeltingStickySymbolBuff;
				if (msbuff != null)
				{
					msbuff.TurnsRemaining -= 1;
				}
			}

			// Non-scaling machines charge exactly 1 of the bet resource whatever the bet, which
			// matches the check in CanSpin.
			double resultBet = config.ScalingBet ? bet : 1;
      user.UpdateResource(new Resource { Name = Config.BetResource, Count = -resultBet });

			// The multiplier is clamped to at least 1. Spin exp is ExpSpinMultiplier × bet ×
			// multiplier. Example: 0.1 × 100 × 2 = 20. The uncharged bet is used even on
			// non-scaling machines.
			if (expMultiplier < 1)
				expMultiplier = 1;
			spin.Result.SpinExp = user.Level.ExpSpinMultiplier * bet * expMultiplier;
			// High-roller machines give no spin exp. They count spins, day streaks and tier spins
			// instead.
			if (Config.HighRoller)
      {
        spin.Result.SpinExp = 0;
				TriggerAchievement(AchievementAction.Spin, "Times", AchievementProgress.Increment, 1, user);

				string lastDayResKey = "HRLastDaySpin";
				DateTime epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Local);

				// Days are stored as whole-day numbers from a fixed local epoch. Example: a stored
				// 100 and a current 102 means a day was missed, so the streak resets to 0 and then
				// increments to 1. A current 101 just adds 1, and a current 100 changes nothing.
				int lastDayDiff = (int)user.GetResource(lastDayResKey).Count;

				int currDayDiff = (int)(DateTime.Now - epoch).TotalDays;

				int dayDiffRes = currDayDiff - lastDayDiff;

				if (dayDiffRes >= 1)
				{
					if (dayDiffRes > 1)
					{
						TriggerAchievement(AchievementAction.Spin, "Days", AchievementProgress.Reset, 0, user);
					}

					user.Resources[lastDayResKey] = new Resource { Name = lastDayResKey, Count = currDayDiff };

					TriggerAchievement(AchievementAction.Spin, "Days", AchievementProgress.Increment, 1, user);
				}

				// User specific tracking
				user.Stats.HighRollerTotalSpins += 1;
				user.Stats.HighRollerTierSpins += 1;
				if (!user.Stats.HighRollerTierStartDate.HasValue)
					user.Stats.HighRollerTierStartDate = DateTime.UtcNow;
      }
      
			user.UpdateResource(new Resource { Name = "Exp", Count = spin.Result.SpinExp });

      // Machine XP is spin exp plus every Exp winning. The Exp winnings are read here, before
      // expMultiplier is applied to them further down, so machine XP uses the unmultiplied values.
      if (Config.GrantMachineXP)
      {
        var machineXPResKey = GameConfig.GetMachineXPResourceKey(Config.Name);
        var oldMachineLevel = GameConfig.Instance.GetMachineLevelForXP(user.GetResource(machineXPResKey).Count, Config.MachineRarity);
        var machineExp = spin.Result.SpinExp;
        user.UpdateResource(new Resource {Name = machineXPResKey, Count = machineExp});

        var MachineExpBuffs = spin.AllWinnings().Where(r => r.Name == "Exp");
        double machineExpBuffTotal = 0;
        foreach (var buff in MachineExpBuffs)
        {
          machineExpBuffTotal += buff.Count;
        }
        user.UpdateResource(new Resource { Name = machineXPResKey, Count = machineExpBuffTotal });

				var machineLevelAfterAdd = GameConfig.Instance.GetMachineLevelForXP(user.GetResource(machineXPResKey).Count, Config.MachineRarity);

        double grantCredits = 0;
        double grantSpins = 0;
				int machineIndex = Config.MachineRarity - 1;
        // Each step indexes MachineLevels by the current level number to get the next entry, and
        // it adds that entry's reward for this rarity. Rarities outside a reward array add
        // nothing. Example: going from level 2 to level 4 sums two entries.
        while (oldMachineLevel.Level < machineLevelAfterAdd.Level)
        {
          oldMachineLevel = GameConfig.Instance.MachineLevels[oldMachineLevel.Level];

          if (machineIndex >= 0 && machineIndex < oldMachineLevel.LevelUpCreditReward.Length)
            grantCredits += oldMachineLevel.LevelUpCreditReward[machineIndex];

          if (machineIndex >= 0 && machineIndex < oldMachineLevel.LevelUpSpinReward.Length)
            grantSpins += oldMachineLevel.LevelUpSpinReward[machineIndex];
        }

        // A level-up is reported only when it grants credits or wheel spins. A level gained
        // without any reward leaves MachineLevelUp unset.
        if (grantCredits > 0 || grantSpins > 0)
        {
          spin.Result.MachineLevelUp = new MachineLevelUp { Level = machineLevelAfterAdd, GrantedWheelSpins = grantSpins, GrantedCredits = grantCredits };
          if (grantCredits > 0)
            user.Credits += grantCredits;
          if (grantSpins > 0)
            user.UpdateResource(new Resource {Name = Machine.LobbyWheelMachine.SpinAmountKey, Count = grantSpins});
        }
      }

			// Exp payouts are scaled in place, so the winnings applied to the user and returned in
			// the spin both carry the multiplied exp.
			foreach (var payout in spin.AllWinnings())
			{
				if (payout.Name == "Exp")
					payout.Count *= expMultiplier;

			}
			
			user.UpdateResources(spin.AllWinnings());
			user.DrainWinPoints(spin.AllWinnings());
			// Trade any resource that reached its source amount for another and report the trade in the winnings.
			if (config.ResourceTrades != null)
			{
				// Each trade fires at most once per spin, when the user holds at least its source
				// amount. It also adds two entries to Winnings, showing the amount spent and the
				// amount received.
				foreach (var trade in config.ResourceTrades)
				{
					if (user.GetResource(trade.SourceResource.Name).Count >= trade.SourceResource.Count)
					{
						user.UpdateResources(trade.GenerateTradeList());
						spin.Result.Winnings.Add(new TradeSource() { Payout = new Payout() { RewardType = trade.SourceResource.Name, Amount = -trade.SourceResource.Count } });
						spin.Result.Winnings.Add(new TradeResult() { Payout = new Payout() { RewardType = trade.ResultResource.Name, Amount = trade.ResultResource.Count } });
					}
				}
			}

			// Achievement tracking applies only to real high-roller spins. Line wins, free-spin
			// scatters and resource grants each feed their own achievement actions.
			if (Config.HighRoller && !simulationMode)
			{
				foreach (var win in spin.Result.Winnings)
				{
					if (win is WinningLine)
					{
						TriggerAchievement(AchievementAction.Win, win.Payout.Symbol.Name, AchievementProgress.Increment, 1, user);
						if (win.Payout.Count == 5)
						{
							TriggerAchievement(AchievementAction.FiveOfKind, null, AchievementProgress.Increment, 1, user);
						}

					}
					else if (win is WinningScatter)
					{
						if (win.Payout.RewardType == "FreeSpin")
						{
							TriggerAchievement(AchievementAction.FreeSpin, null, AchievementProgress.Increment, 1, user);
						}
					}
					else if (win is ResourceGrant)
					{
						TriggerAchievement(AchievementAction.Collect, win.Payout.RewardType, AchievementProgress.Increment, win.Payout.Amount, user);
					}
				}

				// Credit winnings are summed over all winnings. Tiers are checked from the highest
				// down, so one spin counts toward only one win tier. Example: bet 10 with
				// thresholds 10, 25 and 50 and winnings of 300 gives EpicWin only.
				double totalWinnings = 0;
				var creditWins = spin.AllWinnings().Where(r => r.Name == "Credits").ToList();
				foreach (var res in creditWins)
				{
					totalWinnings += res.Count;
				}

				// The Win and Lose streaks reset each other, so each one counts consecutive spins
				// of its kind.
				if (totalWinnings == 0)
				{
					TriggerAchievement(AchievementAction.Spin, "Lose", AchievementProgress.Increment, 1, user);
					TriggerAchievement(AchievementAction.Spin, "Win", AchievementProgress.Reset, 0, user);
				}
				else
				{
					TriggerAchievement(AchievementAction.Spin, "Win", AchievementProgress.Increment, 1, user);
					TriggerAchievement(AchievementAction.Spin, "Lose", AchievementProgress.Reset, 0, user);

					if (totalWinnings >= Config.UltraWinThreshold * bet)
					{
						TriggerAchievement(AchievementAction.EpicWin, null, AchievementProgress.Increment, 1, user);
					}
					else if (totalWinnings >= Config.MegaWinThreshold * bet)
					{
						TriggerAchievement(AchievementAction.MegaWin, null, AchievementProgress.Increment, 1, user);
					}
					else if (totalWinnings >= Config.BigWinThreshold * bet)
					{
						TriggerAchievement(AchievementAction.BigWin, null, AchievementProgress.Increment, 1, user);
					}
				}

				// Check for completion buff
				AchievementCompleteBuff completeBuff = user.BuffManager.ActiveBuffs.FirstOrDefault(b => b.GetType() == typeof(AchievementCompleteBuff)) as AchievementCompleteBuff;

				// A completion buff copies its achievement's Count into the progress resource and
				// is then consumed.
				if (completeBuff != null && completeBuff.Achievement != null)
				{
					string res = completeBuff.Achievement.GetResourceKey();
					user.Resources[res] = new Resource { Name = res, Count = completeBuff.Achievement.Count };

					user.BuffManager.ActiveBuffs.Remove(completeBuff);
				}

				// Achievements that were active before the spin but no longer are have been completed.
				var latestAchievementState = GameConfig.Instance.GetActiveAchievements(user);
				// Achievements active before the spin but missing from the new active list are
				// treated as completed. Each one gets its completion key and its credit reward.
				var completedAchievements = existingAchievements.Where(a => !latestAchievementState.Contains(a)).ToList();
				foreach (var completed in completedAchievements)
				{
					user.UpdateResource(new Resource { Name = completed.GetCompletionKey(), Count = 1 });
					user.UpdateResource(new Resource { Name = "Credits", Count = completed.CreditReward });
				}

				spin.Result.CompletedAchievements = completedAchievements;

				// Check for group completions
				if (completedAchievements.Count > 0)
				{
					// Only the group of the first completed achievement is checked.
					var groupId = completedAchievements[0].Group;

					var groupKey = Achievement.GetGroupCompletionKey(groupId);

					// A group is complete when no active achievements remain in it. The group key
					// resource stops the reward from being granted twice.
					var incompleteGroupAchievements = GameConfig.Instance.GetActiveAchievements(user, groupId).ToArray();

					// Group complete and not already rewarded.
					if (incompleteGroupAchievements.Length == 0 && !user.Resources.ContainsKey(groupKey))
					{
						user.UpdateResource(new Resource { Name = groupKey, Count = 1 });

						var groupReward = GameConfig.Instance.AchievementGroupRewards.FirstOrDefault(r => r.Group == groupId);
						if (groupReward != null)
						{
							// BonusBuff adds to the daily bonus buff and TimeAdjustment overwrites
							// the time modifier. Any other reward type grants nothing but is still
							// reported.
							switch (groupReward.Type)
							{
								case "BonusBuff":
									user.UpdateResource(new Resource { Name = "DailyBonusCreditBuff", Count = groupReward.Amount });
									break;
								case "TimeAdjustment":
									user.Resources["DailyBonusTimeMod"] = new Resource { Name = "DailyBonusTimeMod", Count = groupReward.Amount };
									break;
							}

							spin.Result.CompletedGroupAchievements = new List<AchievementGroupReward> { groupReward };
						}
					}
				}
			}

			// This runs after the spin's credit changes, so it sees the final balance.
			if (managedMode)
      {
        PostSpinManagedWeightCheck(user);
      }
			
      return spin;
    }

    /// <summary>
    /// Scores the grid for an enumerated position rather than a random one, treating pos as a
    /// mixed-radix number with one digit per reel. Example: reels with 10 and 20 stops and pos 57
    /// give stop 7 on reel 0, then pos (57-7)/10 = 5 and stop 5 on reel 1.
    /// </summary>
    public SpinResult CalculateResultsForPosition(int pos, User user, double luckFactor = 1)
    {
      // Positions must be below the layout's total stop count, otherwise this throws.
      if (pos >= config.Layout.GetTotalStops(luckFactor))
        throw new Exception("Pos out of bounds");

      var visibleSymbols = new MachineSymbols();
      for (int i = 0; i < config.Layout.Count; ++i)
      {
        var layout = config.Layout[i];
        int totalWeight = 0;
        foreach (var reelSym in layout)
          totalWeight += reelSym.GetWeight(luckFactor);

        int reelStop = pos % layout.GetTotalStops(luckFactor);
        pos -= reelStop;
        pos /= layout.GetTotalStops(luckFactor);


        var shiftedReel = new ReelSymbols();
        for (int j = 0; j < config.VisibleSymbolsPerReel; ++j)
        {
          Symbol CurrentReelSymbol = null;
          // Each symbol spans as many consecutive stops as its weight. The symbol is found by
          // subtracting weights until the remainder goes negative. Example: with weights 2 and 1,
          // stops 0 and 1 show the first symbol and stop 2 the second.
          int randomizedShift = (reelStop + j) % totalWeight;
          foreach (var reelSym in layout)
          {
            randomizedShift -= reelSym.GetWeight(luckFactor);
            if (randomizedShift < 0)
            {
              CurrentReelSymbol = reelSym.Symbol;
              break;
            }
          }

          if (CurrentReelSymbol != null)
          {
            shiftedReel.Add(CurrentReelSymbol);
          }
          else
          {
            throw new Exception("Symbol not found!");
          }
        }
        visibleSymbols.Add(shiftedReel);
      }

      return CalculateResultsForLayout(visibleSymbols, user);
    }

    /// <summary>
    /// Scores a grid: applies buff overrides, line payouts, scatters, anticipations and random
    /// resource grants, then sorts the winnings. The overrides write into the caller's
    /// visibleSymbols, so the caller's grid is changed as well.
    /// </summary>
    private SpinResult CalculateResultsForLayout(MachineSymbols visibleSymbols, User user)
    {
      SpinResult results = new SpinResult();

      List<int> reels = new List<int>();

      var features = user.BuffManager.GetValidActiveBuffs(config.Name, config.BetResource);

      // First lets check whether we have any adjustment buffs to apply for the current result layout, such as sticky wilds.
      foreach (var buff in features)
      {
        // Sticky, sync-hidden and super-stack buffs each replace the symbol at their X, Y cell
        // before any line is read.
        if (buff is ResultLayoutAdjustmentBuff)
        {
          if (buff is StickySymbolBuff)
          {
            var stickyBuff = buff as StickySymbolBuff;
            visibleSymbols[stickyBuff.X][stickyBuff.Y] = stickyBuff.StuckSymbol;
          }
          else if (buff is SyncHiddenSymbolBuff)
          {
            var syncHiddenBuff = buff as SyncHiddenSymbolBuff;
            visibleSymbols[syncHiddenBuff.X][syncHiddenBuff.Y] = syncHiddenBuff.StuckSymbol;
          }
          else if (buff is SuperStackSymbolBuff)
          {
            var superStackBuff = buff as SuperStackSymbolBuff;
            visibleSymbols[superStackBuff.X][superStackBuff.Y] = superStackBuff.StuckSymbol;
          }
        }
      }
      
			// First lets get all the lines used in the result.
			List<PaylineSymbols> lineSymbols = new List<PaylineSymbols>();
      // Each payline gives the masked view of the grid along its path. Later steps work only on
      // these views.
      foreach (Payline payline in config.Paylines)
      {
        lineSymbols.Add(payline.GetMaskedLine(visibleSymbols));
      }
      
			// Next lets check what payouts can be applied to each line.
			foreach (var line in lineSymbols)
      {
        // Of all matching line payouts, the one with the highest Amount is kept. On a tie, the
        // first one found wins.
        List<LinePayout> linePayouts = new List<LinePayout>();
        foreach (var result in config.Payouts)
        {
          if (result is LinePayout)
          {
            var linePayout = result as LinePayout;
            if (linePayout.LineMatches(line))
            {
              linePayouts.Add(linePayout);
            }
          }
        }
				
				// Get highest one from the above list.
				if (linePayouts.Count > 0)
				{
          LinePayout chosenResult = null;
          foreach (LinePayout payout in linePayouts)
          {
            if (chosenResult == null || chosenResult.Amount < payout.Amount)
            {
              chosenResult = payout;
            }
          }

					// Calculate additional multipliers for the current result (and wilds if we have any) to be applied to this specific win.
					var currentMultiplier = 1.0d;
					// The base multiplier is the largest symbol multiplier on the line, never
					// below 1. Buffs for this machine and bet type that boost this payout's reward
					// type then multiply it.
					foreach (SymbolWithPosition triple in line)
					{
						if (triple.Symbol.Multiplier > currentMultiplier)
							currentMultiplier = triple.Symbol.Multiplier;
					}
					
					// Gather the adjustment Buffs that we need to apply for this scenario.
					foreach (var buff in user.BuffManager.ActiveBuffs)
					{
            if (buff.IsMachineSpecific() &&
                buff.TargetMachine == config.Name)
						{
							if (buff.IsMachineTypeSpecific() &&
                  buff.TargetMachineType == config.BetResource)
							{
								if (buff is ResourceInflowBuff && chosenResult.RewardType == (buff as ResourceInflowBuff).TargetResource)
								{
									if (buff is MultiplierBuff)
									{
										currentMultiplier *= (buff as MultiplierBuff).ResourceMultiplier;
									}
								}
							}
						}
					}
					
					bool overruled = false;
					// In "Longest" mode, a new line of the same symbol that is at least as long
					// replaces an earlier line it overrules. A shorter new line is dropped when an
					// earlier line overrules it. Only the first such earlier line is considered.
					if (Config.PayoutType == "Longest")
					{

						WinningLine existingWinLine = null;
						foreach (var currentWinning in results.Winnings)
						{
							if (currentWinning is WinningLine)
							{
								var currentWinLine = currentWinning as WinningLine;
								if (chosenResult.Symbol == currentWinLine.Payout.Symbol)
								{
									if (chosenResult.Count >= currentWinLine.Payout.Count)
									{
										// We have to overrule if the result's lines overlap correctly to avoid a payout on both directions of the row.
										if (line.Overrules(currentWinLine.Symbols, chosenResult.Symbol))
										{
											existingWinLine = currentWinLine;
											break;
										}
									}
									else if (chosenResult.Count < currentWinLine.Payout.Count)
									{
										// A shorter line is dropped only when the longer earlier
										// line overrules it. Without an overrule, both lines pay.
										if (currentWinLine.Symbols.Overrules(line, chosenResult.Symbol))
										{
											overruled = true;
											break;
										}
									}
								}
							}
						}

						if (existingWinLine != null)
						{
							results.Winnings.Remove(existingWinLine);
						}
					}
					
					// A line that was not overruled is added even when it displaced an earlier
					// one, so each symbol keeps only its longest overlapping win.
					if (!overruled)
						results.Winnings.Add(new WinningLine { Payline = line.Payline, Symbols = line, Payout = chosenResult, Multiplier = currentMultiplier });
				}


				// Gather any anticipations for this line.
				foreach (var anticip in Config.Anticipation)
				{
					// Line anticipations add the reel number they flag. Duplicates are removed
					// later.
					if (anticip is LineAnticipation)
					{
						int reelNum;
						List<Point2> pos;
						if ((anticip as LineAnticipation).IsAnticipated(line, out reelNum, out pos))
						{
							reels.Add(reelNum);
						}
					}
				}
			}
			
			// Check for any scatter pay outs.
			foreach (var result in config.Payouts)
      {
          // A ScatterPayout pays once per grid. An IndependantScatterPayout pays once for every
          // matching cell and records that cell's position.
          if (result is ScatterPayout)
					{
            ScatterPayout scatterPayout = result as ScatterPayout;
            if (scatterPayout.ScatterMatches(visibleSymbols))
            {
              results.Winnings.Add(new WinningScatter { Payout = result });
            }
					}
					else if (result is IndependantScatterPayout)
					{
						IndependantScatterPayout scatterPayout = result as IndependantScatterPayout;
						int x = 0;
						foreach (ReelSymbols reelSymbols in visibleSymbols)
						{
							int y = 0;
							foreach (Symbol symbol in reelSymbols)
							{
								if (scatterPayout.ScatterMatch(symbol))
								{
									results.Winnings.Add(new WinningIndependantScatter( ) { Payout = result, Pos = new Point2(x, y), DoubleExpAdded = false, });
									// While any DoubleExpBuff is active, each Exp scatter is added
									// a second time with DoubleExpAdded set, so the exp is doubled
									// by duplication.
									if (result.RewardType == "Exp")
									{
										var doubleExpBuff = user.BuffManager.ActiveBuffs.Find(b => b is DoubleExpBuff);
										if (doubleExpBuff != null)
											results.Winnings.Add(new WinningIndependantScatter() { Payout = result, Pos = new Point2(x, y), DoubleExpAdded = true, });
									}
											
								}
								y++;
							}
							x++;
						}
					}
      }

			// Lets gather up the rest of the anticipations.
			var scatterPositions = new List<Point2>();
			foreach (var anticip in Config.Anticipation)
			{ 
				if (anticip is ScatterAnticipation)
				{
					List<int> pos;
					List<Point2> scatPos;
					if ((anticip as ScatterAnticipation).IsAnticipated(visibleSymbols, config, out pos, out scatPos))
					{
						reels.AddRange(pos);
					}
					// Scatter positions are kept even when the anticipation does not fire. Only
					// the reel list depends on IsAnticipated.
					scatterPositions.AddRange(scatPos);
				}
			}

			// It should be fine for us to just store reel values and remove any duplicates.
			var uniqueReels = new List<int>();
			// Duplicates are removed and first-seen order is kept. Example: 2, 4, 2 becomes 2, 4.
			foreach (var res in reels)
			{
				if (!uniqueReels.Contains(res))
					uniqueReels.Add(res);
			}
			results.AnticipationReels = uniqueReels;
			results.AnticipatingSymbols = scatterPositions;

			if (Config.ChanceOfResourceGrant != null)
			{
				// The first table picks how many grants to draw. Each grant is then drawn
				// separately from the loot table.
				var times = Config.ChanceOfResourceGrant.PickRandom(Rand);
				for (int i = 0; i < times.Count; ++i)
				{
					// Every grant adds a real winning plus a mirror entry whose reward type has
					// "Granted" appended.
					WeightedResource grant = Config.ResourceGrantLootTable.PickRandom(Rand);
					results.Winnings.Add(new ResourceGrant() { Payout = new ResourceGrantPayout() { Amount = grant.Count, RewardType = grant.Name } });

          // This is only to get correct count for off screen updates, not to save server side, cause we have animation counters for stat tracking.
          results.Winnings.Add(new Winning() { Payout = new ResourceGrantPayout() { Amount = grant.Count, RewardType = grant.Name + "Granted" } });
        }
			}

			// This has to be done to ensure that winnings are shown with the biggest one at the top (sans credits);
			// other reward types follow in name order.
			results.Winnings.Sort((a, b) =>
														{
															// Credits come first. Within one reward type, larger
															// amounts come first, and other types follow in
															// ordinal name order. Example: Exp 5, Credits 10,
															// Credits 50, Gems 2 sorts to Credits 50, Credits
															// 10, Exp 5, Gems 2. List.Sort is not stable, so
															// equal amounts may swap.
															if (a.Payout.RewardType == b.Payout.RewardType)
															{
																return -(a.Payout.Amount).CompareTo(b.Payout.Amount);
															}
															else if (a.Payout.RewardType == "Credits")
															{
																return -1;
															}
															else
															{
																return b.Payout.RewardType == "Credits" ? 1 : string.CompareOrdinal(a.Payout.RewardType, b.Payout.RewardType);
															}
														});

			return results;
    }
  }
}
