/*
 * Tests start-up outside the window: Main's logging and its stop at the licence check, moving an
 * older proxy settings file into place, asking for proxy settings when the config service does not
 * answer, and the single-instance setting in a separate process. xUnit builds a new instance for
 * each test and disposes it afterwards, so every test starts and ends without a proxy settings
 * file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using LorneLix;
using lornelix.NEMTicker;
using Serilog;
using Xunit;

namespace NEMTicker.Tests
{
	public class StartTests : IDisposable
	{
		private static readonly string Common = AssemblyHelpers.GetCommonApplicationDataDirectory();

		/// <summary>
		/// Sets the logger first, then clears any proxy file left by an earlier run.
		/// </summary>
		public StartTests()
		{
			Program.SetUpLogger();
			Dispose();
		}

		public void Dispose()
		{
			File.Delete(NEMTickerForm.ProxySettingsFile);
		}

		[Fact]
		public void MainLogsEachStepAndStopsAtTheLicenceCheck()
		{
			string logs = Logging.GetLogsDirectory();
			Directory.CreateDirectory(logs);
			string earlier = Path.Combine(logs, "earlier.log");
			// An earlier log is left in the folder; start-up is expected to compress it into a .gz
			// and remove the plain file.
			File.WriteAllText(earlier, "an earlier session");
			File.Delete(earlier + ".gz");
			using (var dialogs = new Dialogs(dialog => dialog.Close()))
			{
				// Main stops at the licence check without showing any dialog; the answerer would
				// record one if it did.
				typeof(NEMTickerForm).Call("Main");
				Assert.Empty(dialogs.Titles);
			}
			// Main replaces the loggers, so both are reset before other tests log.
			Program.SetUpLogger();
			Log.Logger = Serilog.Core.Logger.None;

			Assert.False(File.Exists(earlier));
			Assert.True(File.Exists(earlier + ".gz"));
			string log = File.ReadAllText(Program.SessionLogs(Process.GetCurrentProcess().Id).Single());
			string[] steps = {"NEMTicker: 1.0.0", "Startup", "Single instance enabled", "Initialising", "Licence was not started. Exiting application.", "Finished"};
			// Ordering the steps by where they appear and dropping absent ones equals the list
			// only if every step is in the log, in this order.
			Assert.Equal(steps, steps.OrderBy(s => log.IndexOf(s, StringComparison.Ordinal)).Where(s => log.Contains(s)));
		}

		[Fact]
		public void MigrationMovesTheCommonProxyFileElseTheOldOne()
		{
			string parent = Directory.GetParent(Common).FullName;
			string settings = NEMTickerForm.ProxySettingsFile;
			// Each candidate file holds the name of its folder, so the result shows which one was
			// taken.
			foreach (string folder in new[] {"Common", "pelriTro"})
			{
				Directory.CreateDirectory(Path.Combine(parent, folder));
				File.WriteAllText(Path.Combine(parent, folder, "proxy.xml"), folder);
			}
			Directory.CreateDirectory(Common);
			File.WriteAllText(settings, "current");
			typeof(NEMTickerForm).Call("Migrate");
			// An existing settings file wins and is left alone.
			Assert.Equal("current", File.ReadAllText(settings));

			File.Delete(settings);
			typeof(NEMTickerForm).Call("Migrate");
			// Without one, the Common file is taken and the pelriTro file stays; the third call
			// then takes pelriTro's, so Common's is no longer there to choose.
			Assert.Equal("Common", File.ReadAllText(settings));
			Assert.True(File.Exists(Path.Combine(parent, "pelriTro", "proxy.xml")));

			File.Delete(settings);
			typeof(NEMTickerForm).Call("Migrate");
			Assert.Equal("pelriTro", File.ReadAllText(settings));
		}

		[Fact]
		public void AServiceThatDoesNotAnswerAsksForProxySettingsAndSavesThem()
		{
			string service = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConfigService");
			// Renaming the service folder leaves nothing to answer; finally puts it back whatever
			// happens.
			Directory.Move(service, service + ".down");
			try
			{
				using (var form = new NEMTickerForm())
				using (var dialogs = new Dialogs(dialog =>
					{
						dialog.Controls.OfType<CheckBox>().Single().Checked = true;
						dialog.Controls.OfType<TextBox>().Single().Text = "proxy.example.test";
						Dialogs.Press(dialog, "OK");
					}))
				{
					// With no proxy file, this asks for Internet Settings once; the answer turns
					// the proxy on with an address, which must then be saved.
					typeof(NEMTickerForm).Call("InitHttpEngine", form);
					Assert.Equal(new[] {"Internet Settings"}, dialogs.Titles);
				}
			}
			finally
			{
				Directory.Move(service + ".down", service);
			}
			XElement proxy = XElement.Load(NEMTickerForm.ProxySettingsFile);
			Assert.Equal(new[] {"true", "proxy.example.test"}, new[] {(string)proxy.Attribute("Enabled"), (string)proxy.Attribute("Address")});
		}

		/// <summary>
		///   Mono names no other process after its program, so a second copy is never seen here:
		///   what is left to test is whether the setting makes the program check.
		/// </summary>
		[Theory]
		[InlineData("TRUE", true)]
		[InlineData("false", false)]
		public void ForceSingleInstanceDecidesWhetherTheProgramChecksForAnotherCopy(string forceSingleInstance, bool checks)
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			string program = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
			// The whole build output is copied to a fresh temporary folder, so editing the config
			// cannot touch the tests' own copy.
			foreach (string file in Directory.GetFiles(program, "*", SearchOption.AllDirectories))
			{
				string copy = folder + file.Substring(program.Length);
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			string config = Path.Combine(folder, "NEMTicker.exe.config");
			XDocument settings = XDocument.Load(config);
			// An upper-case TRUE and a lower-case false are both tried, so the value must be read
			// whatever its case.
			settings.Descendants("add").Single(a => (string)a.Attribute("key") == "ForceSingleInstance").SetAttributeValue("value", forceSingleInstance);
			settings.Save(config);
			try
			{
				using (Process copy = Process.Start(new ProcessStartInfo("mono", "NEMTicker.exe") {WorkingDirectory = folder, UseShellExecute = false}))
				{
					// The copy must exit by itself within a minute, with code 0, after writing a
					// session log named by its own process id.
					Assert.True(copy.WaitForExit(60000));
					Assert.Equal(0, copy.ExitCode);
					string log = File.ReadAllText(Program.SessionLogs(copy.Id).Single());
					Assert.Contains("Licence was not started. Exiting application.", log);
					// In both cases the copy reaches the licence stop; only the check message
					// shows whether the setting was obeyed.
					Assert.Equal(checks, log.Contains("Single instance enabled; checking for already running Instance."));
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
