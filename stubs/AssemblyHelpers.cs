// Replacement for the maker's LorneLix.AssemblyHelpers: the product's data folders.
using System;
using System.IO;
using System.Windows.Forms;

namespace LorneLix
{
	public static class AssemblyHelpers
	{
		public static string GetUserRoamingApplicationDataDirectory()
		{
			return ProductDirectory(Environment.SpecialFolder.ApplicationData);
		}

		public static string GetUserLocalApplicationDataDirectory()
		{
			return ProductDirectory(Environment.SpecialFolder.LocalApplicationData);
		}

		public static string GetCommonApplicationDataDirectory()
		{
			return ProductDirectory(Environment.SpecialFolder.CommonApplicationData);
		}

		/// <summary>
		///   The company and product folder, as Application names them, under a special folder.
		/// </summary>
		private static string ProductDirectory(Environment.SpecialFolder folder)
		{
			return Path.Combine(Environment.GetFolderPath(folder), Application.CompanyName, Application.ProductName);
		}
	}
}
