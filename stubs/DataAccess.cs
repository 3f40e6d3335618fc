// Replacement for the maker's lornelix.Data.DataAccess: the program's served data access settings.
using System.Data;
using System.IO;
using ConfigurationManager = LorneLix.Configuration.ConfigurationManager;

namespace lornelix.Data.DataAccess
{
	public class AppDataConfig : DataSet
	{
		public AppDataConfig()
		{
			DataSetName = "AppDataConfig";
			ConfigurationManager.AddTable(this, "Setting", "Name", "Value");
		}
	}

	public static class AppData
	{
		/// <summary>
		///   The settings that LoadSettings read, until Shutdown.
		/// </summary>
		public static AppDataConfig Config { get; private set; }

		public static void LoadSettings(FileInfo file)
		{
			var config = new AppDataConfig();
			config.ReadXml(file.FullName, XmlReadMode.IgnoreSchema);
			Config = config;
		}

		public static void Shutdown()
		{
			Config = null;
		}
	}
}
