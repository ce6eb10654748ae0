/*
 * Checks a payline's leading symbols against this anticipation: each of the first Count-1
 * positions must hold its symbol or a wild.
 */
namespace Engine
{
	using System.Collections.Generic;

	public class LineAnticipation : Anticipation
	{
		public LineAnticipation()
		{
		}

		public bool IsAnticipated(PaylineSymbols line, out int pos, out List<Point2> anticipatingSymbols)
		{
			anticipatingSymbols = new List<Point2>();
			for(int i = 0; i < this.Count-1; ++i)
			{
				if(this.Symbol != line[i].Symbol && !line[i].Symbol.IsWild())
				{
					pos = -1;
					return false;
				}
			}

			// On success pos is Count-1; on failure it is -1.
			pos = this.Count-1;
			return true;
		}
	}
}
