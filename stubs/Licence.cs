// Stand-in for the maker's licence library and its licence service. The service cannot be had
// here, so this stand-in always refuses: LicenceRunner.Running stays false and the runner's
// manager holds no licence. Nothing in the program makes one; only a test's own call does.
using System;
using System.Windows.Forms;

namespace LorneLix.Licence
{
	public interface ILicence
	{
		string Product { get; }
		string ProgramName { get; }
		string ProgramVersion { get; }
		string RegisteredTo { get; }
		string LicenceName { get; }
		Guid LicenceId { get; }
		DateTime ExpiryDate { get; }
	}

	public class LicenceManager
	{
		public LicenceManager(ILicence licence)
		{
			Licence = licence;
		}

		/// <summary>
		///   The licence service's address, from the app setting of the same name.
		/// </summary>
		public static string LicenceServiceUrl
		{
			get { return System.Configuration.ConfigurationManager.AppSettings["LicenceServiceUrl"]; }
		}

		public ILicence Licence { get; private set; }

		public void Deactivate()
		{
			Licence = null;
		}
	}
}

namespace LorneLix.Licence.WinForms
{
	public sealed class LicenceRunner : IDisposable
	{
		/// <summary>
		///   Asks the licence service for this copy's licence; the stand-in service refuses.
		/// </summary>
		public LicenceRunner(IWin32Window owner)
		{
			LicenceManager = new LicenceManager(null);
		}

		/// <summary>
		///   Whether a licence was granted: never, by this stand-in.
		/// </summary>
		public static bool Running
		{
			get { return false; }
		}

		public LicenceManager LicenceManager { get; private set; }

		public void Dispose()
		{
		}
	}
}
