namespace Engine
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// How managed spins steer a player's results.
	/// </summary>
	public enum SpinResultMode
	{
		Neutral,
		Down,
		Up
	}

	/// <summary>
	/// A player: resources by name, chosen bet, buffs, statistics and the dates the game keeps.
	/// </summary>
	public class User
	{
		private Dictionary<string, Resource> _resources;
		public Dictionary<string, Resource> Resources { get { return _resources; } }

		private Dictionary<string, DateTime> _dates;

		private double _betAmount;
		public double BetAmount { get { return _betAmount; } set { _betAmount = value; } }

		private SpinResultMode _resultMode;
		public SpinResultMode ResultMode { get { return _resultMode; } set { _resultMode = value; } }

		private BuffManager _buffManager;
		public BuffManager BuffManager { get { return _buffManager; } }

		private UserStats _stats;
		public UserStats Stats { get { return _stats; } }

		public User()
		{
			_resources = new Dictionary<string, Resource>();
			_dates = new Dictionary<string, DateTime>();
			_buffManager = new BuffManager();
			_stats = new UserStats();
		}

		public double Credits { get { return GetResource("Credits").Count; } set { GetResource("Credits").Count = value; } }

		public double Exp { get { return GetResource("Exp").Count; } set { GetResource("Exp").Count = value; } }

		/// <summary>
		/// The level follows the experience, so spins and the prize wheel raise it.
		/// </summary>
		public Level Level { get { return GameConfig.Instance.CalculateLevelForExp(Exp).Level; } }

		/// <summary>
		/// A resource the user has never had is stored with a count of 0, so callers may write to it.
		/// </summary>
		public Resource GetResource(string name)
		{
			Resource resource;
			if (!Resources.TryGetValue(name, out resource))
			{
				resource = new Resource { Name = name, Count = 0 };
				Resources[name] = resource;
			}
			return resource;
		}

		public void UpdateResource(Resource resource)
		{
			GetResource(resource.Name).Count += resource.Count;
		}

		public void UpdateResources(IEnumerable<Resource> resources)
		{
			foreach (Resource resource in resources)
				UpdateResource(resource);
		}

		/// <summary>
		/// Each credit winning is taken off the "WinPoints" resource, which stops at 0.
		/// </summary>
		public void DrainWinPoints(IEnumerable<Resource> winnings)
		{
			Resource winPoints = GetResource("WinPoints");
			foreach (Resource winning in winnings)
			{
				if (winning.Name == "Credits")
					winPoints.Count = Math.Max(0, winPoints.Count - winning.Count);
			}
		}

		public DateTime? GetDate(string key)
		{
			DateTime date;
			if (_dates.TryGetValue(key, out date))
				return date;
			return null;
		}

		public void SetDate(string key, DateTime date)
		{
			_dates[key] = date;
		}
	}

	public class UserStats
	{
		private int _highRollerTotalSpins;
		public int HighRollerTotalSpins { get { return _highRollerTotalSpins; } set { _highRollerTotalSpins = value; } }

		private int _highRollerTierSpins;
		public int HighRollerTierSpins { get { return _highRollerTierSpins; } set { _highRollerTierSpins = value; } }

		private DateTime? _highRollerTierStartDate;
		public DateTime? HighRollerTierStartDate { get { return _highRollerTierStartDate; } set { _highRollerTierStartDate = value; } }
	}
}
