/*
 * Plain settings holding an id, a file name and a credit amount.
 */
using Excel;

namespace Engine
{
	public class HighRollerConfig
	{
		private string _id;
		public string Id { get { return _id; } set { _id = value; } }

		private string _fileName;
		public string FileName { get { return _fileName; } set { _fileName = value; } }

		private long _creditAmount;
		public long CreditAmount { get { return _creditAmount; } set { _creditAmount = value; } }

		/// <summary>
		/// Appends Unlocked to Id; a null Id yields just Unlocked.
		/// </summary>
		public string GetUnlockKey()
		{
			return Id + "Unlocked";
		}

	}
}
