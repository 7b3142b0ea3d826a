/*
 * Imports a VisualTopo .tro text file into the current survey. The menu handler saves the open
 * file, asks for a name, resets, and calls ReadImport, which adds a default reference and then
 * calls ReadLine until it returns false. Param lines set the units, length correction, declination
 * and inversion flags, and can start a new trip; lines before the first Param fill the reference;
 * every other line adds a shot. A shot's passage dimensions become stations only when the next
 * line is read, because their direction bisects the incoming and outgoing azimuths; the call after
 * the loop handles the last one.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Windows.Forms;

namespace PocketTopo
{
	class VisualTopoImp : Importer 
	{
		public override void Install() 
		{
			MenuItem menu = new MenuItem();
			menu.Text = "VisualTopo...";
			menu.Click += new EventHandler(menu_Click);
			AddMenuItem(menu);
		}

		private void menu_Click(object sender, EventArgs e) 
		{
			if (!SaveActual()) return;
			OpenFileDialog getname = new OpenFileDialog();
			getname.Filter = "VisualTopo (tro)|*.tro|*.*|*.*";
			if (getname.ShowDialog() != DialogResult.OK)
				return;
			Reset();
			ReadImport(getname.FileName);
			Update();
		}

		private Survey survey;
		private TextReader rd;
		private string line;
		private int idx;
		private double corr;
		private Angle decl;
		private int aUnit, iUnit;
		private bool aInv, iInv, xInv;
		private Trip trip;
		private Reference refc;
		private ID prevId;
		private double prevDist;
		private Angle prevAzim;
		private double left, right, up, down;
		private double actHeight;
		private CultureInfo inv = CultureInfo.InvariantCulture;

		/// <summary>
		/// Skips characters up to and including spaces, then returns the next run of printable
		/// characters; at the end of the line it returns "".
		/// </summary>
		private string NextField() 
		{
			while (idx<line.Length && line[idx] <= ' ') idx++;
			int i = idx;
			while (idx<line.Length && line[idx] > ' ') idx++;
			return line.Substring(i,idx-i);
		}

		/// <summary>
		/// Convert VisualTopo station ID to the PocketTopo representation.
		/// </summary>
		/// <param name="str">Station ID</param>
		/// <returns>ID of the station</returns>
		private ID ParseId(string str) 
		{
			for (int i=0; i<str.Length; i++) {
				// Clearing bit 0x20 folds lowercase to uppercase, so each letter is replaced by
				// its two-digit alphabet position, e.g. "b3" becomes "023"; i++ steps over the
				// second inserted digit.
				int c = str[i] & 0xdf;
				if (c >= 'A' && c <= 'Z') {
					c -= 'A'-1;
					str = str.Substring(0,i) +
						(char)('0' + c / 10) +
						(char)('0' + c % 10) +
						str.Substring(i+1);
					i++;
				}
			}
			int j = str.IndexOf('.');
			// Without a dot, underscores act as the separator, e.g. "12_3" becomes "12.3".
			if (j < 0) str = str.Replace('_','.');
			return new ID(str);
		}
		/// <summary>
		/// Convert angle from the implicit format of VisualTopo to
		/// pocket topo fromat. Also take 'Vulcan' in consideration
		/// </summary>
		private Angle ParseAngle(string str, int unit, double dist) 
		{
			// A negative unit marks Vulcan: the value is subtracted from A90DEG, the inclination
			// XSections gives to upward shots.
			if (unit < 0)
				return Angle.A90DEG - ParseAngle(str,-unit,dist);
			double a = Double.Parse(str, inv);
			// The value is packed as d.mmss, e.g. 12.30 gives 12 degrees 30 minutes, which is 12.5
			// degrees.
			if (unit == 60) { /* degrees, minutes and seconds */
				int d = (int)a; a = (a-d)*100;
				int m = (int)a; a = (a-m)*100;
				int s = (int)a;
				return new Angle(d+(m+s/60.0)/60.0,360);
			}
			if (unit == 1)   // percents
				return new Angle(Math.Atan2(a,100.0));
			if (unit == 2)   // height difference
				return new Angle(Math.Asin(a/dist));
			if (unit == 3) { // profile
				// For a profile the value is a depth, and the slope comes from the change since
				// the previous shot's depth.
				double d = actHeight;
				actHeight = a;
				return new Angle(Math.Asin((a-d)/dist));
			}
			// Any other unit is the number of units in a full circle, 360 or 400.
			return new Angle(a,unit);
		}
		private double ParseXSection(string str) 
		{
			if (str == "*") return 0.0;
			return Double.Parse(str, inv);
		}
		private void XSections(ID id, double dist, 
			Angle azim, double nDist, Angle nAzi) 
		{
			// A zero-length shot gives no direction, so only the other shot's azimuth is used; if
			// both are undefined, nothing is added.
			if (dist == 0.0) azim = Angle.UNDEF;
			if (nDist == 0.0) nAzi = Angle.UNDEF;
			azim = Angle.AngleBisector(azim,nAzi);
			if (azim == Angle.UNDEF) return;
			// Each positive dimension becomes a station with no target, metres scaled by 1000:
			// left and right at 90 degrees either side of the bisected azimuth, up and down
			// straight vertical; "*" parses as 0, so it adds nothing.
			if (left > 0) {
				Station s;
				s = new Station(id, ID.UNDEF, (int)(left*1000),
						azim - Angle.A90DEG, 0, 
						0, trip.Idx());
				survey.AddStation(s);
			}
			if (right > 0) {
				Station s;
				s = new Station(id, ID.UNDEF, (int)(right*1000),
						azim + Angle.A90DEG, 0, 
						0, trip.Idx());
				survey.AddStation(s);
			}
			if (up > 0) {
				Station s;
				s = new Station(id, ID.UNDEF, (int)(up*1000),
						azim,Angle.A90DEG, 
						0, trip.Idx());
				survey.AddStation(s);
			}
			if (down > 0) {
				Station s;
				s = new Station(id, ID.UNDEF, (int)(down*1000),
						azim,-Angle.A90DEG,
						0, trip.Idx());
				survey.AddStation(s);
			}
		}
		/// <summary>
		/// Reads one line of the file: survey parameters, the reference
		/// point or a shot with its cross sections and comment.
		/// </summary>
		/// <returns>false at the end of the data</returns>
		private bool ReadLine() 
		{
			line = rd.ReadLine();
			idx = 0;
			if (line == null)
				return false;
			if (line == "")
				return true;
			string str = NextField();
			if (str == "Param") {
				str = NextField();
				if (str == "Topof")
					corr = Double.Parse(NextField(), inv)/100.0;
				else corr = 0;
				str = NextField();
				if (str == "Degd")
					aUnit = 360;
				else if (str == "Gra")
					aUnit = 400;
				else aUnit = 60;
				str = NextField();
				if (str == "Deniv")
					iUnit = 2;
				else if (str == "Prof")
					iUnit = 3;
				else {
					string u = NextField();
					if (u == "Degd")
						iUnit = 360;
					else if (u == "Gra")
						iUnit = 400;
					else if (u == "%")
						iUnit = 1;
					else iUnit = 60;
					if (str == "Vulc") iUnit = -iUnit;
				}
				// The declination is always read as d.mmss and stored with its sign reversed.
				decl = -ParseAngle(NextField(), 60, 0);
				str = NextField();
				// Read only when the text is 11 characters long, as three 3-character flags at 0,
				// 4 and 8, each "Inv" or something else.
				if (str.Length == 11) {
					aInv = str.Substring(0,3) == "Inv";
					iInv = str.Substring(4,3) == "Inv";
					xInv = str.Substring(8,3) == "Inv";
				}
				// A new trip starts only for the first Param line or when the declination changes,
				// so shots on the same declination share one trip.
				if (trip == null || trip.DeclCorr != decl) {
					trip = new Trip();
					trip.Date = DateTime.Today;
					trip.DeclCorr = decl;
					Trip.AddTrip(trip);
				}
				actHeight = 0;
				return true;
			} else if (str == "[Configuration") {
				// the configuration section ends the survey data
				return false;
			}
			if (trip == null) { // header before the first parameters
				if (str == "Trou") {
					string[] a = line.Substring(idx).Split(',');
					string txt = a[0].Trim();
					if (txt != "") refc.comment = txt;
					// Fields after "Trou" are comma separated: a name, then easting and northing
					// scaled by 1e6, and altitude scaled by 1000.
					refc.loc.e = (long)(Double.Parse(a[1],inv)*1e6);
					refc.loc.n = (long)(Double.Parse(a[2],inv)*1e6);
					refc.loc.alt = Int32.Parse(a[3])*1000;
				} else if (str == "Entree") {
					refc.num = ParseId(NextField());
				}
				return true;
			}
			ID id = ParseId(str);
			str = NextField();
			ID nId = ParseId(str);
			str = NextField();
			double dist;
			if (corr == 0)
				dist = Double.Parse(str, inv);
			else {
				dist = Double.Parse(NextField(), inv);
				dist -= Double.Parse(str, inv);
				dist *= corr;
			}
			Angle azim = ParseAngle(NextField(), aUnit, 0);
			Angle incl = ParseAngle(NextField(), iUnit, dist);
			// Inverted readings are turned around: azimuth by 180 degrees, inclination by its
			// sign.
			if (aInv) azim = azim + Angle.A180DEG;
			if (iInv) incl = -incl;
			// This call uses the dimensions of the previous line, so it must run before they are
			// overwritten below; a shot that goes on from the previous target lets the bisector
			// use both azimuths.
			if (id == prevId)
				XSections(prevId,prevDist,prevAzim,dist,azim);
			else 
				XSections(prevId,prevDist,prevAzim,0,Angle.UNDEF);
			prevId = nId;
			prevDist = dist;
			prevAzim = azim;
			left = ParseXSection(NextField());
			right = ParseXSection(NextField());
			up = ParseXSection(NextField());
			down = ParseXSection(NextField());
			if (xInv) {
				double d = left; left = right; right = d;
			}

			Station s = new Station(
				id,nId,(int)(dist*1000),azim,incl,0,trip.Idx());
			survey.AddStation(s);

			// Two more fields are skipped; the comment is whatever follows the first ';' on the
			// line.
			NextField();
			NextField();
			string[] comm = line.Split(';');
			if (comm.Length >= 2 && comm[1] != "")
				s.comment = comm[1];
			return true;
		}
		internal void ReadImport(string name) 
		{
			survey = ActualSurvey();
			try 
			{
				using (Stream stream = File.OpenRead(name)) 
				using (TextReader r = new StreamReader(stream, 
						Encoding.Default)) {
					rd = r;
					Open();
					trip = null;
					refc = new Reference(ID.DEFAULT, 
							new MetricLocation(0,0,0));
					survey.AddReference(refc);
					prevDist = 0.0;
					while (ReadLine()) 
					{
						/* nop */ 
					}
					r.Close();
					// Adds the dimensions of the last shot, which no following line handles.
					XSections(prevId,prevDist,prevAzim,0,
							Angle.UNDEF);
				}
				Close();
			} catch {
				// What was read so far stays, counted as changed.
				Close();
				MessageBox.Show(main.fileError.Text + name);
			}
			// The import state is cleared so the next import starts fresh.
			rd = null;
			trip = null;
			refc = null;
			survey = null;
			line = null;
		}
	}
}
