namespace Engine
{
	public class IndependantScatterPayout : Payout
	{
		public IndependantScatterPayout()
		{
		}

		/// <summary>
		/// Matches by symbol name only, so wilds do not count.
		/// </summary>
		public bool ScatterMatch(Symbol symbol)
		{
			//required for this symbol to validate
			if (symbol.Name == this.Symbol.Name)
				return true;

			return false;
		}
	}
}
