/*
 * Checks the menu commands that open other windows or programs: licence settings and deactivation,
 * internet proxy settings and the logs folder. Modal dialogs are answered by a Dialogs instance
 * made before the click that opens them, because the click does not return until the dialog
 * closes. Opening a link or folder is expected to fail inside Process.Start, which shows the
 * command got as far as handing it to the host.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using LorneLix;
using LorneLix.Licence;
using LorneLix.Licence.WinForms;
using lornelix.NEMTicker;
using Serilog;
using Xunit;

namespace NEMTicker.Tests
{
	public class MenuTests
	{
		/// <summary>
		///   This host has no browser or file manager, so Process.Start finds nothing to open with.
		/// </summary>
		private static void AssertOpensWithTheHost(Action open)
		{
			// Calls made through Reflect.Call arrive wrapped in TargetInvocationException, so the
			// inner exception is checked; the stack trace confirms the failure came from
			// Process.Start and not from earlier code.
			Exception error = Record.Exception(open);
			error = error is TargetInvocationException ? error.InnerException : error;
			Assert.IsType<Win32Exception>(error);
			Assert.Contains("System.Diagnostics.Process.Start", error.StackTrace);
		}

		private static string[] Labels(LicenceSettings settings)
		{
			return new[] {"lblProductNameData", "lblProductVersionData", "lblRegisteredToData", "lblLicenseData", "lblExpiryData"}
				.Select(label => settings.Get<Label>(label).Text).ToArray();
		}

		[Fact]
		public void LicenceSettingsShowTheLicenceAndItsLinksOpenTheVendor()
		{
			using (var settings = new LicenceSettings(new LicenceManager(Program.Licence)))
			{
				// The labels read the test licence, with the expiry shown as a long date.
				Assert.Equal(new[] {"NEMTicker", "1.0.0", "Test Registrant", "Test Licence", new DateTime(2030, 6, 30).ToLongDateString()}, Labels(settings));
				foreach (string link in new[] {"LnklRenew_LinkClicked", "LnklUsage_LinkClicked", "LnklPurchase_LinkClicked"})
				{
					AssertOpensWithTheHost(() => settings.Call(link, null, null));
				}
			}

			using (NEMTickerForm form = Program.Start())
			using (var dialogs = new Dialogs(dialog =>
				{
					Assert.All(Labels((LicenceSettings)dialog), text => Assert.True(string.IsNullOrEmpty(text)));
					dialog.Close();
				}))
			{
				form.Show();
				// A runner for this window is put in the private field before the menu is used;
				// the settings dialog it then shows has every licence label empty.
				form.Set("_licenceRunner", new LicenceRunner(form));
				form.Get<MenuItem>("menuItem_LicenceSettings").PerformClick();
				Assert.Equal(new[] {"LicenceSettings"}, dialogs.Titles);
			}
		}

		[Theory]
		[InlineData("No")]
		[InlineData("Yes")]
		public void DeactivateAsksAndOnlyYesDeactivatesAndExits(string answer)
		{
			var manager = new LicenceManager(Program.Licence);
			// The first answer goes to the confirmation; the second presses OK on the dialog that
			// follows only a Yes.
			using (var settings = new LicenceSettings(manager))
			using (var dialogs = new Dialogs(dialog => Dialogs.Press(dialog, answer), dialog => Dialogs.Press(dialog, "OK")))
			{
				settings.Show();
				settings.Call("LnklDeactivate_LinkClicked", null, null);
				// Yes clears the licence, shows a second dialog and hides the settings window; No
				// leaves all three as they were.
				bool yes = answer == "Yes";
				Assert.Equal(yes ? null : Program.Licence, manager.Licence);
				Assert.Equal(yes ? 2 : 1, dialogs.Titles.Count);
				Assert.Equal("Deactivating Your Licence", dialogs.Titles[0]);
				Assert.NotEqual(yes, settings.Visible);
			}
			// Application.Exit leaves a quit message that would end the next test's dialog.
			Application.DoEvents();
		}

		/// <summary>
		/// The answerer is made before the click, which blocks while Internet Settings is modal;
		/// the dialog must hold exactly one check box, one text box and one number box.
		/// </summary>
		private static void ProxyDialog(NEMTickerForm form, Action<CheckBox, TextBox, NumericUpDown> answer, string button)
		{
			using (new Dialogs(dialog =>
				{
					answer(dialog.Controls.OfType<CheckBox>().Single(), dialog.Controls.OfType<TextBox>().Single(), dialog.Controls.OfType<NumericUpDown>().Single());
					Dialogs.Press(dialog, button);
				}))
			{
				form.Get<MenuItem>("menuItem_InternetSettings").PerformClick();
			}
		}

		[Fact]
		public void InternetSettingsReadTheProxyFileAndSaveItOnOk()
		{
			string file = NEMTickerForm.ProxySettingsFile;
			File.Delete(file);
			using (NEMTickerForm form = Program.Start())
			{
				form.Show();
				ProxyDialog(form, (useProxy, address, port) =>
					{
						useProxy.Checked = true;
						address.Text = "proxy.example.test";
						port.Value = 3128;
					}, "OK");
				// The saved port is changed on disk, so the next dialog must show 8081, which
				// proves it reads the file rather than remembering its last values.
				XElement saved = XElement.Load(file);
				saved.SetAttributeValue("Port", 8081);
				saved.Save(file);
				string before = File.ReadAllText(file);

				ProxyDialog(form, (useProxy, address, port) =>
					{
						Assert.Equal(new object[] {true, "proxy.example.test", 8081m}, new object[] {useProxy.Checked, address.Text, port.Value});
						address.Text = "changed.example.test";
					}, "Cancel");
				// Cancel after an edit leaves the file byte for byte as it was.
				Assert.Equal(before, File.ReadAllText(file));
			}
			File.Delete(file);
		}

		[Fact]
		public void LogsOpensTheFolderOfTheSessionsLog()
		{
			using (NEMTickerForm form = Program.Start())
			using (Logging.SetupLogging("NEMTicker", "1.0.0", false))
			{
				form.Show();
				// Setting up logging in this process writes exactly one session log named with its
				// process id.
				Assert.Single(Program.SessionLogs(Process.GetCurrentProcess().Id));
				AssertOpensWithTheHost(() => form.Get<MenuItem>("menuItem_Logs").PerformClick());
			}
			Log.Logger = Serilog.Core.Logger.None;
		}
	}
}
