/*
 * Holds two string-to-string tables in one DataSet: display names mapped to config file paths, and
 * setting names mapped to values. The constructor creates both tables and registers them in
 * Tables. The shared generic base gives each table its two string columns, makes the first the
 * primary key and reports the typed row class. Each concrete table's NewRowFromBuilder makes every
 * row it creates an instance of that class, so key lookups, enumeration and the row casts yield
 * typed rows.
 */
using System;
using System.Collections;
using System.Data;

namespace lornelix.NEMTicker
{
	/// <summary>
	///   Typed DataSet of the ticker's config files: the displays and their config files, and the
	///   saved window settings.
	/// </summary>
	public class NEMTickerConfig : DataSet
	{
		public NEMTickerConfig()
		{
			DataSetName = "NEMTickerConfig";
			DisplayConfigFiles = new DisplayConfigFilesDataTable();
			Settings = new SettingsDataTable();
			Tables.Add(DisplayConfigFiles);
			Tables.Add(Settings);
		}

		public DisplayConfigFilesDataTable DisplayConfigFiles { get; private set; }

		public SettingsDataTable Settings { get; private set; }

		/// <summary>
		///   A table of string columns keyed by its first column, enumerable as its rows.
		/// </summary>
		public abstract class KeyedDataTable<TRow> : DataTable, IEnumerable where TRow : DataRow
		{
			protected KeyedDataTable(string tableName, string keyColumn, string valueColumn)
				: base(tableName)
			{
				Columns.Add(keyColumn, typeof(string));
				Columns.Add(valueColumn, typeof(string));
				// Making the key column the primary key lets Rows.Find look rows up by it, and
				// makes ADO.NET reject a second row with the same key or a row with a null key.
				PrimaryKey = new[] {Columns[keyColumn]};
			}

			protected TRow FindByKey(string key)
			{
				// Find gives null when no row has the key, and the cast passes that null through.
				return (TRow)Rows.Find(key);
			}

			public IEnumerator GetEnumerator()
			{
				return Rows.GetEnumerator();
			}

			protected override Type GetRowType()
			{
				return typeof(TRow);
			}
		}

		public class DisplayConfigFilesDataTable : KeyedDataTable<DisplayConfigFilesRow>
		{
			public DisplayConfigFilesDataTable()
				: base("DisplayConfigFiles", "DisplayName", "FilePath")
			{
			}

			public DisplayConfigFilesRow FindByDisplayName(string displayName)
			{
				return FindByKey(displayName);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new DisplayConfigFilesRow(builder);
			}
		}

		public class SettingsDataTable : KeyedDataTable<SettingsRow>
		{
			public SettingsDataTable()
				: base("Settings", "Name", "Value")
			{
			}

			public SettingsRow FindByName(string name)
			{
				return FindByKey(name);
			}

			public SettingsRow NewSettingsRow()
			{
				// The new row is detached and joins the table only through AddSettingsRow.
				return (SettingsRow)NewRow();
			}

			public void AddSettingsRow(SettingsRow row)
			{
				Rows.Add(row);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new SettingsRow(builder);
			}
		}

		public class DisplayConfigFilesRow : DataRow
		{
			internal DisplayConfigFilesRow(DataRowBuilder builder)
				: base(builder)
			{
			}

			public string DisplayName
			{
				get { return (string)this["DisplayName"]; }
				set { this["DisplayName"] = value; }
			}

			public string FilePath
			{
				get { return (string)this["FilePath"]; }
				set { this["FilePath"] = value; }
			}
		}

		public class SettingsRow : DataRow
		{
			internal SettingsRow(DataRowBuilder builder)
				: base(builder)
			{
			}

			public string Name
			{
				get { return (string)this["Name"]; }
				set { this["Name"] = value; }
			}

			public string Value
			{
				get { return (string)this["Value"]; }
				set { this["Value"] = value; }
			}
		}
	}
}
