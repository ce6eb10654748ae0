namespace Engine
{
	using System;
	using System.Reflection;

	using Excel;

	/// <summary>
	/// Base of the workbook loaders: a settings sheet holds one setting a row, the name of a public
	/// settable property in column 0 and its value in column 1.
	/// </summary>
	public class BaseConfig
	{
		/// <summary>
		/// Every row from the first is a setting. A row whose name is no such property, such as a
		/// header or a blank row, is skipped.
		/// </summary>
		protected void PopulateMachineConfig(IExcelDataReader excelReader)
		{
			PopulateSettings(excelReader, "");
		}

		/// <summary>
		/// As PopulateMachineConfig, but a name N sets the property N followed by the variant where
		/// there is one, else N itself. Variant 0 turns "ConfigVersion" into ConfigVersion0.
		/// </summary>
		protected void PopulateMultiVariantMachineConfig(IExcelDataReader excelReader, int variant)
		{
			PopulateSettings(excelReader, variant.ToString());
		}

		private void PopulateSettings(IExcelDataReader excelReader, string suffix)
		{
			while (excelReader.Read())
			{
				string name = excelReader.GetString(0);
				if (String.IsNullOrEmpty(name))
				{
					continue;
				}

				PropertyInfo property = FindSetting(name + suffix) ?? FindSetting(name);
				if (property == null)
				{
					continue;
				}

				Type type = property.PropertyType;
				if (type == typeof(string))
					property.SetValue(this, excelReader.GetString(1));
				else if (type == typeof(int))
					property.SetValue(this, excelReader.GetInt32(1));
				else if (type == typeof(long))
					property.SetValue(this, excelReader.GetInt64(1));
				else if (type == typeof(float))
					property.SetValue(this, excelReader.GetFloat(1));
				else if (type == typeof(double))
					property.SetValue(this, excelReader.GetDouble(1));
				else if (type == typeof(bool))
					property.SetValue(this, excelReader.GetBoolean(1));
			}
		}

		private PropertyInfo FindSetting(string name)
		{
			PropertyInfo property = GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
			return property != null && property.GetSetMethod() != null ? property : null;
		}
	}

	/// <summary>
	/// Base of the settings of one machine.
	/// </summary>
	public class MachineConfig : BaseConfig
	{
	}
}
