// Replacement for the maker's LorneLix.Net.Http.HttpEngine. The services it reaches are folders
// on this machine (see ConfigurationManager), so a service answers when its folder exists; the
// proxy settings are kept, saved and applied to WebRequest.DefaultWebProxy.
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml.Linq;

namespace LorneLix.Net.Http
{
	public static class HttpEngine
	{
		public static string[] TEST_URLS;

		private static bool _proxyEnabled;
		private static string _proxyAddress = string.Empty;
		private static int _proxyPort = 8080;

		/// <summary>
		///   Returns null when every URL answers, else the first one that does not.
		/// </summary>
		public static string TestHttpEngine(string[] urls)
		{
			foreach (string url in urls)
			{
				if (string.IsNullOrEmpty(url) || !Directory.Exists(LocalPath(url)))
				{
					return url;
				}
			}
			return null;
		}

		/// <summary>
		///   A service address on this machine: a folder, relative to the program's folder unless
		///   rooted.
		/// </summary>
		internal static string LocalPath(string url)
		{
			return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, url));
		}

		public static string ReadSettingsFromFile(string file)
		{
			return File.ReadAllText(file);
		}

		public static void DeserializeSettings(string settings)
		{
			XElement proxy = XElement.Parse(settings);
			Apply((bool)proxy.Attribute("Enabled"), (string)proxy.Attribute("Address"), (int)proxy.Attribute("Port"));
		}

		public static void WriteSettingsFile(string file)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			new XElement("ProxySettings", new XAttribute("Enabled", _proxyEnabled), new XAttribute("Address", _proxyAddress),
				new XAttribute("Port", _proxyPort)).Save(file);
		}

		/// <summary>
		///   Lets the user edit the proxy settings; OK applies them.
		/// </summary>
		public static DialogResult ShowSettingsDialog(IWin32Window owner)
		{
			using (var form = new Form())
			{
				var useProxy = new CheckBox { Text = "Use a proxy server", Checked = _proxyEnabled, Location = new Point(8, 8), Width = 240 };
				var address = new TextBox { Text = _proxyAddress, Location = new Point(8, 36), Width = 170 };
				var port = new NumericUpDown { Maximum = 65535, Value = _proxyPort, Location = new Point(186, 36), Width = 66 };
				var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(96, 80) };
				var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(178, 80) };
				form.Controls.AddRange(new Control[] {useProxy, address, port, ok, cancel});
				form.Text = "Internet Settings";
				form.ClientSize = new Size(260, 112);
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterParent;
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				DialogResult result = form.ShowDialog(owner);
				if (result == DialogResult.OK)
				{
					Apply(useProxy.Checked, address.Text, (int)port.Value);
				}
				return result;
			}
		}

		private static void Apply(bool enabled, string address, int port)
		{
			_proxyEnabled = enabled;
			_proxyAddress = address;
			_proxyPort = port;
			WebRequest.DefaultWebProxy = enabled ? new WebProxy(address, port) : WebRequest.GetSystemWebProxy();
		}
	}
}
