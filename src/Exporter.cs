using System.Windows.Forms;
using System.Globalization;
using System.IO;

namespace PocketTopo
{
	/// <summary>
	/// Class encasulating all the methods needed to export a survey.
	/// To your own export add a new class derived from Exporter and
	/// use the method AddMenuItem from within the method install.
	/// </summary>
	public abstract class Exporter : Extension
	{
		/// <summary>
		/// Invariant culture keeps the unit written with a dot decimal separator on every device.
		/// </summary>
		internal static CultureInfo inv = CultureInfo.InvariantCulture;
		/// <summary>
		/// the back-pointer to the main form
		/// </summary>
		internal static MainForm main;
		/// <summary>
		/// the main menu item under which your menu items want to appear
		/// </summary>
		internal static MenuItem menu;

		/// <summary>
		/// call this method from within your class' Install method to install
		/// a menu item under the export menu
		/// </summary>
		/// <param name="item">MenuItem to be installed</param>
		public void AddMenuItem(MenuItem item)
		{
			menu.MenuItems.Add(item);
		}

		/// <summary>
		/// Get the actual data set in the main form
		/// </summary>
		/// <returns>the current survey data</returns>
		public Survey ActualSurvey()
		{
			return main.dataSet.survey;
		}

		// internally used to write plain text
		internal static void WriteText(string name, Survey data)
		{
			try
			{
				using (FileStream   fs = File.Open(name, FileMode.Create))
				using (TextWriter tw = new StreamWriter(fs))
				{
					// Header line, e.g. "cave   (m, 360)": file name, length unit, then units per
					// full circle.
					tw.Write(Path.GetFileNameWithoutExtension(Config.actualFile));
					tw.Write("   (");
					// Config.unit is millimetres per length unit: 1000 is metres, 304.8 is feet;
					// other values are written as the number.
					if (Config.unit == Config.METER)
						tw.Write("m");
					else
						if (Config.unit == Config.FEET)
						tw.Write("feet");
					else
						tw.Write(Config.unit.ToString(inv));
					tw.WriteLine(", {0:d})", Config.fullCircle);
					tw.WriteLine();
					data.WriteText(tw);
					tw.Close();
				}
			}
			catch
			{
				MessageBox.Show(main.fileError.Text + name);
			}
		}
	}
}
