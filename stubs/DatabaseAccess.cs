// Replacement for the maker's LorneLix.Data.DatabaseAccess: the data sources and their connection
// strings from the DataAccessManager config, each source's active connection string from the
// settings, and the Database Options dialog that changes and saves them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorneLix.Data.DatabaseAccess.EventArgs;
using ConfigurationManager = LorneLix.Configuration.ConfigurationManager;

namespace LorneLix.Data.DatabaseAccess
{
	public enum Mode
	{
		LowSecurityMode
	}

	public class DataAccessManagerConfig : DataSet
	{
		public DataAccessManagerConfig()
		{
			DataSetName = "DataAccessManagerConfig";
			ConfigurationManager.AddTable(this, "DataSource", "Name");
			ConfigurationManager.AddTable(this, "ConnectionString", "DataSourceName", "ID", "Value");
		}
	}

	public class DataAccessManagerSettings : DataSet
	{
		public DataAccessManagerSettings()
		{
			DataSetName = "DataAccessManagerSettings";
			ConfigurationManager.AddTable(this, "ActiveConnection", "DataSourceName", "ConnectionStringID");
		}
	}

	public class ConnectionString
	{
		internal ConnectionString(string id)
		{
			ID = id;
		}

		public string ID { get; private set; }

		public override string ToString()
		{
			return ID;
		}
	}

	public class DatabaseType
	{
		internal readonly List<ConnectionString> ConnectionStrings = new List<ConnectionString>();

		public ConnectionString ActiveConnString { get; internal set; }
	}

	public class DataSource
	{
		internal DataSource(string name)
		{
			Name = name;
			ActiveDatabaseType = new DatabaseType();
		}

		public string Name { get; private set; }

		public DatabaseType ActiveDatabaseType { get; private set; }

		public event EventHandler<ConnectionStringEventArgs> ActiveDBTypeConnStringChanged;

		internal void SetActiveConnString(ConnectionString connectionString)
		{
			if (connectionString != ActiveDatabaseType.ActiveConnString)
			{
				ActiveDatabaseType.ActiveConnString = connectionString;
				ActiveDBTypeConnStringChanged?.Invoke(this, new ConnectionStringEventArgs(connectionString));
			}
		}
	}

	public static class DataAccessManager
	{
		private static FileInfo _settingsFile;

		public static IDictionary<string, DataSource> DataSources { get; private set; } = new Dictionary<string, DataSource>();

		public static event Action<IDictionary<string, DataSource>> DataSourcesChanged;

		/// <summary>
		///   Builds the data sources from config, each one's active connection string from settings
		///   (defaultSettings while settings does not exist), reports each through addHeader, then
		///   raises DataSourcesChanged.
		/// </summary>
		public static void LoadSettings(FileInfo config, FileInfo settings, FileInfo defaultSettings, Mode mode, Action<string, string> addHeader)
		{
			var configSet = new DataAccessManagerConfig();
			configSet.ReadXml(config.FullName, XmlReadMode.IgnoreSchema);
			var settingsSet = new DataAccessManagerSettings();
			settingsSet.ReadXml((settings.Exists ? settings : defaultSettings).FullName, XmlReadMode.IgnoreSchema);
			_settingsFile = settings;

			var sources = new Dictionary<string, DataSource>();
			foreach (DataRow sourceRow in configSet.Tables["DataSource"].Rows)
			{
				var source = new DataSource(Text(sourceRow, "Name"));
				List<ConnectionString> connectionStrings = source.ActiveDatabaseType.ConnectionStrings;
				connectionStrings.AddRange(RowsOf(configSet, "ConnectionString", source).Select(r => new ConnectionString(Text(r, "ID"))));
				string activeId = RowsOf(settingsSet, "ActiveConnection", source).Select(r => Text(r, "ConnectionStringID")).FirstOrDefault();
				source.ActiveDatabaseType.ActiveConnString = connectionStrings.FirstOrDefault(c => c.ID == activeId) ?? connectionStrings.FirstOrDefault();
				sources[source.Name] = source;
				addHeader(source.Name, source.ActiveDatabaseType.ActiveConnString?.ID);
			}
			DataSources = sources;
			DataSourcesChanged?.Invoke(sources);
		}

		/// <summary>
		///   Saves each source's active connection string to the settings file.
		/// </summary>
		internal static void SaveSettings()
		{
			var settings = new DataAccessManagerSettings();
			foreach (DataSource source in DataSources.Values)
			{
				settings.Tables["ActiveConnection"].Rows.Add(source.Name, source.ActiveDatabaseType.ActiveConnString.ID);
			}
			Directory.CreateDirectory(_settingsFile.DirectoryName);
			settings.WriteXml(_settingsFile.FullName, XmlWriteMode.WriteSchema);
		}

		private static IEnumerable<DataRow> RowsOf(DataSet set, string table, DataSource source)
		{
			return set.Tables[table].Rows.Cast<DataRow>().Where(r => Text(r, "DataSourceName") == source.Name);
		}

		private static string Text(DataRow row, string column)
		{
			return row[column] as string;
		}
	}

	/// <summary>
	///   The Database Options dialog: each data source with a choice of its connection strings.
	/// </summary>
	public class DataAccessManagerOptions : Form
	{
		private readonly TableLayoutPanel _sources = new TableLayoutPanel {Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2};

		public DataAccessManagerOptions()
		{
			var ok = new Button {Text = "OK", DialogResult = DialogResult.OK};
			var cancel = new Button {Text = "Cancel", DialogResult = DialogResult.Cancel};
			var buttons = new FlowLayoutPanel {Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34};
			buttons.Controls.AddRange(new Control[] {cancel, ok});
			Controls.Add(_sources);
			Controls.Add(buttons);
			Text = "Database Options";
			ClientSize = new Size(420, 160);
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = ok;
			CancelButton = cancel;
			ok.Click += Ok_Click;
		}

		/// <summary>
		///   Lists the data sources, each with its active connection string chosen.
		/// </summary>
		public void Prepare()
		{
			_sources.Controls.Clear();
			foreach (DataSource source in DataAccessManager.DataSources.Values)
			{
				var choice = new ComboBox {DropDownStyle = ComboBoxStyle.DropDownList, Width = 280, Tag = source};
				choice.Items.AddRange(source.ActiveDatabaseType.ConnectionStrings.ToArray<object>());
				choice.SelectedItem = source.ActiveDatabaseType.ActiveConnString;
				_sources.Controls.Add(new Label {Text = source.Name, AutoSize = true, Anchor = AnchorStyles.Left});
				_sources.Controls.Add(choice);
			}
		}

		private void Ok_Click(object sender, System.EventArgs e)
		{
			foreach (ComboBox choice in _sources.Controls.OfType<ComboBox>())
			{
				((DataSource)choice.Tag).SetActiveConnString((ConnectionString)choice.SelectedItem);
			}
			DataAccessManager.SaveSettings();
		}
	}
}

namespace LorneLix.Data.DatabaseAccess.EventArgs
{
	public class ConnectionStringEventArgs : System.EventArgs
	{
		public ConnectionStringEventArgs(ConnectionString connectionString)
		{
			ConnectionString = connectionString;
		}

		public ConnectionString ConnectionString { get; private set; }
	}
}
