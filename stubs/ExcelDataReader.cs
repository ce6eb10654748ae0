// Replacement for the old ExcelDataReader 2 API (namespace Excel) that the sources were written
// against and that no registry serves. It hands on to the served ExcelDataReader 3.6.0 and
// converts cells loosely, as the callers expect: numbers come out of .xls sheets as doubles.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Excel
{
	public interface IExcelDataReader : IDisposable
	{
		string Name { get; }
		int FieldCount { get; }
		bool Read();
		bool NextResult();
		string GetString(int i);
		int GetInt32(int i);
		long GetInt64(int i);
		float GetFloat(int i);
		double GetDouble(int i);
		bool GetBoolean(int i);
		bool IsDBNull(int i);
	}

	public static class ExcelReaderFactory
	{
		static ExcelReaderFactory()
		{
			// .xls workbooks store their text in code pages that .NET only knows once registered.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		public static IExcelDataReader CreateBinaryReader(Stream fileStream)
		{
			return new LooseReader(global::ExcelDataReader.ExcelReaderFactory.CreateBinaryReader(fileStream));
		}

		private class LooseReader : IExcelDataReader
		{
			private readonly global::ExcelDataReader.IExcelDataReader reader;

			public LooseReader(global::ExcelDataReader.IExcelDataReader reader)
			{
				this.reader = reader;
			}

			public string Name { get { return reader.Name; } }
			public int FieldCount { get { return reader.FieldCount; } }
			public bool Read() { return reader.Read(); }
			public bool NextResult() { return reader.NextResult(); }
			public bool IsDBNull(int i) { return reader.IsDBNull(i); }
			public void Dispose() { reader.Dispose(); }

			public string GetString(int i)
			{
				return IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
			}

			public int GetInt32(int i) { return IsDBNull(i) ? 0 : Convert.ToInt32(reader.GetValue(i), CultureInfo.InvariantCulture); }
			public long GetInt64(int i) { return IsDBNull(i) ? 0 : Convert.ToInt64(reader.GetValue(i), CultureInfo.InvariantCulture); }
			public float GetFloat(int i) { return IsDBNull(i) ? 0 : Convert.ToSingle(reader.GetValue(i), CultureInfo.InvariantCulture); }
			public double GetDouble(int i) { return IsDBNull(i) ? 0 : Convert.ToDouble(reader.GetValue(i), CultureInfo.InvariantCulture); }
			public bool GetBoolean(int i) { return !IsDBNull(i) && Convert.ToBoolean(reader.GetValue(i), CultureInfo.InvariantCulture); }
		}
	}
}
