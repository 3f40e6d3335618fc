/*
 * Drives the ticker window end to end: each test writes a settings file, starts a window through
 * the test Program, and checks what loading, display switching, resizing, snapping, the title-bar
 * buttons and closing do. Settings are name and value rows that the window reads at start and
 * writes when closed, so one test can close a window and check the next start. Private fields and
 * handlers are reached through the Reflect helpers, and Win32 sizing messages are built by hand to
 * test edge snapping.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using lornelix.NEMTicker;
using lornelix.Plugins.Display;
using Xunit;

namespace NEMTicker.Tests
{
	public class MainWindowTests
	{
		/// <summary>
		/// Takes alternating names and values, so the count must be even; with no arguments it
		/// writes a file with no rows, replacing whatever an earlier test saved.
		/// </summary>
		private static void SaveSettings(params string[] nameValues)
		{
			var settings = new NEMTickerConfig();
			for (int i = 0; i < nameValues.Length; i += 2)
			{
				settings.Settings.Rows.Add(nameValues[i], nameValues[i + 1]);
			}
			Directory.CreateDirectory(Path.GetDirectoryName(Program.SettingsFile));
			settings.WriteXml(Program.SettingsFile);
		}

		/// <summary>
		/// Returns the names of the current display's colour scales after checking that the display
		/// sits in the display panel; the tests use these names to tell which display and mode are
		/// loaded.
		/// </summary>
		private static string[] ScaleNames(NEMTickerForm form)
		{
			var display = form.Get<DisplayPlugin_Interface>("_displayInterface");
			Assert.Same(form.Get<Panel>("panel_Display"), display.Parent);
			return display.ColourScalesAndInfo.Select(s => s.First.Name).ToArray();
		}

		[Fact]
		public void LoadRestoresTheSavedSettingsAndDisplay()
		{
			// Every persisted setting is given at once, including a non-default display, so each
			// must come back rather than fall to a default.
			SaveSettings("Left", "40", "Top", "50", "Width", "900", "Height", "160", "Opacity", "0.8", "TopMost", "True", "Display", "Demand");
			using (NEMTickerForm form = Program.Start())
			{
				form.Show();
				Assert.Equal(new[] {40, 50, 900, 160}, new[] {form.Left, form.Top, form.Width, form.Height});
				Assert.Equal(0.8, form.Opacity, 2);
				Assert.True(form.TopMost);
				Assert.Equal("Demand", form.CurrentDisplayName);
				Assert.Equal(new[] {"Regional demand (MW)", "Reserve (MW)"}, ScaleNames(form));
				Assert.Equal(new[] {"Prices", "Demand", "Interconnectors"}, form.Get<DrumBox>("drumBox").Controls.Cast<Control>().Select(c => c.Text));
				Assert.Equal("Database Connection: InfoServer Primary", form.Get<Label>("lblDatabaseConn").Text);
			}
		}

		[Fact]
		public void SavedDisplayMissingFromTheConfigShowsTheFirst()
		{
			// A display name the config no longer lists falls back to the first display, Prices.
			SaveSettings("Display", "Retired display");
			using (NEMTickerForm form = Program.Start())
			{
				form.Show();
				Assert.Equal("Prices", form.CurrentDisplayName);
				Assert.Equal(new[] {"Regional price ($/MWh)", "Price change ($/MWh)"}, ScaleNames(form));
				Assert.True(form.Get<DrumBox>("drumBox").SelectedItem.Selected);
			}
		}

		[Fact]
		public void DrumClickWheelAndMenuLoadTheChosenDisplay()
		{
			SaveSettings();
			using (NEMTickerForm form = Program.Start())
			{
				form.Show();
				var drum = form.Get<DrumBox>("drumBox");
				drum.Controls.Cast<Control>().Single(c => c.Text == "Interconnectors").Mouse("OnMouseUp", MouseButtons.Left);
				Assert.Equal("Interconnectors", form.CurrentDisplayName);
				Assert.Equal(new[] {"Interconnector flow (MW)", "Flow to limit (%)"}, ScaleNames(form));

				// The wheel on the form itself moves the drum: from Interconnectors, the last
				// item, a negative delta wraps to Prices, and a positive one wraps back.
				form.Mouse("OnMouseWheel", MouseButtons.None, delta: -120);
				Assert.Equal("Prices", form.CurrentDisplayName);
				form.Mouse("OnMouseWheel", MouseButtons.None, delta: 120);
				Assert.Equal("Interconnectors", form.CurrentDisplayName);

				// Menu items follow the drum order, so index 1 is Demand.
				drum.Get<ContextMenu>("menuSelect").MenuItems[1].PerformClick();
				Assert.Equal("Demand", form.CurrentDisplayName);
				Assert.Equal(new[] {"Regional demand (MW)", "Reserve (MW)"}, ScaleNames(form));
			}
		}

		[Fact]
		public void HeightSwitchesModesAtItsBoundAndWidthShowsTheLeftPanel()
		{
			// Width 1024 keeps the left panel hidden and height 200 is on the standard side of the
			// height bound.
			SaveSettings("Display", "Prices", "Width", "1024", "Height", "200");
			using (NEMTickerForm form = Program.Start())
			{
				form.Show();
				var bottom = form.Get<Panel>("pnlBottomInformation");
				var left = form.Get<Panel>("panel_ControlLeft");
				Assert.False(left.Visible);
				form.Height = 121;
				Assert.Equal(NEMTickerMode.Standard, form.Get<NEMTickerMode>("_TickerMode"));
				Assert.True(bottom.Visible);

				// 121 is standard and 120 is minimal; one pixel less hides the bottom panel and
				// leaves the display a single scale.
				form.Height = 120;
				Assert.Equal(NEMTickerMode.Minimal, form.Get<NEMTickerMode>("_TickerMode"));
				Assert.Equal(new[] {"Price"}, ScaleNames(form));
				Assert.False(bottom.Visible);
				// Choosing a display while minimal loads its minimal form, and growing past the
				// bound reloads the same display in standard form.
				form.Get<DrumBox>("drumBox").Get<ContextMenu>("menuSelect").MenuItems[1].PerformClick();
				Assert.Equal(new[] {"Demand"}, ScaleNames(form));

				form.Height = 121;
				Assert.Equal(new[] {"Regional demand (MW)", "Reserve (MW)"}, ScaleNames(form));
				Assert.True(bottom.Visible);
				// The left panel appears only once the width passes 1024.
				form.Width = 1025;
				Assert.True(left.Visible);
			}
		}

		/// <summary>
		/// Sends the window a WM_SIZING message, 0x0214, whose lParam points to the proposed RECT;
		/// the handler edits that RECT in place, so it is read back from the same memory and
		/// returned.
		/// </summary>
		private static Rectangle Sizing(NEMTickerForm form, int edge, Rectangle proposed)
		{
			// 16 bytes hold the four 32-bit edges of RECT; the memory is freed in finally even if
			// the handler throws.
			IntPtr rect = System.Runtime.InteropServices.Marshal.AllocHGlobal(16);
			try
			{
				var rc = new NEMTickerForm.RECT {left = proposed.Left, top = proposed.Top, right = proposed.Right, bottom = proposed.Bottom};
				System.Runtime.InteropServices.Marshal.StructureToPtr(rc, rect, false);
				form.Call("WndProc", Message.Create(form.Handle, 0x0214, (IntPtr)edge, rect));
				rc = (NEMTickerForm.RECT)System.Runtime.InteropServices.Marshal.PtrToStructure(rect, typeof(NEMTickerForm.RECT));
				return Rectangle.FromLTRB(rc.left, rc.top, rc.right, rc.bottom);
			}
			finally
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(rect);
			}
		}

		[Fact]
		public void SizingSnapsEdgesWithinFifteenPixelsOfTheWorkingArea()
		{
			SaveSettings();
			using (NEMTickerForm form = Program.Start())
			{
				form.Show();
				Rectangle area = Screen.PrimaryScreen.WorkingArea;
				// Edges 1, 4 and 8 are Win32's left, top-left and bottom-right sizing codes. A
				// left edge 15 pixels inside the working area snaps to it; one 16 pixels inside
				// does not.
				Assert.Equal(Rectangle.FromLTRB(area.Left, 100, 700, 300), Sizing(form, 1, Rectangle.FromLTRB(area.Left + 15, 100, 700, 300)));
				Assert.Equal(Rectangle.FromLTRB(area.Left + 16, 100, 700, 300), Sizing(form, 1, Rectangle.FromLTRB(area.Left + 16, 100, 700, 300)));
				// Snapping works per edge and from either side: the right edge 16 beyond the area
				// stays, while the bottom 15 short and the top 14 outside both snap.
				Assert.Equal(Rectangle.FromLTRB(200, 100, area.Right + 16, area.Bottom), Sizing(form, 8, Rectangle.FromLTRB(200, 100, area.Right + 16, area.Bottom - 15)));
				Assert.Equal(Rectangle.FromLTRB(200, area.Top, 700, 300), Sizing(form, 4, Rectangle.FromLTRB(200, area.Top - 14, 700, 300)));
			}
		}

		[Fact]
		public void DraggingTheSidePanelsMovesTheWindowAndSnapsToTheWorkingArea()
		{
			SaveSettings("Left", "300", "Top", "300");
			using (NEMTickerForm form = Program.Start())
			{
				form.Show();
				Rectangle area = Screen.FromControl(form).WorkingArea;
				var panel = form.Get<Panel>("panel_Control");
				// A drag moves the window by the mouse's offset from where the button went down:
				// (10,10) to (30,20) moves it from (300,300) by (20,10).
				panel.Mouse("OnMouseDown", MouseButtons.Left, 10, 10);
				panel.Mouse("OnMouseMove", MouseButtons.Left, 30, 20);
				Assert.Equal(new Point(320, 310), form.Location);

				// The offsets put the new left edge 15 pixels right of the area's left, which
				// snaps, and the top 16 below the area's top, which stays.
				panel.Mouse("OnMouseMove", MouseButtons.Left, 10 + area.Left + 15 - form.Left, 10 + area.Top + 16 - form.Top);
				Assert.Equal(new Point(area.Left, area.Top + 16), form.Location);
				form.Get<Panel>("panel_ControlLeft").Mouse("OnMouseDown", MouseButtons.Left, 10, 10);
				// Dragging from the left panel places the right edge 14 pixels past the area's
				// right and the bottom 14 short of its bottom; both snap flush.
				form.Get<Panel>("panel_ControlLeft").Mouse("OnMouseMove", MouseButtons.Left, 10 + area.Right - form.Width + 14 - form.Left, 10 + area.Bottom - form.Height - 14 - form.Top);
				Assert.Equal(new Point(area.Right - form.Width, area.Bottom - form.Height), form.Location);
			}
		}

		[Fact]
		public void TopButtonTogglesAlwaysOnTop()
		{
			SaveSettings("TopMost", "False");
			using (NEMTickerForm form = Program.Start())
			{
				form.Show();
				var button = form.Get<Button>("btnAlwaysOnTop");
				var tips = form.Get<ToolTip>("toolTip1");
				// Each click flips TopMost and restyles the button's text, tooltip and colour to
				// offer the opposite change.
				button.PerformClick();
				Assert.True(form.TopMost);
				Assert.Equal(new[] {"TOP!", "Make Window Not Always On Top"}, new[] {button.Text, tips.GetToolTip(button)});
				Assert.Equal(Color.LightBlue, button.BackColor);
				button.PerformClick();
				Assert.False(form.TopMost);
				Assert.Equal(new[] {"TOP?", "Make Window Always On Top"}, new[] {button.Text, tips.GetToolTip(button)});
				Assert.Equal(Color.LightGray, button.BackColor);
			}
		}

		[Fact]
		public void MinusHidesTheWindowAndTheTrayIconShowsIt()
		{
			SaveSettings();
			using (NEMTickerForm form = Program.Start())
			{
				form.Show();
				form.Get<Button>("btnMinimize").PerformClick();
				Assert.False(form.Visible);
				// The tray icon's click handler is called directly to show the hidden window
				// again.
				form.Call("NotifyIcon_Taskbar_Click", form.Get<NotifyIcon>("notifyIcon_Taskbar"), EventArgs.Empty);
				Assert.True(form.Visible);
			}
		}

		[Fact]
		public void CloseSavesTheSettingsThatTheNextLoadRestores()
		{
			SaveSettings();
			NEMTickerForm form = Program.Start();
			form.Show();
			// Index 2 is Interconnectors; bounds, opacity and always-on-top are changed as well,
			// so all of them must survive the round trip.
			form.Get<DrumBox>("drumBox").Get<ContextMenu>("menuSelect").MenuItems[2].PerformClick();
			form.SetBounds(60, 70, 1100, 150);
			form.Opacity = 0.7;
			form.Get<Button>("btnAlwaysOnTop").PerformClick();
			var display = form.Get<DisplayPlugin_Interface>("_displayInterface");
			// Closing disposes the loaded display and clears the data access config; the form is
			// disposed by hand after these checks rather than by a using block.
			form.Get<Button>("btnClose").PerformClick();
			Assert.True(display.IsDisposed);
			Assert.Null(lornelix.Data.DataAccess.AppData.Config);
			form.Dispose();

			using (NEMTickerForm next = Program.Start())
			{
				next.Show();
				Assert.Equal(new Rectangle(60, 70, 1100, 150), next.Bounds);
				Assert.Equal(0.7, next.Opacity, 2);
				Assert.True(next.TopMost);
				Assert.Equal("Interconnectors", next.CurrentDisplayName);
				// Exit from the menu leaves the window hidden.
				next.Get<MenuItem>("menuItem_Exit").PerformClick();
				Assert.False(next.Visible);
			}
		}
	}
}
