// Replacement for the maker's configuration server and its client: the served configs are the
// files "<configId>.xml" in the folder that the ConfigurationServiceUrl setting names
// (stubs/ConfigService, copied beside the program).
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorneLix.Licence;
using LorneLix.Net.Http;

namespace LorneLix.Configuration
{
	public static class ConfigurationManager
	{
		public static string ConfigurationServiceUrl
		{
			get { return System.Configuration.ConfigurationManager.AppSettings["ConfigurationServiceUrl"]; }
		}

		/// <summary>
		///   The served config, or null when the service has none for this id or there is no
		///   licence.
		/// </summary>
		public static DataSet GetConfig(string configId, bool refresh, IWin32Window dialogOwner, ILicence licence)
		{
			string file = Path.Combine(HttpEngine.LocalPath(ConfigurationServiceUrl), configId + ".xml");
			if (licence == null || !File.Exists(file))
			{
				return null;
			}
			var config = new DataSet();
			config.ReadXml(file);
			return config;
		}

		/// <summary>
		///   True when the served config holds the same data as config.
		/// </summary>
		public static bool IsConfigCurrent(string configId, DataSet config, ILicence licence)
		{
			DataSet served = GetConfig(configId, false, null, licence);
			return served != null && Content(served) == Content(config);
		}

		private static string Content(DataSet set)
		{
			return string.Join("\n", set.Tables.Cast<DataTable>().OrderBy(t => t.TableName).SelectMany(t => t.Rows.Cast<DataRow>().Select(r =>
				t.TableName + ":" + string.Join("|", t.Columns.Cast<DataColumn>().OrderBy(c => c.ColumnName).Select(c => c.ColumnName + "=" + r[c])))));
		}

		/// <summary>
		///   Gives a typed set one of the served tables, with string columns.
		/// </summary>
		internal static void AddTable(DataSet set, string table, params string[] columns)
		{
			set.Tables.Add(table).Columns.AddRange(columns.Select(c => new DataColumn(c)).ToArray());
		}
	}
}
