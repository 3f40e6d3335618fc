/*
 * Runs a borderless desktop ticker window that shows one display-plugin view at a time, picked
 * from a drum of named displays. Main checks for another running copy, sets up proxy settings,
 * licensing and data access, then runs the form. Load and Closing both use a per-user settings
 * file holding window bounds, opacity, top-most state and the chosen display. Resizing across a
 * height threshold swaps between a Standard and a Minimal display configuration. Dragging or
 * resizing the window snaps its edges to the screen's working area.
 */
#region using statements

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using LorneLix;
using LorneLix.Configuration;
using LorneLix.Data.DatabaseAccess;
using LorneLix.Data.DatabaseAccess.EventArgs;
using LorneLix.Desktop;
using LorneLix.Licence;
using LorneLix.Licence.WinForms;
using LorneLix.NEMTicker.Properties;
using LorneLix.Net.Http;
using lornelix.Data.DataAccess;
using lornelix.Plugins.Display;
using Serilog;
using DataSource = LorneLix.Data.DatabaseAccess.DataSource;

#endregion

namespace lornelix.NEMTicker
{
	/// <summary>
	/// The single instance is held in the static tickerForm, so Main, the licence delegate and the
	/// menu handlers all share one form and its fields.
	/// </summary>
	public class NEMTickerForm : Form
	{
		#region Win32 API functions

		/// <summary>
		/// Used by WndProc to find the screen under the cursor while the user drags a window edge.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool GetCursorPos(ref Point lpPoint);

		/// <summary>
		/// Used only with WM_SETICON, to set or clear the big icon on the window's top-level owner.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern int SendMessage(IntPtr hwnd, int message, int wParam, IntPtr lParam);

		/// <summary>
		/// Called with GW_OWNER to walk the chain of owner windows in GetTopLevelOwner.
		/// </summary>
		[DllImport("user32.dll", ExactSpelling = true)]
		private static extern IntPtr GetWindow(IntPtr hwnd, int cmd);

		#endregion

		#region Sructures

		/// <summary>
		/// Field order left, top, right, bottom matches the Win32 RECT layout, so Marshal can copy
		/// it to and from the WM_SIZING lParam.
		/// </summary>
		public struct RECT
		{
			public int left, top, right, bottom;
		}

		#endregion

		#region Private fields

		// This is used by both Main and the Licence static field getter.
		private static readonly NEMTickerForm tickerForm = new NEMTickerForm();

		/// <summary>
		/// Set in Main before anything else runs; every instance and static method that logs
		/// depends on that order.
		/// </summary>
		private static ILogger _logger;
		private ContextMenu settingsContextMenu;
		private MenuItem menuItem_Options;
		private MenuItem menuItem_Seperator;
		private IContainer components;
		private NotifyIcon notifyIcon_Taskbar;
		private MenuItem menuItem_InternetSettings;
		private ToolTip toolTip1;
		private MenuItem menuItem_DatabaseOptions;
		private Panel panel_Display;
		private Panel panel_Drum;
		private DrumBox drumBox;
		private Panel panel_Control;
		private Button btnClose;
		private Button btnAlwaysOnTop;
		private Button btnMinimize;
		private Panel panel_ControlLeft;
		private Label lblDatabaseConn;
		private Panel pnlBottomInformation;
		private Panel pnlBody;
		private PictureBox img_NemTicker;
		private MenuItem menuItem_LicenceSettings;
		private MenuItem menuItem_Logs;
		private Label lblVersionInfo;
		private MenuItem menuItem_Exit;
		private const int WM_SIZING = 0x0214; // Enable WM_SIZING for resizeable form that snaps into place
		/// <summary>
		/// WMSZ_* values arrive in the WM_SIZING wParam and tell which edge or corner is being
		/// dragged.
		/// </summary>
		private const int WMSZ_LEFT = 1;
		private const int WMSZ_RIGHT = 2;
		private const int WMSZ_TOP = 3;
		private const int WMSZ_TOPLEFT = 4;
		private const int WMSZ_TOPRIGHT = 5;
		private const int WMSZ_BOTTOM = 6;
		private const int WMSZ_BOTTOMLEFT = 7;
		private const int WMSZ_BOTTOMRIGHT = 8;
		/// <summary>
		/// With ICON_BIG and GW_OWNER, used by Load to set the owner's big icon and by Closing to
		/// clear it.
		/// </summary>
		private const int WM_SETICON = 0x80;
		private const int GW_OWNER = 4;
		private const int ICON_BIG = 1;
		/// <summary>
		/// Pixel distance within which a dragged edge or moved window jumps to the working-area
		/// edge, for example 1905 snaps to 1920 but 1904 does not.
		/// </summary>
		private const int SNAP_SENSITIVITY = 15;
		/// <summary>
		/// Prefixed with the product name (spaces removed) and stored in the common application
		/// data directory; DA_CONFIG_ID is the key used with the configuration server.
		/// </summary>
		private const string DA_CONFIG_FILENAME = "DataAccess.config.xml";
		private const string DA_CONFIG_ID = "DataAccess Config";
		/// <summary>
		/// Per-user settings file written on Closing and read on Load; it is separate from the
		/// Standard and Minimal display configuration files.
		/// </summary>
		private const string CONFIGFILENAME = "NEMTickerConfig.xml";
		private const string STANDARD_CONFIG_FILENAME = "NEMTickerConfig_Standard.xml";
		private const string MINIMAL_CONFIG_FILENAME = "NEMTickerConfig_Minimal.xml";
		/// <summary>
		/// A window height at or below 120 selects Minimal mode; a width at or below 1024 hides the
		/// left logo panel.
		/// </summary>
		private const int MINIMAL_SWITCH_HEIGHT = 120;
		private const int MINIMAL_SWITCH_WIDTH = 1024;
		/// <summary>
		/// _formX and _formY hold the mouse offset inside the pressed control, so a drag moves the
		/// form by the change from that point.
		/// </summary>
		private int _formX;
		private int _formY;
		/// <summary>
		/// Set true in Main just before Application.Run; only then do Load and the tray icon click
		/// call Show.
		/// </summary>
		private bool loaded;
		/// <summary>
		/// Shared scratch value, recomputed from the current screen each time WndProc or
		/// Control_MouseMove uses it.
		/// </summary>
		private Rectangle _workingAreaRect = new Rectangle(0, 0, 0, 0);
		/// <summary>
		/// The database options dialog is created once and reused, with Prepare called before every
		/// showing.
		/// </summary>
		private DataAccessManagerOptions fr;
		private DisplayPlugin_Interface _displayInterface;
		/// <summary>
		/// Replaced whenever LoadConfigurationFile reads a file; it lists the displays for the
		/// current mode and their plugin config files.
		/// </summary>
		private NEMTickerConfig _Config;
		/// <summary>
		/// Readonly, so ReadXml on Load and WriteXml on Closing work on the same instance for the
		/// whole run.
		/// </summary>
		private readonly NEMTickerConfig _SettingsConfig;
		private NEMTickerMode _TickerMode;
		private string _currentDisplayName;

		/// <summary>
		/// Delegate rather than a value, so each call reads the licence currently held by the
		/// runner's LicenceManager.
		/// </summary>
		private static Func<ILicence> licence;
		private LicenceRunner _licenceRunner;

		#endregion

		#region Constructor

		/// <summary>
		///   Constructor, initialise the windows form and its configuration data.
		/// </summary>
		public NEMTickerForm()
		{
			InitializeComponent();
			_Config = new NEMTickerConfig();
			_SettingsConfig = new NEMTickerConfig();

			// Double buffering with user painting avoids flicker when the form repaints.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

		/// <summary>
		///   Shut down and clean up when program closed.  Closes handles to external resources.
		/// </summary>
		/// <param name="disposing">Dispose of the Form</param>
		protected override void Dispose(bool disposing)
		{
			// Only the designer container is released on a managed dispose; the tray icon is
			// cleared and disposed either way so it does not linger in the notification area.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
			notifyIcon_Taskbar.Icon = null;
			notifyIcon_Taskbar.Dispose();
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Designer-built layout: the left logo panel and the bottom information strip start hidden
		/// and are shown by NEMTickerForm_Resize; the logo panel, its picture and the right control
		/// panel all route mouse events to the drag handlers, and right-click on them opens the
		/// settings menu.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			var resources = new ComponentResourceManager(typeof(NEMTickerForm));
			settingsContextMenu = new ContextMenu();
			menuItem_Options = new MenuItem();
			menuItem_DatabaseOptions = new MenuItem();
			menuItem_InternetSettings = new MenuItem();
			menuItem_LicenceSettings = new MenuItem();
			menuItem_Seperator = new MenuItem();
			menuItem_Exit = new MenuItem();
			menuItem_Logs = new MenuItem();
			notifyIcon_Taskbar = new NotifyIcon(components);
			toolTip1 = new ToolTip(components);
			drumBox = new DrumBox();
			pnlBottomInformation = new Panel();
			lblDatabaseConn = new Label();
			pnlBody = new Panel();
			panel_Display = new Panel();
			panel_Drum = new Panel();
			panel_Control = new Panel();
			btnClose = new Button();
			btnAlwaysOnTop = new Button();
			btnMinimize = new Button();
			panel_ControlLeft = new Panel();
			img_NemTicker = new PictureBox();
			lblVersionInfo = new Label();
			pnlBottomInformation.SuspendLayout();
			pnlBody.SuspendLayout();
			panel_Drum.SuspendLayout();
			panel_Control.SuspendLayout();
			panel_ControlLeft.SuspendLayout();
			((ISupportInitialize)img_NemTicker).BeginInit();
			SuspendLayout();
			// 
			// settingsContextMenu
			// 
			settingsContextMenu.MenuItems.AddRange(new[]
			{
				menuItem_Options, menuItem_DatabaseOptions, menuItem_InternetSettings, menuItem_LicenceSettings, menuItem_Logs,
				menuItem_Seperator, menuItem_Exit
			});
			// 
			// menuItem_Options
			// 
			menuItem_Options.Index = 0;
			menuItem_Options.Text = "&Program Options";
			menuItem_Options.Click += MenuItem_Options_Click;
			// 
			// menuItem_DatabaseOptions
			// 
			menuItem_DatabaseOptions.Index = 1;
			menuItem_DatabaseOptions.Text = "&Database Options";
			menuItem_DatabaseOptions.Click += MenuItem_DatabaseOptions_Click;
			// 
			// menuItem_InternetSettings
			// 
			menuItem_InternetSettings.Index = 2;
			menuItem_InternetSettings.Text = "&Internet Settings";
			menuItem_InternetSettings.Click += MenuItem_InternetSettings_Click;
			// 
			// menuItem_LicenceSettings
			// 
			menuItem_LicenceSettings.Index = 3;
			menuItem_LicenceSettings.Text = "&Licence Settings";
			menuItem_LicenceSettings.Click += MenuItem_LicenceSettings_Click;
			// 
			// menuItem_Seperator
			// 
			menuItem_Seperator.Index = 5;
			menuItem_Seperator.Text = "-";
			// 
			// menuItem_Exit
			// 
			menuItem_Exit.Index = 6;
			menuItem_Exit.Text = "E&xit";
			menuItem_Exit.Click += MenuItem_Exit_Click;
			// 
			// menuItem_Logs
			// 
			menuItem_Logs.Index = 4;
			menuItem_Logs.Text = "Lo&gs";
			menuItem_Logs.Click += MenuItem_Logs_Click;
			// 
			// notifyIcon_Taskbar
			// 
			notifyIcon_Taskbar.Icon = (Icon)resources.GetObject("notifyIcon_Taskbar.Icon");
			notifyIcon_Taskbar.Text = "NEMTicker";
			notifyIcon_Taskbar.Visible = true;
			notifyIcon_Taskbar.Click += NotifyIcon_Taskbar_Click;
			// 
			// drumBox
			// 
			drumBox.DefaultDrumBoxItemBackColor = Color.White;
			drumBox.DefaultDrumBoxItemForeColor = Color.Black;
			drumBox.Dock = DockStyle.Fill;
			drumBox.Location = new Point(0, 0);
			drumBox.MouseoverDrumBoxItemBackColor = Color.LightBlue;
			drumBox.Name = "drumBox";
			drumBox.Rotate = false;
			drumBox.SelectedDrumBoxItemBackColor = Color.Black;
			drumBox.SelectedDrumBoxItemForeColor = Color.White;
			drumBox.SelectedItem = null;
			drumBox.Size = new Size(55, 111);
			drumBox.TabIndex = 13;
			toolTip1.SetToolTip(drumBox, "Right click to show list of available items.");
			// 
			// pnlBottomInformation
			// 
			pnlBottomInformation.Controls.Add(lblVersionInfo);
			pnlBottomInformation.Controls.Add(lblDatabaseConn);
			pnlBottomInformation.Dock = DockStyle.Bottom;
			pnlBottomInformation.Location = new Point(0, 111);
			pnlBottomInformation.Name = "pnlBottomInformation";
			pnlBottomInformation.Size = new Size(835, 18);
			pnlBottomInformation.TabIndex = 0;
			pnlBottomInformation.Visible = false;
			// 
			// lblDatabaseConn
			// 
			lblDatabaseConn.Dock = DockStyle.Right;
			lblDatabaseConn.Location = new Point(587, 0);
			lblDatabaseConn.Name = "lblDatabaseConn";
			lblDatabaseConn.Size = new Size(248, 18);
			lblDatabaseConn.TabIndex = 0;
			lblDatabaseConn.Text = "Test test test test test.";
			lblDatabaseConn.TextAlign = ContentAlignment.MiddleRight;
			// 
			// pnlBody
			// 
			pnlBody.Controls.Add(panel_Display);
			pnlBody.Controls.Add(panel_Drum);
			pnlBody.Controls.Add(panel_Control);
			pnlBody.Controls.Add(panel_ControlLeft);
			pnlBody.Dock = DockStyle.Fill;
			pnlBody.Location = new Point(0, 0);
			pnlBody.Name = "pnlBody";
			pnlBody.Size = new Size(835, 111);
			pnlBody.TabIndex = 1;
			// 
			// panel_Display
			// 
			panel_Display.BackColor = Color.White;
			panel_Display.Dock = DockStyle.Fill;
			panel_Display.Location = new Point(106, 0);
			panel_Display.Name = "panel_Display";
			panel_Display.Size = new Size(692, 111);
			panel_Display.TabIndex = 19;
			// 
			// panel_Drum
			// 
			panel_Drum.Controls.Add(drumBox);
			panel_Drum.Dock = DockStyle.Left;
			panel_Drum.Location = new Point(49, 0);
			panel_Drum.Name = "panel_Drum";
			panel_Drum.Padding = new Padding(0, 0, 2, 0);
			panel_Drum.Size = new Size(57, 111);
			panel_Drum.TabIndex = 18;
			// 
			// panel_Control
			// 
			panel_Control.BackColor = Color.White;
			panel_Control.Controls.Add(btnClose);
			panel_Control.Controls.Add(btnAlwaysOnTop);
			panel_Control.Controls.Add(btnMinimize);
			panel_Control.Cursor = Cursors.SizeAll;
			panel_Control.Dock = DockStyle.Right;
			panel_Control.ForeColor = Color.White;
			panel_Control.Location = new Point(798, 0);
			panel_Control.Name = "panel_Control";
			panel_Control.Size = new Size(37, 111);
			panel_Control.TabIndex = 16;
			panel_Control.MouseMove += Control_MouseMove;
			panel_Control.MouseDown += Control_MouseDown;
			panel_Control.MouseUp += Control_MouseUp;
			// 
			// btnClose
			// 
			btnClose.Cursor = Cursors.Arrow;
			btnClose.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
			btnClose.ForeColor = Color.Black;
			btnClose.Location = new Point(21, 0);
			btnClose.Name = "btnClose";
			btnClose.Size = new Size(16, 16);
			btnClose.TabIndex = 9;
			btnClose.Text = "X";
			btnClose.Click += BtnClose_Click;
			// 
			// btnAlwaysOnTop
			// 
			btnAlwaysOnTop.BackColor = Color.LightGray;
			btnAlwaysOnTop.Dock = DockStyle.Bottom;
			btnAlwaysOnTop.FlatStyle = FlatStyle.Popup;
			btnAlwaysOnTop.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
			btnAlwaysOnTop.ForeColor = Color.Black;
			btnAlwaysOnTop.Location = new Point(0, 90);
			btnAlwaysOnTop.Name = "btnAlwaysOnTop";
			btnAlwaysOnTop.Size = new Size(37, 21);
			btnAlwaysOnTop.TabIndex = 8;
			btnAlwaysOnTop.Text = "TOP?";
			btnAlwaysOnTop.TextAlign = ContentAlignment.TopCenter;
			btnAlwaysOnTop.UseVisualStyleBackColor = false;
			btnAlwaysOnTop.Click += BtnAlwaysOnTop_Click;
			// 
			// btnMinimize
			// 
			btnMinimize.BackColor = Color.White;
			btnMinimize.Cursor = Cursors.Arrow;
			btnMinimize.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
			btnMinimize.ForeColor = Color.Black;
			btnMinimize.Location = new Point(5, 0);
			btnMinimize.Name = "btnMinimize";
			btnMinimize.Size = new Size(16, 16);
			btnMinimize.TabIndex = 7;
			btnMinimize.Text = "-";
			btnMinimize.UseVisualStyleBackColor = false;
			btnMinimize.Click += BtnMinimize_Click;
			// 
			// panel_ControlLeft
			// 
			panel_ControlLeft.BackColor = Color.White;
			panel_ControlLeft.Controls.Add(img_NemTicker);
			panel_ControlLeft.Cursor = Cursors.SizeAll;
			panel_ControlLeft.Dock = DockStyle.Left;
			panel_ControlLeft.ForeColor = Color.White;
			panel_ControlLeft.Location = new Point(0, 0);
			panel_ControlLeft.Name = "panel_ControlLeft";
			panel_ControlLeft.Size = new Size(49, 111);
			panel_ControlLeft.TabIndex = 17;
			panel_ControlLeft.Visible = false;
			panel_ControlLeft.MouseMove += Control_MouseMove;
			panel_ControlLeft.MouseDown += Control_MouseDown;
			panel_ControlLeft.MouseUp += ControlLeft_MouseUp;
			// 
			// img_NemTicker
			// 
			img_NemTicker.Dock = DockStyle.Fill;
			img_NemTicker.Image = (Image)resources.GetObject("img_NemTicker.Image");
			img_NemTicker.Location = new Point(0, 0);
			img_NemTicker.Name = "img_NemTicker";
			img_NemTicker.Size = new Size(49, 111);
			img_NemTicker.SizeMode = PictureBoxSizeMode.CenterImage;
			img_NemTicker.TabIndex = 0;
			img_NemTicker.TabStop = false;
			img_NemTicker.MouseMove += Control_MouseMove;
			img_NemTicker.MouseDown += Control_MouseDown;
			img_NemTicker.MouseUp += ControlLeft_MouseUp;
			// 
			// lblVersionInfo
			// 
			lblVersionInfo.Dock = DockStyle.Fill;
			lblVersionInfo.Location = new Point(0, 0);
			lblVersionInfo.Name = "lblLicenceAndVersionInfo";
			lblVersionInfo.Size = new Size(587, 18);
			lblVersionInfo.TabIndex = 1;
			lblVersionInfo.Text = "Version and Licence Information";
			lblVersionInfo.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// NEMTickerForm
			// 
			AutoScaleBaseSize = new Size(5, 13);
			BackColor = Color.White;
			ClientSize = new Size(835, 129);
			ControlBox = false;
			Controls.Add(pnlBody);
			Controls.Add(pnlBottomInformation);
			Icon = (Icon)resources.GetObject("$this.Icon");
			MaximizeBox = false;
			MinimizeBox = false;
			MinimumSize = new Size(510, 50);
			Name = "NEMTickerForm";
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			Load += NEMTickerForm_Load;
			Closing += NEMTickerForm_Closing;
			Resize += NEMTickerForm_Resize;
			pnlBottomInformation.ResumeLayout(false);
			pnlBody.ResumeLayout(false);
			panel_Drum.ResumeLayout(false);
			panel_Control.ResumeLayout(false);
			panel_ControlLeft.ResumeLayout(false);
			((ISupportInitialize)img_NemTicker).EndInit();
			ResumeLayout(false);
		}

		#endregion

		#region Properties

		/// <summary>
		///   The name of the configuration loaded for the current screen
		/// </summary>
		public string CurrentDisplayName
		{
			get { return _currentDisplayName; }
			set { _currentDisplayName = value; }
		}

		/// <summary>
		///   The text set on screen
		/// </summary>
		public string InfoServerDatabaseConnection
		{
			// Write-only; the label always shows the value after a "Database Connection: " prefix.
			set { lblDatabaseConn.Text = string.Format("Database Connection: {0}", value); }
		}

		/// <summary>
		///   The text set on screen
		/// </summary>
		public string VersionInformationString
		{
			get { return lblVersionInfo.Text; }
			set { lblVersionInfo.Text = value; }
		}

		/// <summary>
		///   Get/Set if the form should stay on top of others
		/// </summary>
		private bool AlwaysOnTop
		{
			// Keeps the TOP button text, colour and tooltip in step with TopMost, so changes
			// through this property update the button too.
			get { return TopMost; }
			set
			{
				if (value)
				{
					TopMost = true;
					btnAlwaysOnTop.Text = "TOP!";
					toolTip1.SetToolTip(btnAlwaysOnTop, "Make Window Not Always On Top");
					btnAlwaysOnTop.BackColor = Color.LightBlue;
				}
				else
				{
					TopMost = false;
					btnAlwaysOnTop.Text = "TOP?";
					toolTip1.SetToolTip(btnAlwaysOnTop, "Make Window Always On Top");
					btnAlwaysOnTop.BackColor = Color.LightGray;
				}
			}
		}

		/// <summary>
		/// Maps Opacity to a whole percentage: 0.85 reads as 85, and setting 50 gives 0.5.
		/// </summary>
		public int Transparency
		{
			get { return (int)(Opacity * 100.0); }
			set { Opacity = value / 100.0; }
		}

		/// <summary>
		///   Gets the DataAccess config file from the licence server and merges it to ensure it's current.
		///   <para />
		///   Copies that config to the local application data directory.
		/// </summary>
		/// <param name="dialogOwner"></param>
		/// <returns>The path to the xml file</returns>
		private static string GetDataAccessConfig(IWin32Window dialogOwner)
		{
			// Load existing file
			AppDataConfig existing = null;
			// Spaces are removed so that, for example, a product called "My App" uses
			// "MyApp_DataAccess.config.xml".
			var productName = Application.ProductName;
			productName = productName.Replace(" ", string.Empty);
			string localdaConfigFile = Path.Combine(AssemblyHelpers.GetCommonApplicationDataDirectory(),
				string.Format("{0}_{1}", productName, DA_CONFIG_FILENAME));
			// A read failure is only logged; existing stays non-null with whatever was read and
			// still goes to the currency check.
			if (File.Exists(localdaConfigFile))
			{
				existing = new AppDataConfig();
				try
				{
					existing.ReadXml(localdaConfigFile, XmlReadMode.IgnoreSchema);
				}
				catch (Exception exception)
				{
					_logger.Warning(exception, "Failed to load existing DataAccessConfig from {File}", localdaConfigFile);
				}
			}

			// Check if config needs updating
			DataSet serverdaConfig = null;
			// The server is only contacted when there is no local file or the local copy is not
			// current for this licence; otherwise the existing path is returned unchanged.
			if (existing == null
				|| !ConfigurationManager.IsConfigCurrent(DA_CONFIG_ID, existing, Licence()))
			{
				// Need to update it
				serverdaConfig = ConfigurationManager.GetConfig(DA_CONFIG_ID, true, dialogOwner, Licence());
				if (serverdaConfig != null)
				{
					// Merge with the local data
					var merge = new AppDataConfig();
					// The server DataSet is merged into a fresh typed AppDataConfig so the written
					// file carries that schema.
					merge.Merge(serverdaConfig);

					// Always save to local file
					Directory.CreateDirectory(Path.GetDirectoryName(localdaConfigFile));
					// The directory is created first because WriteXml does not create missing
					// folders.
					merge.WriteXml(localdaConfigFile, XmlWriteMode.WriteSchema);
				}
				else
				{
					// Null tells Main the configuration could not be fetched, and Main then
					// reports the error and exits.
					return null;
				}
			}

			// Returned both when the local file was current and when it was just rewritten from
			// the server.
			return localdaConfigFile;
		}

		#endregion

		#region Form Handling and Control functions

		protected override void WndProc(ref Message m)
		{
			// Only WM_SIZING is changed; every message, this one included, still goes on to the
			// base handler.
			if (m.Msg == WM_SIZING)
			{
				var rc = new RECT();
				// lParam points to the proposed drag rectangle in screen coordinates; it is copied
				// into a RECT, adjusted and written back.
				rc = (RECT)Marshal.PtrToStructure(m.LParam, rc.GetType());
				var pos = new Point();
				GetCursorPos(ref pos);
				// The working area comes from the screen under the cursor, so on a multi-monitor
				// desktop the edges snap to the monitor being dragged on.
				_workingAreaRect = Screen.FromPoint(pos).WorkingArea;
				// Only the edges being dragged are snapped; corner cases test both of their edges
				// against the working area.
				switch (m.WParam.ToInt32())
				{
					case WMSZ_LEFT:
						{
							rc.left = TestSnap(rc.left, _workingAreaRect.Left);
							break;
						}
					case WMSZ_RIGHT:
						{
							rc.right = TestSnap(rc.right, _workingAreaRect.Right);
							break;
						}
					case WMSZ_TOP:
						{
							rc.top = TestSnap(rc.top, _workingAreaRect.Top);
							break;
						}
					case WMSZ_BOTTOM:
						{
							rc.bottom = TestSnap(rc.bottom, _workingAreaRect.Bottom);
							break;
						}
					case WMSZ_TOPLEFT:
						{
							rc.top = TestSnap(rc.top, _workingAreaRect.Top);
							rc.left = TestSnap(rc.left, _workingAreaRect.Left);
							break;
						}
					case WMSZ_TOPRIGHT:
						{
							rc.top = TestSnap(rc.top, _workingAreaRect.Top);
							rc.right = TestSnap(rc.right, _workingAreaRect.Right);
							break;
						}
					case WMSZ_BOTTOMLEFT:
						{
							rc.bottom = TestSnap(rc.bottom, _workingAreaRect.Bottom);
							rc.left = TestSnap(rc.left, _workingAreaRect.Left);
							break;
						}
					case WMSZ_BOTTOMRIGHT:
						{
							rc.bottom = TestSnap(rc.bottom, _workingAreaRect.Bottom);
							rc.right = TestSnap(rc.right, _workingAreaRect.Right);
							break;
						}
				}

				// Writing back into lParam before base.WndProc makes Windows use the snapped
				// rectangle.
				Marshal.StructureToPtr(rc, m.LParam, true);
			}
			base.WndProc(ref m);
		}

		/// <summary>
		///   If the form is within SNAP_SENSITIVITY pixels of the screen edge, "snap" to the edge.
		/// </summary>
		/// <param name="pos">position to snap</param>
		/// <param name="bound">the bound to snap on</param>
		/// <returns>end position after test for snap</returns>
		private int TestSnap(int pos, int bound)
		{
			// The test is inclusive: with a bound of 1920, positions 1905 through 1935 all return
			// 1920.
			if (Math.Abs(pos - bound) <= SNAP_SENSITIVITY)
			{
				return bound;
			}
			return pos;
		}

		/// <summary>
		/// Walks the owner chain until GetWindow returns zero and returns the last non-zero handle;
		/// a window with no owner returns its own handle.
		/// </summary>
		private IntPtr GetTopLevelOwner(Control c)
		{
			IntPtr hwndPrevious = c.Handle;
			IntPtr hwndCurr = c.Handle;

			while (hwndCurr != (IntPtr)0)
			{
				hwndCurr = GetWindow(hwndCurr, GW_OWNER);
				if (hwndCurr != (IntPtr)0)
				{
					hwndPrevious = hwndCurr;
				}
			}

			return hwndPrevious;
		}

		private void DisplayConfig(string configID)
		{
			// A name that is not in the current configuration leaves CurrentDisplayName and the
			// shown display unchanged.
			NEMTickerConfig.DisplayConfigFilesRow filesRow = _Config.DisplayConfigFiles.FindByDisplayName(configID);
			if (filesRow != null)
			{
				CurrentDisplayName = configID;
				LoadDisplay(GetFilePath(filesRow.FilePath));
			}
		}

		private void LoadDisplay(string path)
		{
			// If the plugin file is missing or reads as null, the current display stays on screen.
			DisplayPluginConfig dispConfig = ReadDisplayPluginConfig(path);

			if (dispConfig != null)
			{
				try
				{
					SuspendLayout();

					// The old plugin control is removed from the panel and disposed before the new
					// one is added, so only one display lives in panel_Display.
					if (_displayInterface != null)
					{
						if (panel_Display.Controls.Contains(_displayInterface))
						{
							panel_Display.Controls.Remove(_displayInterface);
						}

						_displayInterface.Dispose();
					}

					_displayInterface = new DisplayPlugin_Interface(dispConfig);
					panel_Display.Controls.Add(_displayInterface);
					_displayInterface.Dock = DockStyle.Fill;
				}
				finally
				{
					ResumeLayout();
				}
			}
		}

		/// <summary>
		///   Tries to get the single instance of the configuration file from a set of locations
		///   (See code).
		///   <para />
		///   If the <paramref name="path" /> is rooted, returns it unchanged.
		/// </summary>
		/// <param name="path">Path to translate</param>
		/// <returns>A full path</returns>
		private string GetFilePath(string path)
		{
			string retPath;

			// rooted
			if (Path.IsPathRooted(path))
			{
				retPath = path;
			}
			else
			{
				// user roaming application data directory
				retPath = Path.Combine(AssemblyHelpers.GetUserRoamingApplicationDataDirectory(), "Config", path);
				if (!File.Exists(retPath))
				{
					// user local application data directory
					retPath = Path.Combine(AssemblyHelpers.GetUserLocalApplicationDataDirectory(), "Config", path);
					if (!File.Exists(retPath))
					{
						// common application data directory
						retPath = Path.Combine(AssemblyHelpers.GetCommonApplicationDataDirectory(), "Config", path);
						// Roaming, local and common data folders are tried in that order; the
						// installation folder path is returned last even when no file exists
						// there.
						if (!File.Exists(retPath))
						{
							// installation directory
							retPath = Path.Combine(Application.StartupPath, "Config", path);
						}
					}
				}
			}

			return retPath;
		}

		private DisplayPluginConfig ReadDisplayPluginConfig(string path)
		{
			// Returns null when the file does not exist; after a read exception it returns the
			// partly filled object, having logged the row errors of each table.
			DisplayPluginConfig dispConfig = null;
			if (File.Exists(path))
			{
				try
				{
					dispConfig = new DisplayPluginConfig();
					dispConfig.ReadXml(path);
				}
				catch (Exception e)
				{
					_logger.Error(e, "Exception loading DisplayPluginConfig from {File}", path);
					// Row errors are gathered per table so constraint failures in the XML can be
					// traced in the log.
					foreach (DataTable table in dispConfig.Tables)
					{
						if (table.HasErrors)
						{
							DataRow[] errors = table.GetErrors();
							string message = string.Join(Environment.NewLine, errors.Select(r => r.RowError));
							_logger.Warning("Constraint Exception in {Table}: {Errors}", table.TableName, message);
						}
					}
				}
			}
			return dispConfig;
		}

		/// <summary>
		///   Save settings if they have changed.
		///   <para />
		///   Note: This method only updates the settings data, DO NOT WRITE IT TO DISK!
		/// </summary>
		/// <param name="SettingName">The setting that has changed</param>
		/// <param name="settingValue">The new setting value</param>
		private void SaveSetting(string SettingName, string settingValue)
		{
			// Adds a row for a name it has not seen, so Closing can save settings that were absent
			// from the loaded file.
			NEMTickerConfig.SettingsRow settingRow = _SettingsConfig.Settings.FindByName(SettingName);
			if (settingRow == null)
			{
				settingRow = _SettingsConfig.Settings.NewSettingsRow();
				settingRow.Name = SettingName;
				_SettingsConfig.Settings.AddSettingsRow(settingRow);
			}
			settingRow.Value = settingValue;
		}

		private string GetSetting(string SettingName)
		{
			// An absent setting reads as an empty string, which Load takes to mean "keep the
			// current value".
			NEMTickerConfig.SettingsRow settingRow = _SettingsConfig.Settings.FindByName(SettingName);

			if (settingRow == null)
			{
				return string.Empty;
			}
			return settingRow.Value;
		}

		private static bool IsRunningInstance()
		{
			try
			{
				// Another process counts only when it has the same process name and the same
				// executable path, so a copy started from another folder is not matched.
				var current = Process.GetCurrentProcess();
				Process[] processesByName = Process.GetProcessesByName(current.ProcessName);
				return processesByName.Any(process => process.Id != current.Id && process.MainModule.FileName == current.MainModule.FileName);
			}
			catch (Exception exception)
			{
				// Any failure, such as being unable to read another process's main module, is
				// logged and treated as no other instance.
				_logger.Warning(exception, "Could not check for other running instances");
			}
			return false;
		}

		/// <summary>
		///   Load a configuration file specified for the mode
		/// </summary>
		/// <param name="mode">the mode of the application (Minimal or Standard)</param>
		/// <exception cref="NotSupportedException">for unsupported mode</exception>
		private void LoadConfigurationFile(NEMTickerMode mode)
		{
			string filename;
			// The file name comes from the _TickerMode field; callers set that field before
			// calling.
			switch (_TickerMode)
			{
				case NEMTickerMode.Standard:
					filename = STANDARD_CONFIG_FILENAME;
					break;

				case NEMTickerMode.Minimal:
					filename = MINIMAL_CONFIG_FILENAME;
					break;

				default:
					throw new NotSupportedException(string.Format("The NEMTickerMode {0} is not supported.", mode.ToString()));
			}

			// Resolved through GetFilePath, so a per-user copy overrides the common and installed
			// ones.
			var fileName = GetFilePath(filename);
			if (File.Exists(fileName))
			{
				try
				{
					// _Config is replaced only when the file exists; a missing file keeps the
					// previous configuration.
					_Config = new NEMTickerConfig();
					_Config.ReadXml(fileName);
				}
				catch (Exception exception)
				{
					_logger.Error(exception, "Exception loading config from {File}", fileName);
				}
			}
		}

		/// <summary>
		///   Save the window settings and release the display when the form closes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NEMTickerForm_Closing(object sender, CancelEventArgs e)
		{
			_logger.Information("Main form closing");
			// Clears the big icon set on the top-level owner during Load.
			SendMessage(GetTopLevelOwner(this), WM_SETICON, ICON_BIG, new IntPtr(0)); // Remove Icon from Stack

			// Save Settings
			SaveSetting("Left", Left.ToString());
			SaveSetting("Top", Top.ToString());
			SaveSetting("Width", Width.ToString());
			SaveSetting("Height", Height.ToString());
			SaveSetting("Opacity", Opacity.ToString());
			SaveSetting("Display", CurrentDisplayName);
			SaveSetting("TopMost", TopMost.ToString());

			// UserAppDataPath ends in a version folder; using its parent keeps one settings file
			// across program versions.
			string configPath = Path.Combine(Directory.GetParent(Application.UserAppDataPath).FullName, CONFIGFILENAME);
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(configPath));
				_SettingsConfig.WriteXml(configPath);
			}
			catch (Exception exception)
			{
				_logger.Error(exception, "Failed to save settings");
			}

			// AppData is shut down before the display plugin is disposed.
			AppData.Shutdown();

			// Same removal and disposal as in LoadDisplay, so the plugin is released even though
			// the form is closing.
			if (_displayInterface != null)
			{
				if (panel_Display.Controls.Contains(_displayInterface))
				{
					panel_Display.Controls.Remove(_displayInterface);
				}

				_displayInterface.Dispose();
			}
		}

		/// <summary>
		///   Form Load - Open the form and restore the settings and the selected display.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NEMTickerForm_Load(object sender, EventArgs e)
		{
			// The form shows no system caption; its icon is set on the top-level owner window
			// instead.
			SendMessage(GetTopLevelOwner(this), WM_SETICON, ICON_BIG, Icon.Handle);

			// The mode configuration loads before the saved settings, so the display list exists
			// before the saved display name is checked.
			LoadConfigurationFile(_TickerMode);

			// Load Settings
			string configPath = Path.Combine(Directory.GetParent(Application.UserAppDataPath).FullName, CONFIGFILENAME);
			// A missing or unreadable settings file leaves every window value at its designer
			// default.
			if (File.Exists(configPath))
			{
				try
				{
					_SettingsConfig.ReadXml(configPath);
				}
				catch (Exception exception)
				{
					_logger.Error(exception, "Exception loading settings from {File}", configPath);
				}
			}

			// Values written by Closing with ToString are read back with Parse, both using the
			// current culture; assigning Width or Height can raise Resize and switch the mode.
			Left = (GetSetting("Left") == string.Empty) ? Left : int.Parse(GetSetting("Left"));
			Top = (GetSetting("Top") == string.Empty) ? Top : int.Parse(GetSetting("Top"));
			Width = (GetSetting("Width") == string.Empty) ? Width : int.Parse(GetSetting("Width"));
			Height = (GetSetting("Height") == string.Empty) ? Height : int.Parse(GetSetting("Height"));
			Opacity = (GetSetting("Opacity") == string.Empty) ? Opacity : double.Parse(GetSetting("Opacity"));
			AlwaysOnTop = (GetSetting("TopMost") == string.Empty) ? TopMost : bool.Parse(GetSetting("TopMost"));

			// Check window size and if too small, set to Minimal configuration.
			if (Height <= MINIMAL_SWITCH_HEIGHT)
			{
				// Only the field changes here; the Minimal display list is loaded later, when
				// Resize sees the mode change.
				_TickerMode = NEMTickerMode.Minimal;
			}

			// An empty Display setting, whether missing or saved as such, means no display has
			// been chosen yet; so does a saved display that the config no longer has.
			CurrentDisplayName = GetSetting("Display");
			if (_Config.DisplayConfigFiles.FindByDisplayName(CurrentDisplayName) == null)
			{
				CurrentDisplayName = string.Empty;
			}

			// Every configured display is added to the drum. A name that matches the saved display
			// is selected and loaded. When no display was chosen, the first row is selected and
			// loaded, which makes it the current display.
			foreach (NEMTickerConfig.DisplayConfigFilesRow configFile in _Config.DisplayConfigFiles)
			{
				DrumBoxItem item = drumBox.AddItem(configFile.DisplayName);
				if (configFile.DisplayName == CurrentDisplayName)
				{
					drumBox.SelectedItem = item;
					DisplayConfig(CurrentDisplayName);
				}
				if (CurrentDisplayName == string.Empty)
				{
					drumBox.SelectedItem = item;
					DisplayConfig(configFile.DisplayName);
				}
			}

			// The handler is attached after the drum is filled, so the selections made in the loop
			// do not reach DrumBox_SelectedItemChanged.
			drumBox.SelectedItemChanged += DrumBox_SelectedItemChanged;

			MouseWheel += NEMTickerForm_MouseWheel;

			// Data sources added later are hooked by DataAccessManager_DataSourcesChanged; the
			// ones present now are hooked in the loop below.
			DataAccessManager.DataSourcesChanged += DataAccessManager_DataSourcesChanged;

			foreach (KeyValuePair<string, DataSource> dsItem in DataAccessManager.DataSources)
			{
				DataSource ds = dsItem.Value;
				// Any data source whose name contains "InfoServer" drives the connection label,
				// both now and whenever its active connection string changes.
				if (ds.Name.IndexOf("InfoServer") >= 0)
				{
					ds.ActiveDBTypeConnStringChanged += NEMTickerForm_ActiveDBTypeConnStringChanged;
					InfoServerDatabaseConnection = ds.ActiveDatabaseType.ActiveConnString.ID;
				}
			}

			// Display the menu when rightclick in the context menu of application in tasktray
			notifyIcon_Taskbar.ContextMenu = settingsContextMenu;

			// Show runs only once Main has set loaded, which happens just before Application.Run.
			Activate();
			if (loaded)
			{
				Show();
			}

			BringToFront();
		}

		private void NEMTickerForm_MouseWheel(object sender, MouseEventArgs e)
		{
			// Call the drumbox_mousewheel so we can scroll forward & backwards thru
			// the drumbox with the scollwheel
			drumBox.DrumBox_MouseWheel(sender, e);
		}

		/// <summary>
		///   Form has been resized. Perform a redraw to show the minimal screen size if necessary.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NEMTickerForm_Resize(object sender, EventArgs e)
		{
			// Check window size and if too small, set to Minimal configuration.
			if (Height <= MINIMAL_SWITCH_HEIGHT)
			{
				// The bottom strip is hidden whenever the window is 120 pixels high or less, and
				// shown otherwise.
				pnlBottomInformation.Visible = false;
				if (_TickerMode != NEMTickerMode.Minimal)
				{
					_TickerMode = NEMTickerMode.Minimal;
					// The configuration is reloaded only when the mode actually changes, and the
					// same display name is then looked up in the new mode's list.
					LoadConfigurationFile(_TickerMode);
					DisplayConfig(CurrentDisplayName);
				}
			}
			else
			{
				pnlBottomInformation.Visible = true;
				if (_TickerMode != NEMTickerMode.Standard)
				{
					_TickerMode = NEMTickerMode.Standard;
					LoadConfigurationFile(_TickerMode);
					DisplayConfig(CurrentDisplayName);
				}
			}

			// Check window width and if too small, set to Minimal control panel.
			if (Width <= MINIMAL_SWITCH_WIDTH)
			{
				// At a width of 1024 or less the logo panel is hidden to leave room for the
				// display.
				panel_ControlLeft.Visible = false;
			}
			else
			{
				panel_ControlLeft.Visible = true;
			}
		}

		/// <summary>
		///   Remembers where the mouse was pressed so the form can be dragged
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Control_MouseDown(object sender, MouseEventArgs e)
		{
			// Coordinates are relative to the pressed control, so the offset stays valid while the
			// form moves under the mouse.
			_formX = e.X;
			_formY = e.Y;
		}

		private void Control_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				// The working area is taken from the screen that currently holds the form.
				_workingAreaRect = Screen.FromControl(this).WorkingArea;
				// The form moves by the mouse's change from the pressed point: Left 100, press at
				// X 10, mouse now at X 25 gives 115.
				int newX = Left + (e.X - _formX);
				int newY = Top + (e.Y - _formY);
				int width = Width;
				int height = Height;
				// The top edge snaps within 15 pixels either side of the working-area top;
				// otherwise the bottom edge is tried.
				if (newY >= _workingAreaRect.Top - SNAP_SENSITIVITY && newY <= _workingAreaRect.Top + SNAP_SENSITIVITY)
				{
					this.Top = _workingAreaRect.Top;
				}
				else if (newY + height > _workingAreaRect.Bottom - SNAP_SENSITIVITY && newY + height < _workingAreaRect.Bottom + SNAP_SENSITIVITY)
				{
					// Bottom snap example: working-area bottom 1040, height 129, newY 905 gives a
					// bottom of 1034, inside the 1025 to 1055 band, so Top becomes 911.
					this.Top = _workingAreaRect.Bottom - height;
				}
				else
				{
					this.Top = newY;
				}
				if (newX >= _workingAreaRect.Left - SNAP_SENSITIVITY && newX <= _workingAreaRect.Left + SNAP_SENSITIVITY)
				{
					this.Left = _workingAreaRect.Left;
				}
				else if (newX + width > _workingAreaRect.Right - SNAP_SENSITIVITY && newX + width < _workingAreaRect.Right + SNAP_SENSITIVITY)
				{
					this.Left = _workingAreaRect.Right - width;
				}
				else
				{
					this.Left = newX;
				}
			}
		}

		/// <summary>
		///   Right click open the settings menu
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Control_MouseUp(object sender, MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Right)
			{
				settingsContextMenu.Show(panel_Control, new Point(e.X, e.Y));
			}
		}

		private void ControlLeft_MouseUp(object sender, MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Right)
			{
				settingsContextMenu.Show(panel_ControlLeft, new Point(e.X, e.Y));
			}
		}

		/// <summary>
		///   Turn AlwaysontTop on or off.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnAlwaysOnTop_Click(object sender, EventArgs e)
		{
			// Goes through the AlwaysOnTop property so the button's look changes with TopMost.
			AlwaysOnTop = !AlwaysOnTop;
		}

		/// <summary>
		///   Hide the form
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnMinimize_Click(object sender, EventArgs e)
		{
			// The form is only hidden; clicking the tray icon shows it again.
			Hide();
		}

		private void BtnClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		#endregion

		#region Menu Item Handling

		/// <summary>
		///   Exit the application and clean up.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuItem_Exit_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void MenuItem_Logs_Click(object sender, EventArgs e)
		{
			// Opens the logs folder with the shell's default handler for a directory.
			Process.Start(Logging.GetLogsDirectory());
		}

		/// <summary>
		///   Open the options screen for the ticker
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuItem_Options_Click(object sender, EventArgs e)
		{
			// The display to edit is the one currently named in CurrentDisplayName under the
			// active mode's configuration.
			NEMTickerConfig.DisplayConfigFilesRow dispFilesRow = _Config.DisplayConfigFiles.FindByDisplayName(CurrentDisplayName);
			// With no display shown, as when the config has none, there are no scales to edit.
			if (dispFilesRow == null || _displayInterface == null)
			{
				return;
			}
			DisplayPluginConfig disp = ReadDisplayPluginConfig(GetFilePath(dispFilesRow.FilePath));
			var so = new OptionsForm(this, disp);
			// The scale table is built from the live plugin's colour scales, so the dialog starts
			// from the values on screen rather than those in the file.
			List<Plugins.Display.Tuple<ColourScale, SettingsInfo>> infoPairs = _displayInterface.ColourScalesAndInfo;
			var scale = new DisplayPluginConfig.ScaleDataTable();
			foreach (Plugins.Display.Tuple<ColourScale, SettingsInfo> infoPair in infoPairs)
			{
				DisplayPluginConfig.ScaleRow scaleRow = scale.NewScaleRow();
				scaleRow.Alpha = infoPair.First.Alpha;
				scaleRow.Start = infoPair.First.Min;
				scaleRow.End = infoPair.First.Max;
				scaleRow.Name = infoPair.First.Name;
				scaleRow.Id = infoPair.First.ID;
				scale.AddScaleRow(scaleRow);
			}
			so.SetScales(scale);

			// Opacity is stored before the dialog so it can be put back when the dialog is
			// cancelled.
			double previousOpacity = Opacity;
			so.TopMost = TopMost;
			if (so.ShowDialog(this) == DialogResult.OK)
			{
				// Rows are read from the same table object handed to SetScales, and only Start and
				// End are copied back, matched by scale Id.
				if (so.Config.HasChanges())
				{
					foreach (DisplayPluginConfig.ScaleRow row in scale)
					{
						// A scale row whose Id has no live colour scale is skipped.
						Plugins.Display.Tuple<ColourScale, SettingsInfo> current = infoPairs.FirstOrDefault(i => i.First.ID == row.Id);
						if (current != null)
						{
							current.First.Min = row.Start;
							current.First.Max = row.End;
						}
					}
					DisplayPlugin_Interface.SaveColourScales(infoPairs);
				}
				TopMost = so.TopMost;
			}
			else
			{
				Opacity = previousOpacity;
				TopMost = TopMost;
			}
			so.Dispose();
		}

		public static string ProxySettingsFile
		{
			// Same path that Migrate fills and InitHttpEngine reads at startup.
			get { return Path.Combine(AssemblyHelpers.GetCommonApplicationDataDirectory(), "proxy.xml"); }
		}

		/// <summary>
		///   Shows the standard http proxy setting form and saves any modifications.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuItem_InternetSettings_Click(object sender, EventArgs e)
		{
			string settingsFile = ProxySettingsFile;
			try
			{
				// Reloading the saved file first makes the dialog open with the stored proxy
				// values; a read failure is logged and the dialog still opens.
				if (File.Exists(settingsFile))
				{
					string serialisedSettings = HttpEngine.ReadSettingsFromFile(settingsFile);
					HttpEngine.DeserializeSettings(serialisedSettings);
				}
			}
			catch (Exception exception)
			{
				_logger.Error(exception, "Exception caught");
			}

			// The settings file is written only when the user accepts the dialog.
			if (HttpEngine.ShowSettingsDialog(this) == DialogResult.OK)
			{
				HttpEngine.WriteSettingsFile(settingsFile);
			}
		}

		/// <summary>
		///   Show a dialog with options for the connection to the database.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuItem_DatabaseOptions_Click(object sender, EventArgs e)
		{
			bool prevState = TopMost;
			// TopMost is switched off while the modal dialog is shown and restored afterwards, so
			// the ticker cannot cover it.
			TopMost = false;
			if (fr == null)
			{
				fr = new DataAccessManagerOptions();
			}
			fr.Prepare();
			fr.ShowDialog();
			TopMost = prevState;
		}

		internal static Func<ILicence> Licence
		{
			// Licence() invokes this delegate, so it must be set, as Main does, before
			// GetDataAccessConfig or any other caller runs.
			get { return licence; }
			set
			{
				// The same delegate is given to DisplayPlugin, so the plugins and the form read
				// one licence.
				licence = value;
				DisplayPlugin.Licence = value;
			}
		}

		/// <summary>
		///   Shows the current licence details.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuItem_LicenceSettings_Click(object sender, EventArgs e)
		{
			// Uses the runner created in Main; the menu is reachable only after that assignment.
			var licenceSettings = new LicenceSettings(_licenceRunner.LicenceManager);
			licenceSettings.ShowDialog(this);
		}

		#endregion

		#region Notification Icon function and events

		/// <summary>
		///   Click the systray icon to show the main form
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NotifyIcon_Taskbar_Click(object sender, EventArgs e)
		{
			// Same sequence as the end of Load: activate, show once loaded, bring to front.
			Activate();
			if (loaded)
			{
				Show();
			}

			BringToFront();
		}

		#endregion

		private void DrumBox_SelectedItemChanged(DrumBoxItem e)
		{
			// The drum item's text is the display name, which DisplayConfig looks up in the
			// current configuration.
			DisplayConfig(e.Text);
		}

		private void NEMTickerForm_ActiveDBTypeConnStringChanged(object sender, ConnectionStringEventArgs e)
		{
			// Keeps the status label in step with the InfoServer source's active connection.
			InfoServerDatabaseConnection = e.ConnectionString.ID;
		}

		private void DataAccessManager_DataSourcesChanged(IDictionary<string, DataSource> e)
		{
			// New InfoServer sources are only subscribed; the label changes at their next
			// connection-string change.
			foreach (KeyValuePair<string, DataSource> dsItem in e)
			{
				if (dsItem.Value.Name.IndexOf("InfoServer") >= 0)
				{
					dsItem.Value.ActiveDBTypeConnStringChanged += NEMTickerForm_ActiveDBTypeConnStringChanged;
				}
			}
		}

		#region Main()

		[STAThread]
		private static void Main()
		{
			// Logging is set up first so that every later step, including the single-instance
			// check, can log.
			IDisposable cleaner = Logging.SetupLogging(Application.ProductName, Application.ProductVersion, Settings.Default.CompressLogFiles);
			_logger = Log.ForContext<NEMTickerForm>();
			try
			{
				_logger.Information("Startup");

				// Take the AppSetting into account first
				var forceSingleInstanceSetting = System.Configuration.ConfigurationManager.AppSettings["ForceSingleInstance"];
				// A missing ForceSingleInstance setting means single instance; otherwise only
				// "true", in any letter case, turns it on.
				var shouldForceSingleInstance = forceSingleInstanceSetting == null || forceSingleInstanceSetting.ToLower(CultureInfo.InvariantCulture) == "true";
				if (shouldForceSingleInstance)
				{
					_logger.Information("Single instance enabled; checking for already running Instance.");

					if (IsRunningInstance())
					{
						_logger.Information("Another running instance found; process {ProcessId} will exit", Process.GetCurrentProcess().Id);
						return;
					}
				}

				_logger.Information("Initialising");

				// Migrate runs before InitHttpEngine so a moved proxy file is already in place
				// when the proxy settings are read.
				Migrate();
				InitHttpEngine(tickerForm);
				// The runner is stored on the form so the licence delegate and the Licence
				// Settings menu can reach its LicenceManager.
				var licenceRunner = tickerForm._licenceRunner = new LicenceRunner(tickerForm);
				try
				{
					// When the licence did not start, the inner finally still disposes the runner
					// and the outer finally disposes the form and logging.
					if (!LicenceRunner.Running)
					{
						_logger.Warning("Licence was not started. Exiting application.");
						return;
					}

					// The lambda reads the runner's licence on every call rather than capturing
					// one licence object.
					Licence = () => tickerForm._licenceRunner.LicenceManager.Licence;
					Logging.SessionLogger.AddLogFileHeader("Licenced Product", Licence().Product);

					var currentLicence = Licence();

					Thread.CurrentThread.Name = currentLicence.ProgramName + " " + currentLicence.ProgramVersion + " Main Thread";
					tickerForm.VersionInformationString = currentLicence.ProgramName + " v" + currentLicence.ProgramVersion;

					// Data access is initialised with the licence before the configuration is
					// fetched and loaded.
					DataAccessInitialisation.Init(tickerForm, Licence());
					// A null path means the server could not supply a configuration, so startup
					// stops after the message.
					string daConfigFileName = GetDataAccessConfig(tickerForm);
					if (daConfigFileName == null)
					{
						_logger.Error("Could not load configuration, please check your internet connection");
						MessageBox.Show(tickerForm, "Could not load configuration, please check your internet connection", "Configuration Error",
							MessageBoxButtons.OK, MessageBoxIcon.Hand);
						return;
					}
					try
					{
						// A failure here is shown in full but does not stop startup; the form
						// still runs.
						AppData.LoadSettings(new FileInfo(daConfigFileName));
					}
					catch (Exception exception)
					{
						_logger.Error(exception, "Could not load settings from {File}", daConfigFileName);
						MessageBox.Show(exception.ToString());
					}
					// Must be set before Application.Run so Load calls Show.
					tickerForm.loaded = true;
					Application.Run(tickerForm);
				}
				finally
				{
					// The runner is disposed whether the form ran, startup returned early or an
					// exception escaped.
					if (licenceRunner != null)
					{
						licenceRunner.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Exception caught");
				MessageBox.Show(tickerForm, "Could not application. See log file for details.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			finally
			{
				// Clean-up
				if (tickerForm != null)
				{
					// tickerForm is created by the static initialiser, so it is disposed on every
					// exit path, including the early single-instance return.
					tickerForm.Dispose();
				}

				_logger.Information("Finished");

				if (cleaner != null)
				{
					cleaner.Dispose();
				}
			}
		}

		private static void Migrate()
		{
			// Same location as ProxySettingsFile; migration is attempted only while that file does
			// not exist.
			string userLocalSettingsFile = Path.Combine(AssemblyHelpers.GetCommonApplicationDataDirectory(), "proxy.xml");
			if (!File.Exists(userLocalSettingsFile))
			{
				// Both older locations are sibling folders of the common application data
				// directory.
				string oldGrSettingsFile = Path.Combine(Directory.GetParent(AssemblyHelpers.GetCommonApplicationDataDirectory()).FullName, "Common", "proxy.xml");
				string oldSettingsFile = Path.Combine(Directory.GetParent(AssemblyHelpers.GetCommonApplicationDataDirectory()).FullName, "pelriTro", "proxy.xml");

				// When both older files exist, the one under "Common" is moved and the other is
				// left in place.
				if (File.Exists(oldGrSettingsFile) || File.Exists(oldSettingsFile))
				{
					_logger.Information("Migrating old settings");
					try
					{
						if (File.Exists(oldGrSettingsFile))
						{
							_logger.Information("Migrating old file {OriginalFile} to {NewFile}", oldGrSettingsFile, userLocalSettingsFile);
							File.Move(oldGrSettingsFile, userLocalSettingsFile);
						}
						else
						{
							_logger.Information("Migrating old file {OriginalFile} to {NewFile}", oldSettingsFile, userLocalSettingsFile);
							File.Move(oldSettingsFile, userLocalSettingsFile);
						}
					}
					catch (Exception ex)
					{
						_logger.Warning(ex, "Failed to rename file from {OriginalFile} to {NewFile}", oldGrSettingsFile, userLocalSettingsFile);
					}
				}
			}
		}

		/// <summary>
		///   We need to set up the HttpEngine to:
		///   <para />
		///   * load a settings file that contains any proxy configuration.
		///   <para />
		///   * test the connection to the licence and config web services
		///   <para />
		///   * prompt the user to fix the connection if there's an error.
		/// </summary>
		private static void InitHttpEngine(IWin32Window dialogOwner)
		{
			string settingsFile = ProxySettingsFile;

			// requiresSetting is raised by an unreadable proxy file or a failed connection test,
			// and either one prompts the user.
			bool exists = File.Exists(settingsFile);
			bool requiresSetting = false;

			if (exists)
			{
				try
				{
					_logger.Information("Loading Proxy settings from {File}", settingsFile);
					string serialisedSettings = HttpEngine.ReadSettingsFromFile(settingsFile);
					HttpEngine.DeserializeSettings(serialisedSettings);
				}
				catch (Exception exception)
				{
					_logger.Warning(exception, "Failed to read Proxy settings from {File}", settingsFile);
					requiresSetting = true;
				}
			}

			// The licence and configuration services are the addresses that must be reachable
			// before the licence runner and GetDataAccessConfig run.
			HttpEngine.TEST_URLS = new[] {LicenceManager.LicenceServiceUrl, LorneLix.Configuration.ConfigurationManager.ConfigurationServiceUrl};
			// A non-null result means the test failed.
			if (HttpEngine.TestHttpEngine(HttpEngine.TEST_URLS) != null)
			{
				requiresSetting = true;
			}

			// The dialog appears only when a problem was found, and the settings are written only
			// when the user accepts it.
			if (requiresSetting && HttpEngine.ShowSettingsDialog(dialogOwner) == DialogResult.OK)
			{
				_logger.Information("Saving Proxy settings to {File}", settingsFile);
				HttpEngine.WriteSettingsFile(settingsFile);
			}
		}

		#endregion
	}
}
