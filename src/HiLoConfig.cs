/*
 * Builds the hi-lo results from a binary Excel workbook. The Machine sheet goes to
 * PopulateMachineConfig and the Results sheet is read into PossibleResults; other sheets are
 * skipped.
 */
namespace Engine
{
	using System.Collections.Generic;
	using System.IO;

	using Excel;

	public class HiLoConfig : MachineConfig
	{
		private List<HiLoResult> results;
		private string _name;

		public HiLoConfig(Stream fileStream)
		{
			using (IExcelDataReader excelReader = ExcelReaderFactory.CreateBinaryReader(fileStream))
			{
				do
				{
					switch (excelReader.Name)
					{
						case "Machine":
							PopulateMachineConfig(excelReader);
							break;
						case "Results":
							PopulateResults(excelReader);
							break;
					}
				}while(excelReader.NextResult());
			}
		}

		/// <summary>
		/// Skips the header row, then reads step, reward and weight from columns 0 to 2, dropping
		/// rows with a negative reward. Without a Results sheet, PossibleResults stays null.
		/// </summary>
		private void PopulateResults(IExcelDataReader excelReader)
		{
			results = new List<HiLoResult>();
			excelReader.Read();
			while (excelReader.Read())
			{
				if (excelReader.GetDouble(1) >= 0)
				{
					results.Add(new HiLoResult { Step = excelReader.GetInt32(0), Reward = excelReader.GetDouble(1), Weight = excelReader.GetFloat(2) });
				}
			}
		}

		public List<HiLoResult> PossibleResults
		{
			get
			{
				return results;
			}
		}

		public string Name { get { return _name; } set { _name = value; } }
	}
}
