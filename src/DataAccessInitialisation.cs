/*
 * Resolves the paths of three XML files, the data access config, its default settings and the
 * common settings file, and passes them to DataAccessManager.LoadSettings in low-security mode.
 * Config and default settings come through GetDefaultSettings. It first looks for a
 * product-prefixed ".override" file in user roaming data, then in common application data, and
 * returns the first one that loads. Otherwise it uses the roaming file, fetching a fresh copy from
 * ConfigurationManager when that file is missing, unreadable or not current, and saving the copy
 * with its schema.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorneLix;
using LorneLix.Configuration;
using LorneLix.Data.DatabaseAccess;
using LorneLix.Desktop.Logging;
using LorneLix.Licence;
using Serilog;
using Application = System.Windows.Forms.Application;
using ConfigurationManager = LorneLix.Configuration.ConfigurationManager;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace lornelix.NEMTicker
{
    public static class DataAccessInitialisation
    {
        private const string DAM_CONFIG_FILENAME = @"DataAccessManager.config.xml";
        private const string DAM_CONFIG_ID = @"DataAccessManager Config";
        private const string DAM_DEFAULT_SETTINGS_FILENAME = @"DataAccessManager_Default.settings.xml";
        private const string DAM_DEFAULT_SETTINGS_ID = @"DataAccessManager Default Settings";
        private const string DAM_SETTINGS_FILENAME = @"DataAccessManager.settings.xml";

        /// <summary>
        /// One logger tagged with this class serves both Init and the lookup helpers.
        /// </summary>
        private static readonly ILogger _logger = Log.ForContext(typeof(DataAccessInitialisation));

        public static void Init(IWin32Window win32Window, ILicence licence)
        {
            _logger.Verbose(@"DataAccessManager.LoadSettings");
            string productName = Application.ProductName;
            productName = productName.Replace(@" ", string.Empty);
            // Creates the roaming data directory up front, where the roaming config files are read
            // and written.
            Directory.CreateDirectory(AssemblyHelpers.GetUserRoamingApplicationDataDirectory());
            string configOverrideConfigFilePath = GetDataAccessManagerConfig(win32Window, licence);
            // The common settings path gets no override lookup or refresh; it is built directly
            // from the spaceless product name.
            string configOverrideSettingsFilePath = Path.Combine(AssemblyHelpers.GetCommonApplicationDataDirectory(), $@"{productName}_{DAM_SETTINGS_FILENAME}");
            string configOverrideDefaultSettingsFilePath = GetDataAccessManagerDefaultSettings(win32Window, licence);
            DataAccessManager.LoadSettings(
                new FileInfo(configOverrideConfigFilePath),
                new FileInfo(configOverrideSettingsFilePath),
                new FileInfo(configOverrideDefaultSettingsFilePath),
                Mode.LowSecurityMode,
                (key, value) =>
                    {
                        // Each key and value that LoadSettings reports becomes a header entry in
                        // the session log file.
                        SessionLogger.AddLogFileHeader(key: key, value: value);
                    });
        }

        private static string GetDataAccessManagerConfig(IWin32Window dialogOwner, ILicence licence)
        {
            return GetDefaultSettings<DataAccessManagerConfig>(dialogOwner, licence, configFileName: DAM_CONFIG_FILENAME, configId: DAM_CONFIG_ID);
        }

        private static string GetDataAccessManagerDefaultSettings(IWin32Window dialogOwner, ILicence licence)
        {
            return GetDefaultSettings<DataAccessManagerSettings>(dialogOwner, licence, configFileName: DAM_DEFAULT_SETTINGS_FILENAME, configId: DAM_DEFAULT_SETTINGS_ID);
        }

        /// <summary>
        /// The DataSet and new() constraints let the helper create an empty typed dataset to read
        /// into and to merge fresh data into.
        /// </summary>
        private static string GetDefaultSettings<T>(IWin32Window dialogOwner, ILicence licence, string configFileName, string configId) where T : DataSet, new()
        {
            // Yields null both for a missing file and for one that fails to parse, so callers
            // treat the two cases the same way.
            T LoadSettings(string path)
            {
                if (File.Exists(path))
                {
                    var fileFound = new T();
                    try
                    {
                        fileFound.ReadXml(path, XmlReadMode.IgnoreSchema); // need to use IgnoreSchema as the column type definitions that were included in this file with schema use the .NET column type name that needs to be the old .NET 2.0 names for backwards compatibility
                    }
                    catch (Exception ex)
                    {
                        _logger.Warning(ex, @"Failed to load existing {ConfigId} from {File}", configId, path);
                        // Discards a partly filled dataset, so a broken file counts as absent.
                        fileFound = default;
                    }
                    return fileFound;
                }
                return null;
            }

            T config = null;

            string productName = Application.ProductName;
            productName = productName.Replace(@" ", string.Empty);
            // A product name "My App" with "DataAccessManager.config.xml" gives
            // "MyApp_DataAccessManager.config.override.xml".
            string configFileNameOverride = $@"{productName}_{Path.GetFileNameWithoutExtension(configFileName) + ".override" + Path.GetExtension(configFileName)}";

            // check for override file in User Roaming
            var path2 = Path.Combine(AssemblyHelpers.GetUserRoamingApplicationDataDirectory(), configFileNameOverride);
            // An override that exists but fails to load is still logged as found, then skipped in
            // favour of the next location.
            if (File.Exists(path2))
            {
                _logger.Information(@"Found override file for {ConfigId}: {File}", configId, path2);
                string path1 = path2;
                config = LoadSettings(path1);
                if (config != null)
                {
                    return path1;
                }
            }

            // check for override file in All Users
            path2 = Path.Combine(AssemblyHelpers.GetCommonApplicationDataDirectory(), configFileNameOverride);
            if (File.Exists(path2))
            {
                _logger.Information(@"Found override file for {ConfigId}: {File}", configId, path2);
                string path1 = path2;
                config = LoadSettings(path1);
                if (config != null)
                {
                    return path1;
                }
            }

            // do the normal thing in User Roaming
            string configFilePath = Path.Combine(AssemblyHelpers.GetUserRoamingApplicationDataDirectory(), $@"{productName}_{configFileName}");

            // load config from file if exists
            config = LoadSettings(configFilePath);
            // Stays null unless a refresh is requested and ConfigurationManager returns data.
            DataSet newConfig = null;

            // Short-circuit means IsConfigCurrent is only asked about a config that actually
            // loaded.
            if (config == null || !ConfigurationManager.IsConfigCurrent(configId, config, licence))
            {
                newConfig = ConfigurationManager.GetConfig(configId, refresh: true, dialogOwner, licence);
            }

            // When no new data comes back, the roaming file is left untouched and its path is
            // returned as it is.
            if (newConfig != null)
            {
                // Merging into a fresh T puts the returned data into the typed dataset's own
                // tables before it is written.
                config = new T();
                try
                {
                    config.Merge(newConfig);
                }
                catch (Exception)
                {
                    // Before the exception is rethrown, the row errors from each failing table are
                    // logged. Nothing is written to disk in that case.
                    foreach (DataTable dataTable in newConfig.Tables)
                    {
                        if (dataTable.HasErrors)
                        {
                            string rowErrors = string.Join(Environment.NewLine, dataTable.GetErrors().Select(r => r.RowError));
                            _logger.Error(@"{ConfigId} - Table '{TableName}' has the following errors: {Errors}", configId, dataTable.TableName, rowErrors);
                        }
                    }

                    throw;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(configFilePath));
                // The file is written with its schema, while reads use IgnoreSchema, so the
                // embedded column types never drive loading.
                config.WriteXml(configFilePath, XmlWriteMode.WriteSchema);
            }

            // The roaming path is returned whether or not a file exists there.
            return configFilePath;
        }
    }
}
