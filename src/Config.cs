/*
 * Keeps the program's settings in static fields, mirrored in the "PocketTopo" registry key under
 * the current user. Open must run first: it creates the key if needed and loads every field, using
 * a default for each missing value. After that, each property setter updates its field and writes
 * the new value straight back to the registry as text. Booleans are stored as "on"/"off", units as
 * "m"/"feet", and the trip date as ticks.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using Microsoft.Win32;

namespace PocketTopo
{
	/// <summary>
	/// <c>Config</c> contains configuration information about the
	/// program. It is stored in microsoft registry. The program reads its
	/// values with routine <c>Open</c> in this class during start-up and
	/// updates it (in most cases) when user's choice changes.
	/// </summary>
	public class Config
	{
		private static int angle = 360;
		private static short decl = 0;
		private static ID next = ID.UNDEF;

		/// <summary>
		/// Internal lengths are divided by these to show them in metres or feet, e.g. 3048 shows as
		/// 3.0 m with METER and 10.0 feet with FEET.
		/// </summary>
		public const double METER = 1000.0;
		public const double FEET = 1000.0*0.3048;

		private static string actual;
		private static string port;
		private static bool title;
		private static bool raster;
		private static bool auto;
		private static bool smart;
		private static bool all;
		private static bool idP;
		private static bool idS;
		private static bool rev;
		private static bool metric;
		private static bool thick;
		private static string tComment;
		private static DateTime tDate;

		/// <summary>
		/// Opens and closes the key on every write, so it depends on the key that Open creates when
		/// it is missing.
		/// </summary>
		private static void Set(string name, string value) 
		{
			RegistryKey k = Registry.CurrentUser.OpenSubKey(
					@"PocketTopo", true);
			k.SetValue(name, value);
			k.Close();
		}

		private static void SetBool(string name, bool value) 
		{
			// Open reads any stored text other than "on" as false.
			Set(name, value ? "on" : "off");
		}

		public static string actualFile
		{
			get { return actual; }
			// The assignment sits inside the argument, so the field already holds the new value
			// when the registry write runs.
			set { Set("Actual", actual = value); }
		}
		public static string portName
		{
			get { return port; }
			set { Set("Port", port = value); }
		}
		public static bool titleVisible
		{
			get { return title; }
			set { SetBool("Title", title = value); }
		}
		public static bool rasterVisible
		{
			get { return raster; }
			set { SetBool("Raster", raster = value); }
		}
		public static bool autoConnect
		{
			get { return auto; }
			set { SetBool("AutoBT", auto = value); }
		}
		public static bool smartMode
		{
			get { return smart; }
			set { SetBool("Smart", smart = value); }
		}
		public static bool paintAll
		{
			get { return all; }
			set { SetBool("PaintAll", all = value); }
		}
		public static bool showMapId
		{
			get { return idP; }
			set { SetBool("ShowMapId", idP = value); }
		}
		public static bool showSketchId
		{
			get { return idS; }
			set { SetBool("ShowSketchId", idS = value); }
		}
		public static bool reverse
		{
			get { return rev; }
			set { SetBool("Reverse", rev = value); }
		}
		public static bool thickLines 
		{
			get { return thick; }
			set { SetBool("ThickLines", thick = value); }
		}
		public static int LineWidth
		{
			// Drawing.SetupPen applies this width to pens: 2 pixels when thick lines are on,
			// otherwise 1.
			get { return thick ? 2 : 1; }
		}
		public static bool metricUnits
		{
			get { return metric; }
			// Open treats any value except "m" as feet.
			set { Set("Unit", (metric = value) ? "m" : "feet"); }
		}
		public static int fullCircle
		{
			get { return angle; }
			set { Set("Angle", (angle = value).ToString()); }
		}
		public static Angle declCorr
		{
			get { return (Angle)decl; }
			// Stored as the short value's text; Open also accepts an older decimal form.
			set { Set("DeclCorr", (decl = (short)value).ToString()); }
		}
		public static string tripComment
		{
			get { return tComment; }
			set { Set("TripComment", tComment = value); }
		}
		public static DateTime tripDate
		{
			get { return tDate; }
			// Stored as ticks; Open turns 0 or a missing value into today's date.
			set { Set("TripDate", (tDate = value).Ticks.ToString()); }
		}
		public static ID nextId
		{
			get { return next; }
			set { Set("NextId", (next = value).ToString()); }
		}
		public static double unit
		{
			get {
				return metric ? METER : FEET;
			}
		}
		public static char unitCh
		{
			// The apostrophe serves as the feet sign, matching unit.
			get { return metric ? 'm' : '\''; }
		}
		/// <summary>
		/// Read contents of the registry
		/// and initialise the configuration information
		/// </summary>
		internal static void Open() 
		{
			// If the key is missing it is created and then reopened writable, so the reads below
			// and every later Set find it.
			RegistryKey k = Registry.CurrentUser.OpenSubKey(@"PocketTopo", true);
			if (k == null) {
				Registry.CurrentUser.CreateSubKey(@"PocketTopo");
				k = Registry.CurrentUser.OpenSubKey(@"PocketTopo", true);
			}
			port = (string)k.GetValue("Port", "");
			metric = (string)k.GetValue("Unit", "m") == "m";
			// Angle must be loaded before DeclCorr, because the fallback parse below depends on
			// fullCircle.
			angle = int.Parse((string)k.GetValue("Angle", "360"));
			actual = (string)k.GetValue("Actual", "");
			title = (string)k.GetValue("Title", "on") == "on";
			raster = (string)k.GetValue("Raster", "on") == "on";
			auto = (string)k.GetValue("AutoBT", "off") == "on";
			smart = (string)k.GetValue("Smart", "on") == "on";
			all = (string)k.GetValue("PaintAll", "on") == "on";
			idS = (string)k.GetValue("ShowSketchId", "on") == "on";
			idP = (string)k.GetValue("ShowMapId", "on") == "on";
			rev = (string)k.GetValue("Reverse", "off") == "on";
			thick = (string)k.GetValue("ThickLines", "off") == "on";
			next = new ID((string)k.GetValue("NextId", "1.0"));
			string d = (string)k.GetValue("DeclCorr", "0");
			try {
				// Text that is not an integer, e.g. "-2.5", is read as a float in fullCircle units
				// and converted through Angle to the short form.
				decl = short.Parse(d);
			} catch {
				decl = (short)new Angle(float.Parse(d), fullCircle);
			}
			tComment = (string)k.GetValue("TripComment", "");
			long l = long.Parse((string)k.GetValue("TripDate", "0"));
			if (l == 0) tDate = DateTime.Today;
			else tDate = new DateTime(l);
			k.Close();
		}
	}
}
