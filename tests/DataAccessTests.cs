/*
 * Tests how DataAccessInitialisation.Init picks and keeps the DataAccessManager config, and how
 * the Database Options menu changes the active connection. By the assertions, an override file in
 * the user's roaming folder wins over one in the common folder, and either one wins over the
 * served config and leaves the roaming cache unwritten. The cache is fetched again only when its
 * content differs from the served config, whatever its timestamp. The constructor and Dispose both
 * delete the cache, override, settings and data access config files, so each test starts and ends
 * without them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorneLix;
using LorneLix.Data.DatabaseAccess;
using lornelix.NEMTicker;
using Xunit;

namespace NEMTicker.Tests
{
	public class DataAccessTests : IDisposable
	{
		private static readonly string Roaming = AssemblyHelpers.GetUserRoamingApplicationDataDirectory();
		private static readonly string Common = AssemblyHelpers.GetCommonApplicationDataDirectory();
		private static readonly string Cache = Path.Combine(Roaming, "NEMTicker_DataAccessManager.config.xml");
		private const string Override = "NEMTicker_DataAccessManager.config.override.xml";

		public DataAccessTests()
		{
			Dispose();
		}

		public void Dispose()
		{
			foreach (string file in new[] {Cache, Path.Combine(Roaming, Override), Path.Combine(Common, Override),
				Path.Combine(Common, "NEMTicker_DataAccessManager.settings.xml"), Path.Combine(Common, "NEMTicker_DataAccess.config.xml")})
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// Writes a config with one data source and one connection string, whose ID is the source
		/// name with " Local" appended, to shape the override and stale-cache cases.
		/// </summary>
		private static void WriteConfig(string path, string source)
		{
			var config = new DataAccessManagerConfig();
			config.Tables["DataSource"].Rows.Add(source);
			config.Tables["ConnectionString"].Rows.Add(source, source + " Local", "Data Source=localhost");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			config.WriteXml(path);
		}

		private static string[] InitSources()
		{
			DataAccessInitialisation.Init(null, Program.Licence);
			return DataAccessManager.DataSources.Keys.ToArray();
		}

		[Fact]
		public void InitFetchesAndCachesTheConfigAndLoadsTheDataSources()
		{
			IDictionary<string, DataSource> reported = null;
			Action<IDictionary<string, DataSource>> report = sources => reported = sources;
			DataAccessManager.DataSourcesChanged += report;
			try
			{
				// The served config yields these two sources, in this order.
				Assert.Equal(new[] {"InfoServer", "MarketData"}, InitSources());
			}
			finally
			{
				DataAccessManager.DataSourcesChanged -= report;
			}
			// The event receives the same dictionary that DataSources then holds, not a copy.
			Assert.Same(DataAccessManager.DataSources, reported);
			Assert.Equal("InfoServer Primary", reported["InfoServer"].ActiveDatabaseType.ActiveConnString.ID);
			var cached = new DataAccessManagerConfig();
			// ReadSchema here shows that the cache was written with its schema inline.
			Assert.Equal(System.Data.XmlReadMode.ReadSchema, new System.Data.DataSet().ReadXml(Cache));
			cached.ReadXml(Cache);
			Assert.Equal(3, cached.Tables["ConnectionString"].Rows.Count);
			Assert.True(File.Exists(Path.Combine(Roaming, "NEMTicker_DataAccessManager_Default.settings.xml")));
		}

		[Fact]
		public void OverridesComeBeforeTheCacheTheUsersFirst()
		{
			WriteConfig(Path.Combine(Common, Override), "SharedOverride");
			Assert.Equal(new[] {"SharedOverride"}, InitSources());
			WriteConfig(Path.Combine(Roaming, Override), "UserOverride");
			Assert.Equal(new[] {"UserOverride"}, InitSources());
			// Neither override run wrote the cache.
			Assert.False(File.Exists(Cache));
		}

		[Fact]
		public void CacheIsFetchedAgainOnlyWhenStale()
		{
			InitSources();
			var old = new DateTime(2020, 1, 1);
			// With an old timestamp but the served content, the second Init leaves the file
			// untouched.
			File.SetLastWriteTime(Cache, old);
			InitSources();
			Assert.Equal(old, File.GetLastWriteTime(Cache));

			// Different content with the same old timestamp is replaced by the served config, so
			// staleness goes by content.
			WriteConfig(Cache, "StaleSource");
			File.SetLastWriteTime(Cache, old);
			Assert.Equal(new[] {"InfoServer", "MarketData"}, InitSources());
			Assert.NotEqual(old, File.GetLastWriteTime(Cache));
		}

		[Fact]
		public void NoDataAccessConfigOnTheServiceGivesNoConfigFile()
		{
			Program.HoldLicence();
			string served = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConfigService", "DataAccess Config.xml");
			// Renaming the served file takes it out of the service folder, and the finally block
			// restores it so that later tests still find it.
			File.Move(served, served + ".withdrawn");
			try
			{
				Assert.Null(typeof(NEMTickerForm).Call("GetDataAccessConfig", (IWin32Window)null));
			}
			finally
			{
				File.Move(served + ".withdrawn", served);
			}
			// With the file back, the call gives the path of the data access config in the common
			// folder.
			Assert.Equal(Path.Combine(Common, "NEMTicker_DataAccess.config.xml"), typeof(NEMTickerForm).Call("GetDataAccessConfig", (IWin32Window)null));
		}

		private static void ChooseInDatabaseOptions(NEMTickerForm form, string connectionString)
		{
			// The handler runs on the Database Options dialog that the menu click opens: it
			// selects the InfoServer entry whose ID matches and presses OK, which applies every
			// choice and saves the settings.
			using (new Dialogs(dialog =>
				{
					ComboBox choice = dialog.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<ComboBox>()
						.Single(c => ((DataSource)c.Tag).Name == "InfoServer");
					choice.SelectedItem = choice.Items.Cast<ConnectionString>().Single(c => c.ID == connectionString);
					Dialogs.Press(dialog, "OK");
				}))
			{
				form.Get<MenuItem>("menuItem_DatabaseOptions").PerformClick();
			}
		}

		[Fact]
		public void DatabaseOptionsChangeTheConnectionWhichTheLabelFollowsAndLaterLoadsUse()
		{
			using (NEMTickerForm form = Program.Start())
			{
				form.Show();
				var label = form.Get<Label>("lblDatabaseConn");
				Assert.Equal("Database Connection: InfoServer Primary", label.Text);
				ChooseInDatabaseOptions(form, "InfoServer Backup");
				Assert.Equal("Database Connection: InfoServer Backup", label.Text);

				// Reloading reads the settings file that the dialog saved, so the choice outlives
				// the dialog.
				InitSources();
				Assert.Equal("InfoServer Backup", DataAccessManager.DataSources["InfoServer"].ActiveDatabaseType.ActiveConnString.ID);
				ChooseInDatabaseOptions(form, "InfoServer Primary");
				Assert.Equal("Database Connection: InfoServer Primary", label.Text);
			}
		}
	}
}
