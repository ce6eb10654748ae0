/*
 * Runs the lobby prize wheel for one user. Spin spends a stored spin and chooses a reward, either
 * from GameConfig's WheelFTUE script matched on the spin count or by a weighted roll. It then pays
 * the reward from the payout row for the user's level, as credits, XP, extra spins or a bonus game
 * that grants a machine bundle or credits. Spin counts and tallies live in the user's resources
 * under the static keys, so NumberOfSpins always reads them live. WeightSum is summed once in the
 * constructor and is not updated if the reward list changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine.Machine
{
	public class LobbyWheelMachine
	{
		public LobbyWheelMachine(List<Engine.Config.WheelReward> rewards, List<Engine.Config.WheelRewardPayout> payouts, List<BundleDescription> bundles, User user)
		{
			User = user;

			WheelPayouts = payouts;
			WheelRewards = rewards;
			Bundles = bundles;
			
			Rand = new Random();
			
			foreach (Engine.Config.WheelReward reward in WheelRewards)
				WeightSum += reward.Chance;
		}
		
		/// <summary>
		/// Resource names under which the spin balance and the wheel and bonus-game tallies are
		/// kept on the user.
		/// </summary>
		public static readonly string SpinAmountKey = "PrizeWheelSpins";
		public static readonly string TimesSpunKey = "TimesPrizeWheelSpun";
		public static readonly string TimesPlayedBonusGameKey = "TimesPlayedBonusGame";
		
		public List<Engine.Config.WheelReward> WheelRewards { get; private set; }
		public List<Engine.Config.WheelRewardPayout> WheelPayouts { get; private set; }
		public List<BundleDescription> Bundles { get; private set; }
		
		private User User { get; set; }
		
		private Random Rand { get; set; }
		
		private double WeightSum { get; set; }
		
		public int NumberOfSpins
		{
			get
			{
				return GetNumberOfSpins(User);
			}
		}
		
		public bool CanSpin()
		{
			return NumberOfSpins > 0;
		}
		
		public Dictionary<Engine.Config.WheelRewardType, double> GetPayoutMap()
		{
			// The row for the user's level, or else the highest row below it. Returns null when no
			// row is at or below the user's level; a credit, XP or free-spin reward would then
			// throw in Spin.
			Engine.Config.WheelRewardPayout payout = WheelPayouts.Where(p => p.Level <= User.Level.LevelNum).OrderByDescending(p => p.Level).FirstOrDefault();
			if (payout == null)
				return null;
			
			return payout.RewardMap;
		}
		
		/// <summary>
		/// Returns null without changes when no spins are left. The counters are updated first, so
		/// the script check sees this spin: on a user's first spin timesSpun is 1 and matches
		/// Attempt 1.
		/// </summary>
		public LobbyWheelResult Spin()
		{
			if (!CanSpin())
				return null;
			
            User.UpdateResource(new Resource() { Name = SpinAmountKey, Count = -1 });
            User.UpdateResource(new Resource() { Name = TimesSpunKey, Count = 1 });
			
			Engine.Config.WheelReward reward = null;
			if (GameConfig.Instance.WheelFTUE != null)
			{
				int timesSpun = (int)User.GetResource(TimesSpunKey).Count;
				foreach (Engine.Config.WheelFTUEConfig ftueConfig in GameConfig.Instance.WheelFTUE)
				{
					if (ftueConfig.Type == Engine.Config.WheelFTUEType.Wheel && ftueConfig.Attempt == timesSpun)
					{
						// Enum.Parse throws when Result names no reward type. If no wheel reward
						// has that type, reward stays null and the weighted roll is used.
						Engine.Config.WheelRewardType rewardType = (Engine.Config.WheelRewardType)Enum.Parse(typeof(Engine.Config.WheelRewardType), ftueConfig.Result);
						reward = WheelRewards.FirstOrDefault(r => r.RewardType == rewardType);
						break;
					}
				}
			}
			
			if (reward == null)
			{
				reward = this.RollForReward();
			}
			
			Dictionary<Engine.Config.WheelRewardType, double> payoutMap = GetPayoutMap();

            LobbyWheelResult res = new LobbyWheelResult();
			
			res.WheelReward = reward;
			
			// If both the script and the roll give no reward, reading RewardType throws.
			switch(reward.RewardType)
			{
				case Engine.Config.WheelRewardType.SmallCredit:
				case Engine.Config.WheelRewardType.MediumCredit:
				case Engine.Config.WheelRewardType.LargeCredit:
				case Engine.Config.WheelRewardType.MassiveCredit:
					// The payout map must contain this reward type, or the indexer throws.
					res.CreditGain = payoutMap[reward.RewardType];
					User.Credits += res.CreditGain;
					break;
				case Engine.Config.WheelRewardType.PlayerXP:
				case Engine.Config.WheelRewardType.PlayerXP2:
					res.PlayerXPGain = payoutMap[reward.RewardType];
					User.Exp += res.PlayerXPGain;
					break;
				case Engine.Config.WheelRewardType.FreeSpin:
					res.FreeSpinGain = payoutMap[reward.RewardType];
					User.UpdateResource(new Resource() { Name = SpinAmountKey, Count = res.FreeSpinGain });
					break;
				case Engine.Config.WheelRewardType.BonusGame:
					// Counted before the script lookup, so the first bonus game matches Attempt 1.
					User.UpdateResource(new Resource() { Name = TimesPlayedBonusGameKey, Count = 1 });
					
					BundleDescription reward_bundle = null;
					if (GameConfig.Instance.WheelFTUE != null)
					{
						int timesGivenBonus = (int)User.GetResource(TimesPlayedBonusGameKey).Count;
						foreach (Engine.Config.WheelFTUEConfig ftueConfig in GameConfig.Instance.WheelFTUE)
						{
							if (ftueConfig.Type == Engine.Config.WheelFTUEType.BonusGame && timesGivenBonus == ftueConfig.Attempt)
							{
								reward_bundle = Bundles.FirstOrDefault(b => b.Name == ftueConfig.Result);
								break;
							}
						}
					}
					
					List<BundleDescription> possibleBundles = new List<BundleDescription>();
					
					const int MaxTierLevels = 10;
					// Gathers one random bundle per tier from 1 up to 9, stopping at the first
					// tier with none. With bundles in tiers 1, 2 and 4, only tiers 1 and 2 are
					// gathered.
					for (int tier = 1; tier < MaxTierLevels; ++tier)
					{
						BundleDescription[] tier_bundles = Bundles.Where(b => b.Lobby == tier).ToArray();
						if (tier_bundles.Length == 0)
						{
							break;
						}
						
						int offset = Rand.Next(0, tier_bundles.Length);
						possibleBundles.Add(tier_bundles[offset]);
					}
					
					if (reward_bundle == null && possibleBundles.Count > 0)
					{
						// Rolls of 0 to 69 give tier 1, 70 to 89 give tier 2, and 90 to 99 give
						// tier 3. If that tier was not gathered, the highest gathered tier is used.
						int roll = Rand.Next(0, 100);
						int rarity_level = 1;
						if (roll >= 90)
							rarity_level = 3;
						else if (roll >= 70)
							rarity_level = 2;
						else
							rarity_level = 1;
						
						reward_bundle = possibleBundles.LastOrDefault(b => b.Lobby <= rarity_level);
					}
					else if (reward_bundle != null)
					{
						// A scripted bundle joins the shown choices when its tier's random pick
						// was a different bundle or its tier was not gathered.
						if (!possibleBundles.Contains(reward_bundle))
							possibleBundles.Add(reward_bundle);
					}
					
					res.AwardedBundle = reward_bundle;
					res.PossibleBundles = possibleBundles.ToArray();
					
					// A bundle the user has no machine experience for unlocks a new machine.
					// Otherwise, or when there is no bundle to award, credits are paid by tier:
					// 20000, 40000 for tier 2, or 75000 for tier 3.
					if (reward_bundle != null && GameConfig.GetMachineXP(reward_bundle, User) == 0)
					{
						string resourceKey = GameConfig.GetMachineXPResourceKey(reward_bundle);
						User.UpdateResource(new Resource() { Name = resourceKey, Count = 1 });
						res.isNewMachine = true;
					}
					else
					{
						double credit_award = 20000;
						if (reward_bundle?.Lobby == 2)
							credit_award = 40000;
						else if (reward_bundle?.Lobby == 3)
							credit_award = 75000;
						
						User.Credits += credit_award;
						res.CreditGain += credit_award;
					}
					break;
			}
			
			return res;
		}
		
		/// <summary>
		/// Walks the rewards, adding up Chance until the roll falls below the running total.
		/// Example: chances 5, 3 and 2 give WeightSum 10; a roll of 6.2 is not below 5 but is below
		/// 8, so the second reward wins. An empty list or a zero sum returns null.
		/// </summary>
		private Engine.Config.WheelReward RollForReward()
		{
            double randomWeight = this.Rand.NextDouble() * this.WeightSum;

            double rolledWeight = 0;
            Engine.Config.WheelReward reward = null;
            foreach (Engine.Config.WheelReward possible in this.WheelRewards)
            {
                if (randomWeight < rolledWeight + possible.Chance)
                {
                    reward = possible;
                    break;
                }
                rolledWeight += possible.Chance;
            }

            return reward;
		}
		
		/// <summary>
		/// Static so it can read any user's spin balance without a machine. The resource count is
		/// cast to int, dropping any fraction.
		/// </summary>
		public static int GetNumberOfSpins(User user)
		{
			return (int)user.GetResource(SpinAmountKey).Count;
		}
	}
}
