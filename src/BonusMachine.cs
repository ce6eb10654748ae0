namespace Engine
{
	/// <summary>
	/// Base of the bonus games.
	/// </summary>
	public class BonusMachine
	{
	}

	public enum HiLoChoice
	{
		Hi,
		Low,
		None
	}

	/// <summary>
	/// How HiLoBonusMachine.GetNextValue draws the next card; Random draws from every other value.
	/// </summary>
	public enum HiLoNextFilter
	{
		Fail,
		LogicalOrRandom,
		LogicalOnlyCentered,
		Random
	}
}
