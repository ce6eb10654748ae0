/*
 * Tests whether a payline pays this payout: the first Count symbols must each match by name or be
 * wild.
 */
namespace Engine
{
	public class LinePayout : Payout
	{
		public LinePayout()
		{
		}

		public bool LineMatches(PaylineSymbols candidate)
		{
			for (int i = 0; i < this.Count; ++i)
			{
				if (!this.SymbolMatch(candidate[i].Symbol, i))
				{
					return false;
				}
			}
			// The next position must not match as well, so only a run of exactly Count pays. For
			// example, Count 3 with A A W A fails.
			if (this.Count < candidate.Count)
			{
				if (this.SymbolMatch(candidate[this.Count].Symbol, this.Count))
				{
					return false;
				}
			}
			return true;
		}

		public bool SymbolMatch(Symbol candidate, int reel)
		{
			return (candidate.Name == this.Symbol.Name || candidate.IsWild());
		}
	}
}
