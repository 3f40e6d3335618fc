// Replacement for the maker's display plugin library. DisplayPlugin_Interface is a plain stand-in
// for its renderer: it shows each colour scale's name and range. The colour scales themselves,
// with the values each user saved over the config's, are real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorneLix;
using LorneLix.Licence;

namespace lornelix.Plugins.Display
{
	/// <summary>
	///   A display's config: its colour scales.
	/// </summary>
	public class DisplayPluginConfig : DataSet
	{
		public DisplayPluginConfig()
		{
			DataSetName = "DisplayPluginConfig";
			Scale = new ScaleDataTable();
			Tables.Add(Scale);
		}

		public ScaleDataTable Scale { get; private set; }

		public class ScaleDataTable : DataTable, IEnumerable
		{
			public ScaleDataTable()
				: base("Scale")
			{
				Columns.Add("Id", typeof(string));
				Columns.Add("Name", typeof(string));
				Columns.Add("Start", typeof(double));
				Columns.Add("End", typeof(double));
				Columns.Add("Alpha", typeof(int));
			}

			public ScaleRow NewScaleRow()
			{
				return (ScaleRow)NewRow();
			}

			public void AddScaleRow(ScaleRow row)
			{
				Rows.Add(row);
			}

			public IEnumerator GetEnumerator()
			{
				return Rows.GetEnumerator();
			}

			protected override Type GetRowType()
			{
				return typeof(ScaleRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new ScaleRow(builder);
			}
		}

		public class ScaleRow : DataRow
		{
			internal ScaleRow(DataRowBuilder builder)
				: base(builder)
			{
			}

			public string Id
			{
				get { return (string)this["Id"]; }
				set { this["Id"] = value; }
			}

			public string Name
			{
				get { return (string)this["Name"]; }
				set { this["Name"] = value; }
			}

			public double Start
			{
				get { return (double)this["Start"]; }
				set { this["Start"] = value; }
			}

			public double End
			{
				get { return (double)this["End"]; }
				set { this["End"] = value; }
			}

			public int Alpha
			{
				get { return (int)this["Alpha"]; }
				set { this["Alpha"] = value; }
			}
		}
	}

	public class ColourScale
	{
		public string ID { get; set; }
		public string Name { get; set; }
		public double Min { get; set; }
		public double Max { get; set; }
		public int Alpha { get; set; }
	}

	/// <summary>
	///   Where a colour scale is saved.
	/// </summary>
	public class SettingsInfo
	{
		public SettingsInfo(string file)
		{
			File = file;
		}

		public string File { get; private set; }
	}

	public class Tuple<T1, T2>
	{
		public Tuple(T1 first, T2 second)
		{
			First = first;
			Second = second;
		}

		public T1 First { get; private set; }
		public T2 Second { get; private set; }
	}

	public static class DisplayPlugin
	{
		public static Func<ILicence> Licence { get; set; }
	}

	public class DisplayPlugin_Interface : UserControl
	{
		private static event EventHandler ColourScalesSaved;

		/// <summary>
		///   One colour scale per Scale row, with the values the user saved applied over.
		/// </summary>
		public DisplayPlugin_Interface(DisplayPluginConfig config)
		{
			string file = Path.Combine(AssemblyHelpers.GetUserRoamingApplicationDataDirectory(), "ColourScales.xml");
			DataTable saved = ReadSaved(file);
			ColourScalesAndInfo = new List<Tuple<ColourScale, SettingsInfo>>();
			foreach (DisplayPluginConfig.ScaleRow row in config.Scale)
			{
				var scale = new ColourScale {ID = row.Id, Name = row.Name, Min = row.Start, Max = row.End, Alpha = row.Alpha};
				DataRow savedRow = saved.Rows.Find(row.Id);
				if (savedRow != null)
				{
					scale.Min = (double)savedRow["Min"];
					scale.Max = (double)savedRow["Max"];
				}
				ColourScalesAndInfo.Add(new Tuple<ColourScale, SettingsInfo>(scale, new SettingsInfo(file)));
			}
			BackColor = Color.White;
			ResizeRedraw = true;
			ColourScalesSaved += ColourScales_Saved;
		}

		public List<Tuple<ColourScale, SettingsInfo>> ColourScalesAndInfo { get; private set; }

		/// <summary>
		///   Saves each scale's Min and Max for this user, keyed by its ID.
		/// </summary>
		public static void SaveColourScales(List<Tuple<ColourScale, SettingsInfo>> scales)
		{
			foreach (IGrouping<string, Tuple<ColourScale, SettingsInfo>> scalesInFile in scales.GroupBy(s => s.Second.File))
			{
				DataTable saved = ReadSaved(scalesInFile.Key);
				foreach (ColourScale scale in scalesInFile.Select(s => s.First))
				{
					saved.LoadDataRow(new object[] {scale.ID, scale.Min, scale.Max}, true);
				}
				Directory.CreateDirectory(Path.GetDirectoryName(scalesInFile.Key));
				saved.DataSet.WriteXml(scalesInFile.Key, XmlWriteMode.WriteSchema);
			}
			ColourScalesSaved?.Invoke(null, EventArgs.Empty);
		}

		private static DataTable ReadSaved(string file)
		{
			var saved = new DataSet("ColourScales");
			DataTable table = saved.Tables.Add("ColourScale");
			table.Columns.Add("Id", typeof(string));
			table.Columns.Add("Min", typeof(double));
			table.Columns.Add("Max", typeof(double));
			table.PrimaryKey = new[] {table.Columns["Id"]};
			if (File.Exists(file))
			{
				saved.ReadXml(file);
			}
			return table;
		}

		private void ColourScales_Saved(object sender, EventArgs e)
		{
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			float top = 4;
			foreach (ColourScale scale in ColourScalesAndInfo.Select(s => s.First))
			{
				e.Graphics.DrawString(string.Format("{0}: {1} to {2}", scale.Name, scale.Min, scale.Max), Font, Brushes.Black, 4, top);
				top += Font.Height;
			}
		}

		protected override void Dispose(bool disposing)
		{
			ColourScalesSaved -= ColourScales_Saved;
			base.Dispose(disposing);
		}
	}
}
