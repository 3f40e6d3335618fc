/*
 * Tests the Options dialog reached from the window's menu: its transparency slider previews
 * opacity at once, OK keeps the slider value and saves edited colour scales, Cancel restores the
 * old opacity, and a config listing no displays opens no dialog at all.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorneLix;
using lornelix.NEMTicker;
using lornelix.Plugins.Display;
using Xunit;

namespace NEMTicker.Tests
{
	public class OptionsTests
	{
		/// <summary>
		/// The answerer must exist before the click, since the menu handler waits while the dialog
		/// is modal.
		/// </summary>
		private static void ShowOptions(NEMTickerForm form, System.Action<OptionsForm> answer)
		{
			using (new Dialogs(dialog => answer((OptionsForm)dialog)))
			{
				form.Get<MenuItem>("menuItem_Options").PerformClick();
			}
		}

		private static void Slide(OptionsForm options, int percent)
		{
			options.Get<TrackBar>("trackBar_Transparency").Value = percent;
			// The slider and its label move together; the label reads the value, a space and a
			// percent sign.
			Assert.Equal(percent + " %", options.Get<Label>("label_TransparencyPercent").Text);
		}

		[Fact]
		public void OkSavesTheEditedScalesForThisAndLaterDisplays()
		{
			// The saved scales file is removed first, so scales saved by an earlier run cannot
			// affect this one.
			File.Delete(Path.Combine(AssemblyHelpers.GetUserRoamingApplicationDataDirectory(), "ColourScales.xml"));
			using (NEMTickerForm form = Program.Start())
			{
				form.Show();
				form.Opacity = 0.9;
				ShowOptions(form, options =>
					{
						// Opacity 0.9 shows as 90 on the slider, and moving it to 40 changes the
						// window straight away.
						Assert.Equal(90, options.Get<TrackBar>("trackBar_Transparency").Value);
						Slide(options, 40);
						Assert.Equal(0.4, form.Opacity, 2);
						var scales = (DataTable)options.Get<DataGrid>("dataGrid1").DataSource;
						Assert.Equal(new[] {"Price", "PriceChange"}, scales.Rows.Cast<DataRow>().Select(r => (string)r["Id"]));
						// The grid edits existing scales only: rows can be neither added nor
						// removed.
						Assert.False(scales.DefaultView.AllowNew);
						Assert.False(scales.DefaultView.AllowDelete);
						scales.Rows[0]["End"] = 450.0;
						Dialogs.Press(options, "OK");
					});
				Assert.Equal(0.4, form.Opacity, 2);
				Assert.Equal(450, form.Get<DisplayPlugin_Interface>("_displayInterface").ColourScalesAndInfo[0].First.Max);
			}

			// A display built afresh from the standard Prices config sees the saved End of 450, so
			// the edit outlives this window; the second scale keeps its Max of 50.
			var config = new DisplayPluginConfig();
			config.ReadXml(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Config", "Prices_Standard.xml"));
			using (var later = new DisplayPlugin_Interface(config))
			{
				Assert.Equal(new[] {0.0, 450}, new[] {later.ColourScalesAndInfo[0].First.Min, later.ColourScalesAndInfo[0].First.Max});
				Assert.Equal(50, later.ColourScalesAndInfo[1].First.Max);
			}
		}

		[Fact]
		public void CancelPutsTheOpacityBack()
		{
			using (NEMTickerForm form = Program.Start())
			{
				form.Show();
				form.Opacity = 0.75;
				ShowOptions(form, options =>
					{
						Slide(options, 30);
						Assert.Equal(0.3, form.Opacity, 2);
						Dialogs.Press(options, "Cancel");
					});
				Assert.Equal(0.75, form.Opacity, 2);
			}
		}

		[Fact]
		public void OptionsOpenNothingWhenTheConfigHasNoDisplays()
		{
			string config = Path.Combine(AssemblyHelpers.GetUserRoamingApplicationDataDirectory(), "Config", "NEMTickerConfig_Standard.xml");
			// An empty root element gives a config with no displays; finally copies the shipped
			// config back so later tests find it.
			File.WriteAllText(config, "<NEMTickerConfig />");
			try
			{
				using (NEMTickerForm form = Program.Start())
				{
					form.Show();
					using (var dialogs = new Dialogs(dialog => dialog.Close()))
					{
						form.Get<MenuItem>("menuItem_Options").PerformClick();
						Assert.Empty(dialogs.Titles);
					}
				}
			}
			finally
			{
				File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Config", "NEMTickerConfig_Standard.xml"), config, true);
			}
		}
	}
}
