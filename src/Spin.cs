/*
 * Carries the record of one spin: the bet and the user, plus a SpinResult. The SpinResult holds
 * the winnings, the reel stops and shifts that fix what is visible, the anticipated reels and
 * cells, experience, any machine level reached and the achievements completed. AllWinnings turns
 * each Winning into a Resource using the bet amount.
 */
namespace Engine
{
	using System.Collections.Generic;

	using Engine.Config;

	/// <summary>
	/// One spin: its bet, its user and what it gave.
	/// </summary>
	public class Spin
	{
		private double _betAmount;
		public double BetAmount { get { return _betAmount; } set { _betAmount = value; } }

		private SpinResult _result;
		public SpinResult Result { get { return _result; } set { _result = value; } }

		private User _user;
		public User User { get { return _user; } set { _user = value; } }

		/// <summary>
		/// One resource per winning. Every call returns the same objects, so a change made to them
		/// stays.
		/// </summary>
		public List<Resource> AllWinnings()
		{
			// Builds a new list on each call, with one Resource per Winning in the same order, and
			// an empty list when there are no winnings. Result must be set first, since a null
			// Result throws here.
			List<Resource> winnings = new List<Resource>();
			foreach (Winning winning in Result.Winnings)
				winnings.Add(winning.GetResource(BetAmount));
			return winnings;
		}
	}

	public class SpinResult
	{
		private List<Winning> _winnings;
		public List<Winning> Winnings { get { return _winnings; } set { _winnings = value; } }

		private List<int> _finalPositions;
		/// <summary>
		/// Together with PositionShifts, this gives the first visible stop of each reel. Row y of
		/// reel x is (FinalPositions[x] + PositionShifts[x] + y) modulo the reel length, as the
		/// example reads it.
		/// </summary>
		public List<int> FinalPositions { get { return _finalPositions; } set { _finalPositions = value; } }

		private List<int> _positionShifts;
		public List<int> PositionShifts { get { return _positionShifts; } set { _positionShifts = value; } }

		private List<int> _anticipationReels;
		/// <summary>
		/// Has the same shape as the reels list ScatterAnticipation.IsAnticipated gives out. With
		/// Count 3 and the symbol showing on reels 0 and 1 of five, that list is 2, 3, 4.
		/// </summary>
		public List<int> AnticipationReels { get { return _anticipationReels; } set { _anticipationReels = value; } }

		private List<Point2> _anticipatingSymbols;
		public List<Point2> AnticipatingSymbols { get { return _anticipatingSymbols; } set { _anticipatingSymbols = value; } }

		private double _spinExp;
		public double SpinExp { get { return _spinExp; } set { _spinExp = value; } }

		private MachineLevelUp _machineLevelUp;
		public MachineLevelUp MachineLevelUp { get { return _machineLevelUp; } set { _machineLevelUp = value; } }

		private List<Achievement> _completedAchievements;
		public List<Achievement> CompletedAchievements { get { return _completedAchievements; } set { _completedAchievements = value; } }

		private List<AchievementGroupReward> _completedGroupAchievements;
		public List<AchievementGroupReward> CompletedGroupAchievements { get { return _completedGroupAchievements; } set { _completedGroupAchievements = value; } }

		/// <summary>
		/// Only Winnings starts as an empty list; the other lists and MachineLevelUp stay null
		/// until they are set.
		/// </summary>
		public SpinResult()
		{
			_winnings = new List<Winning>();
		}
	}

	/// <summary>
	/// The machine level a spin reached and what reaching it paid.
	/// </summary>
	public class MachineLevelUp
	{
		private MachineLevel _level;
		public MachineLevel Level { get { return _level; } set { _level = value; } }

		private double _grantedWheelSpins;
		public double GrantedWheelSpins { get { return _grantedWheelSpins; } set { _grantedWheelSpins = value; } }

		private double _grantedCredits;
		public double GrantedCredits { get { return _grantedCredits; } set { _grantedCredits = value; } }
	}
}
