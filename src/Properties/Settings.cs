/*
 * Reads the application-scoped CompressLogFiles flag through one shared, synchronized settings
 * instance; without a value in the application config it is true.
 */
using System.Configuration;

namespace LorneLix.NEMTicker.Properties
{
	/// <summary>
	///   The application settings of App.config.
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		public static Settings Default { get; } = (Settings)Synchronized(new Settings());

		[ApplicationScopedSetting]
		[DefaultSettingValue("True")]
		public bool CompressLogFiles
		{
			get { return (bool)this["CompressLogFiles"]; }
		}
	}
}
