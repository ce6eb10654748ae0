/*
 * Per-level tuning numbers kept as plain get/set properties with no checks or logic.
 * LevelWithPercentage pairs a Level with a float Percent. Nothing in these classes relates the
 * numbered groups of values to one another or puts them in order.
 */
namespace Engine
{
    public class Level
    {
        /// <summary>
        /// The property is named LevelNum because C# forbids a member named Level inside class
        /// Level. LevelWithPercentage can use that name because its enclosing type differs.
        /// </summary>
        private int _level;
        public int LevelNum { get { return _level; } set { _level = value; } }
        
        /// <summary>
        /// RequiredExp and the other amounts are doubles and accept any value, including negatives
        /// and zero.
        /// </summary>
        private double _requiredExp;
        public double RequiredExp { get { return _requiredExp; } set { _requiredExp = value; } }

        private double _expSpinMultiplier;
        public double ExpSpinMultiplier { get { return _expSpinMultiplier; } set { _expSpinMultiplier = value; } }

        private double _creditGrant;
        public double CreditGrant { get { return _creditGrant; } set { _creditGrant = value; } }

        private double _winPointsGrant;
        public double WinPointsGrant { get { return _winPointsGrant; } set { _winPointsGrant = value; } }

        private double _dailyBonus;
        public double DailyBonus { get { return _dailyBonus; } set { _dailyBonus = value; } }

        private string _dialogType;
        public string DialogType { get { return _dialogType; } set { _dialogType = value; } }

        private double _levelLuckFactor;
        public double LevelLuckFactor { get { return _levelLuckFactor; } set { _levelLuckFactor = value; } }

        /// <summary>
        /// LevelLuckFactor1 is a separate stored value; it is not computed from LevelLuckFactor.
        /// </summary>
        private double _levelLuckFactor1;
        public double LevelLuckFactor1 { get { return _levelLuckFactor1; } set { _levelLuckFactor1 = value; } }

        /// <summary>
        /// The three low-balance thresholds are independent fields, and no order among them is
        /// enforced here.
        /// </summary>
        private double _lowBalanceThreshold0;
        public double LowBalanceThreshold0 { get { return _lowBalanceThreshold0; } set { _lowBalanceThreshold0 = value; } }

        private double _lowBalanceThreshold1;
        public double LowBalanceThreshold1 { get { return _lowBalanceThreshold1; } set { _lowBalanceThreshold1 = value; } }

        private double _lowBalanceThreshold2;
        public double LowBalanceThreshold2 { get { return _lowBalanceThreshold2; } set { _lowBalanceThreshold2 = value; } }

        private double _winPointsOnCollect;
        public double WinPointsOnCollect { get { return _winPointsOnCollect; } set { _winPointsOnCollect = value; } }

        private double _questSmallReward;
        public double QuestSmallReward { get { return _questSmallReward; } set { _questSmallReward = value; } }

        private double _questMediumReward;
        public double QuestMediumReward { get { return _questMediumReward; } set { _questMediumReward = value; } }

        private double _questLargeReward;
        public double QuestLargeReward { get { return _questLargeReward; } set { _questLargeReward = value; } }

        /// <summary>
        /// Four separate multipliers, 0 to 3, with no check on their range or order.
        /// </summary>
        private double _expMultiplier0;
        public double ExpMultiplier0 { get { return _expMultiplier0; } set { _expMultiplier0 = value; } }

        private double _expMultiplier1;
        public double ExpMultiplier1 { get { return _expMultiplier1; } set { _expMultiplier1 = value; } }

        private double _expMultiplier2;
        public double ExpMultiplier2 { get { return _expMultiplier2; } set { _expMultiplier2 = value; } }

        private double _expMultiplier3;
        public double ExpMultiplier3 { get { return _expMultiplier3; } set { _expMultiplier3 = value; } }

        /// <summary>
        /// LowerBand, UpperBand and UpperBandOuter are stored as given; nothing ensures that the
        /// lower band is below the upper ones.
        /// </summary>
        private double _lowerBand;
        public double LowerBand { get { return _lowerBand; } set { _lowerBand = value; } }

        private double _upperBand;
        public double UpperBand { get { return _upperBand; } set { _upperBand = value; } }

        private double _upperBandOuter;
        public double UpperBandOuter { get { return _upperBandOuter; } set { _upperBandOuter = value; } }
    }

    /// <summary>
    /// Percent is a float, while Level's amounts are doubles; nothing here limits its range.
    /// </summary>
    public class LevelWithPercentage
    {
        private Level _level;
        public Level Level { get { return _level; } set { _level = value; } }
        
        private float _percent;
        public float Percent { get { return _percent; } set { _percent = value; } }   
    }
}
