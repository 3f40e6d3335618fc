// Replacement for the maker's logging library: the session's log file through Serilog.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Serilog;

namespace LorneLix
{
	public static class Logging
	{
		/// <summary>
		///   Points Log.Logger at a new log file in GetLogsDirectory(), after compressing the
		///   earlier log files there when asked. Disposing the result flushes and closes the file.
		/// </summary>
		public static IDisposable SetupLogging(string product, string version, bool compressLogFiles)
		{
			string directory = GetLogsDirectory();
			Directory.CreateDirectory(directory);
			if (compressLogFiles)
			{
				foreach (string file in Directory.GetFiles(directory, "*.log"))
				{
					Compress(file);
				}
			}

			string fileName = string.Format("{0}_{1:yyyyMMdd_HHmmss}_{2}.log", product, DateTime.Now, Process.GetCurrentProcess().Id);
			var logger = new LoggerConfiguration().MinimumLevel.Verbose()
				.WriteTo.File(Path.Combine(directory, fileName)).CreateLogger();
			Log.Logger = logger;
			SessionLogger.AddLogFileHeader(product, version);
			return logger;
		}

		public static string GetLogsDirectory()
		{
			return Path.Combine(AssemblyHelpers.GetUserLocalApplicationDataDirectory(), "Logs");
		}

		private static void Compress(string file)
		{
			try
			{
				using (FileStream source = File.OpenRead(file))
				using (var target = new GZipStream(File.Create(file + ".gz"), CompressionMode.Compress))
				{
					source.CopyTo(target);
				}
				File.Delete(file);
			}
			catch (IOException exception)
			{
				Log.Warning(exception, "Could not compress {File}", file);
			}
		}

		/// <summary>
		///   The one session logger, reached as Logging.SessionLogger.
		/// </summary>
		public sealed class SessionLogger : Desktop.Logging.SessionLogger
		{
		}
	}
}

namespace LorneLix.Desktop.Logging
{
	public class SessionLogger
	{
		protected SessionLogger()
		{
		}

		/// <summary>
		///   Writes "key: value" to the session's log.
		/// </summary>
		public static void AddLogFileHeader(string key, string value)
		{
			Log.Information("{Key:l}: {Value:l}", key, value);
		}
	}
}
