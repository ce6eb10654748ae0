namespace Engine.Machine
{
	/// <summary>
	/// What one spin of the lobby prize wheel gave.
	/// </summary>
	public class LobbyWheelResult
	{
		public Engine.Config.WheelReward WheelReward { get; set; }
		public double CreditGain { get; set; }
		public double PlayerXPGain { get; set; }
		public double FreeSpinGain { get; set; }
		public BundleDescription AwardedBundle { get; set; }
		public BundleDescription[] PossibleBundles { get; set; }
		public bool isNewMachine { get; set; }
	}
}
