using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorneLix;
using LorneLix.Licence;
using lornelix.Data.DataAccess;
using lornelix.NEMTicker;

namespace NEMTicker.Tests
{
	/// <summary>
	///   A licence that a test makes itself; the program's licence stand-in never grants one.
	/// </summary>
	internal sealed class TestLicence : ILicence
	{
		public string Product => "NEMTicker";
		public string ProgramName => "NEMTicker";
		public string ProgramVersion => "1.0.0";
		public string RegisteredTo => "Test Registrant";
		public string LicenceName => "Test Licence";
		public Guid LicenceId => new Guid("6c1c3c34-52d4-4f0b-9d9f-0d6a3c3c1a11");
		public DateTime ExpiryDate => new DateTime(2030, 6, 30);
	}

	/// <summary>
	///   Starts the program behind the licence check, as Main does once it holds a licence.
	/// </summary>
	internal static class Program
	{
		public static readonly ILicence Licence = new TestLicence();

		static Program()
		{
			// Main's own window is disposed by Main alone; the tests make their own windows.
			typeof(NEMTickerForm).Get<NEMTickerForm>("tickerForm").Dispose();

			// The displays' config files, where GetFilePath looks first.
			string config = Path.Combine(AssemblyHelpers.GetUserRoamingApplicationDataDirectory(), "Config");
			Directory.CreateDirectory(config);
			foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config")))
			{
				File.Copy(file, Path.Combine(config, Path.GetFileName(file)), true);
			}
		}

		/// <summary>
		///   The session log files that a process of the program wrote.
		/// </summary>
		public static string[] SessionLogs(int processId)
		{
			return Directory.GetFiles(Logging.GetLogsDirectory(), "NEMTicker_*_" + processId + ".log");
		}

		public static string SettingsFile => Path.Combine(Directory.GetParent(Application.UserAppDataPath).FullName, "NEMTickerConfig.xml");

		/// <summary>
		///   Logger, licence and data access set up as Main does; then a new ticker window.
		/// </summary>
		/// <summary>
		///   Main's logger, which the program's steps write to.
		/// </summary>
		public static void SetUpLogger()
		{
			typeof(NEMTickerForm).Set("_logger", Serilog.Core.Logger.None);
		}

		public static void HoldLicence()
		{
			SetUpLogger();
			typeof(NEMTickerForm).Set("Licence", (Func<ILicence>)(() => Licence));
		}

		public static NEMTickerForm Start()
		{
			HoldLicence();
			DataAccessInitialisation.Init(null, Licence);
			AppData.LoadSettings(new FileInfo((string)typeof(NEMTickerForm).Call("GetDataAccessConfig", (IWin32Window)null)));
			var form = new NEMTickerForm();
			form.Set("loaded", true);
			return form;
		}
	}

	/// <summary>
	///   Answers the modal dialogs that open while it lives, in turn, as a user would.
	/// </summary>
	internal sealed class Dialogs : IDisposable
	{
		private readonly Queue<Action<Form>> _answers;
		private readonly HashSet<Form> _seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
		private readonly Timer _timer = new Timer {Interval = 50};
		private Exception _error;

		public Dialogs(params Action<Form>[] answers)
		{
			_answers = new Queue<Action<Form>>(answers);
			_timer.Tick += Answer;
			_timer.Start();
		}

		public List<string> Titles { get; } = new List<string>();

		public static void Press(Form dialog, string button)
		{
			dialog.Controls.OfType<Control>().SelectMany(c => new[] {c}.Concat(c.Controls.Cast<Control>())).OfType<Button>()
				.First(b => b.Text.Replace("&", string.Empty) == button).PerformClick();
		}

		private void Answer(object sender, EventArgs e)
		{
			Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal && !_seen.Contains(f));
			if (dialog != null && _answers.Count > 0)
			{
				_seen.Add(dialog);
				Titles.Add(dialog.Text);
				try
				{
					_answers.Dequeue()(dialog);
				}
				catch (Exception exception)
				{
					_error = _error ?? exception;
					dialog.Close();
				}
			}
		}

		/// <summary>
		///   Stops answering; a failure inside an answer fails the test here.
		/// </summary>
		public void Dispose()
		{
			_timer.Dispose();
			if (_error != null)
			{
				throw new Exception("A dialog's answer failed", _error);
			}
		}
	}
}
