namespace Engine
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// An amount of one named resource, such as "Credits" or "Exp".
	/// </summary>
	public class Resource
	{
		private string _name;
		public string Name { get { return _name; } set { _name = value; } }

		private double _count;
		public double Count { get { return _count; } set { _count = value; } }
	}

	/// <summary>
	/// A resource with a weight for a random pick.
	/// </summary>
	public class WeightedResource : Resource
	{
		private double _weight;
		public double Weight { get { return _weight; } set { _weight = value; } }
	}

	public class LootTable : List<WeightedResource>
	{
		public WeightedResource PickRandom(Random rand)
		{
			return WeightedPick.Pick(this, r => r.Weight, rand);
		}
	}

	/// <summary>
	/// Once the user holds SourceResource's count of it, it is traded for ResultResource.
	/// </summary>
	public class ResourceTrade
	{
		private Resource _sourceResource;
		public Resource SourceResource { get { return _sourceResource; } set { _sourceResource = value; } }

		private Resource _resultResource;
		public Resource ResultResource { get { return _resultResource; } set { _resultResource = value; } }

		public List<Resource> GenerateTradeList()
		{
			return new List<Resource>
			{
				new Resource { Name = SourceResource.Name, Count = -SourceResource.Count },
				ResultResource
			};
		}
	}

	/// <summary>
	/// One bet a player may choose from MinLevel on.
	/// </summary>
	public class Bet
	{
		private double _betAmount;
		public double BetAmount { get { return _betAmount; } set { _betAmount = value; } }

		private int _minLevel;
		public int MinLevel { get { return _minLevel; } set { _minLevel = value; } }
	}

	internal static class WeightedPick
	{
		/// <summary>
		/// Picks an item with a chance in proportion to its weight. Items weighing 0 are never picked,
		/// and an empty list or one with no weight gives null.
		/// </summary>
		public static T Pick<T>(IEnumerable<T> items, Func<T, double> weight, Random rand) where T : class
		{
			double total = 0;
			foreach (T item in items)
				total += weight(item);

			double roll = rand.NextDouble() * total;
			T picked = null;
			foreach (T item in items)
			{
				if (weight(item) <= 0)
					continue;
				picked = item;
				if (roll < weight(item))
					break;
				roll -= weight(item);
			}
			return picked;
		}
	}
}
