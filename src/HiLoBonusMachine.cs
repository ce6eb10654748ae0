/*
 * Plays a hi-lo card bonus over card values 2 to 14. GetTotalPicks draws a round's step count by
 * weight from the config's results. GetReward and GetRewards scale those results' rewards by the
 * bet. GetNextValue deals the next card relative to the current one under a filter, using
 * PickFrom. Each instance draws from its own Random.
 */
namespace Engine
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class HiLoBonusMachine : BonusMachine
	{
		private System.Random Rand;
		private HiLoConfig config;

		public HiLoConfig Config { get { return config; } }

		public HiLoBonusMachine(HiLoConfig hiloConfig)
		{
			this.config = hiloConfig;
			// Seeded from the next value of the shared static generator rather than from the
			// clock.
			this.Rand = new System.Random(RandSeed.Next());
		}

		/// <summary>
		/// Weighted draw that returns the chosen result's Step. Example: weights 1 and 3 total 4; a
		/// roll of 2.5 is not below 1, so it drops to 1.5, which is below 3, and the second result
		/// wins. An empty list throws.
		/// </summary>
		public int GetTotalPicks()
		{
			float totalWeight = 0;
			foreach (HiLoResult result in config.PossibleResults)
			{
				totalWeight = totalWeight + result.Weight;
			}

			float randomWeight = (float)Rand.NextDouble() * totalWeight;

			int resultIndex = 0;
			for (int i = 0; i < config.PossibleResults.Count; i++)
			{
				if (randomWeight < config.PossibleResults[i].Weight)
				{
					resultIndex = i;
					break;
				}
				else
				{
					randomWeight = randomWeight - config.PossibleResults[i].Weight;
				}
			}

			return config.PossibleResults[resultIndex].Step;
		}


		/// <summary>
		/// Uses the first result with that Step; a step with no result throws, since Find returns
		/// null.
		/// </summary>
		public double GetReward(int steps, double betAmount)
		{
			return config.PossibleResults.Find(r => r.Step == steps).Reward * betAmount;
		}

		public List<double> GetRewards(double betAmount)
		{
			List<double> outcomes = new List<double>();

			foreach (HiLoResult result in config.PossibleResults)
			{
				outcomes.Add(result.Reward * betAmount);
			}
			return outcomes;
		}

		/// <summary>
		/// Picks the side with more values among 2 to 14, and a tie goes to Hi. For 8 there are six
		/// on each side, so Hi; for 9 there are seven below and five above, so Low.
		/// </summary>
		public HiLoChoice GetLogicalChoice(int currentValue)
		{
			List<int> lowValues = new List<int>();
			List<int> hiValues = new List<int>();

			for (int i = 2; i < 15; i++)
			{
				if (i < currentValue)
				{
					lowValues.Add(i);
				}
				else if (i > currentValue)
				{
					hiValues.Add(i);
				}
			}

			if (lowValues.Count > hiValues.Count)
			{
				return HiLoChoice.Low;
			}
			else
			{
				return HiLoChoice.Hi;
			}
		}

		/// <summary>
		/// Fail forces the opposite side; when that side has no card, the next card ties the current
		/// one, which is still a miss. The logical filters honour the guess only when more than
		/// three cards remain on that side. Any other filter draws from every value except the
		/// current one. The return value is whether the guess was right, and it is true when the
		/// choice is neither Hi nor Low.
		/// </summary>
		public bool GetNextValue(int currentValue, HiLoChoice userChoice, HiLoNextFilter filter, out int nextValue)
		{
			List<int> lowValues = new List<int>();
			List<int> hiValues = new List<int>();
			List<int> allOtherValues = new List<int>();

			// The current value joins no list, so only the Fail fallback can deal a tie.
			for (int i = 2; i < 15; i++)
			{
				if (i < currentValue)
				{
					lowValues.Add(i);
					allOtherValues.Add(i);
				}
				else if (i > currentValue)
				{
					hiValues.Add(i);
					allOtherValues.Add(i);
				}
			}

			if (filter == HiLoNextFilter.Fail)
			{
				if (userChoice == HiLoChoice.Low)
				{
					nextValue = hiValues.Count > 0 ? PickFrom(hiValues) : currentValue;
				}
				else
				{
					nextValue = lowValues.Count > 0 ? PickFrom(lowValues) : currentValue;
				}
			}
			else if(filter == HiLoNextFilter.LogicalOrRandom || filter == HiLoNextFilter.LogicalOnlyCentered)
			{
				bool chooseLogical = ((userChoice == HiLoChoice.Low && lowValues.Count > 3) || (userChoice == HiLoChoice.Hi && hiValues.Count > 3));
				if(filter == HiLoNextFilter.LogicalOrRandom)
				{
					if (chooseLogical)
					{
						if (userChoice == HiLoChoice.Low)
						{
							nextValue = PickFrom(lowValues);
						}
						else
						{
							nextValue = PickFrom(hiValues);
						}
					}
					else
					{
						nextValue = PickFrom(allOtherValues);
					}
				}
				else
				{
					// This filter limits picks to 4 through 12. When the guess is not honoured it
					// deals from the opposite side, so the guess misses.
					if (chooseLogical==true)
					{
						if (userChoice == HiLoChoice.Low)
						{
							nextValue = PickFrom(lowValues,true);
						}
						else
						{
							nextValue = PickFrom(hiValues,true);
						}
					}
					else
					{
						if (userChoice == HiLoChoice.Low)
						{
							nextValue = PickFrom(hiValues, true);
						}
						else
						{
							nextValue = PickFrom(lowValues, true);
						}
					}
				}
			}
			else
			{
				nextValue = PickFrom(allOtherValues);
			}

			if(userChoice == HiLoChoice.Hi)
			{
				return nextValue > currentValue;
			}
			else if(userChoice == HiLoChoice.Low)
			{
				return nextValue < currentValue;
			}
			
			return true;
		}

		/// <summary>
		/// With centered set, only values 4 to 12 are eligible. An empty list or empty subset makes
		/// Rand.Next(0) return 0, and the indexing then throws.
		/// </summary>
		public int PickFrom(List<int>values, bool centered=false)
		{
			int finalValue = 0;

			if(centered==true)
			{
				List<int> subsetValues = new List<int>();
				foreach (int v in values)
				{
					if (v > 3 && v < 13)
					{
						subsetValues.Add(v);
					}
				}

				finalValue = subsetValues[Rand.Next(subsetValues.Count)];
			}
			else
			{
				finalValue = values[Rand.Next(values.Count)];
			}
			return finalValue;
		}


		private static System.Random RandSeed = new System.Random();
	}
	
}
