using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

namespace PocketTopo
{
	internal class ToporobotExp : Exporter
	{
		/// <summary>
		/// implement the interface Extension to add a new menu item
		/// </summary>
		public override void Install()
		{
			MenuItem menuToporobot = new MenuItem();
			menuToporobot.Text = "Toporobot...";
			menuToporobot.Click += new EventHandler(menu_Click);
			AddMenuItem(menuToporobot);
		}

		/// <summary>
		/// called after the user selected our menu item
		/// </summary>
		void menu_Click(object sender, EventArgs e)
		{
			// collect data
			Form toporobotForm = new ToporobotForm(this);
			// dialog will call method WriteExport
			toporobotForm.ShowDialog();
		}

		// characters that signal end of line
		internal static char[] eol = new char[] { '\r', '\n' };

		/// <summary>
		/// read optionally an existing toporobot file
		/// </summary>
		internal void WriteExport(string inname, string outname, int code, 
			int trip, bool auto, bool manual, bool include, bool vertical)
		{
			// get the current data from the main form
			Survey data = ActualSurvey();
			// A read or write error is reported with the output file's name.
			try
			{
				Toporobot tr = null;
				string name = "";
				if (inname != null)
				{
					using (FileStream fs = File.OpenRead(inname))
					using (TextReader txt = new StreamReader(fs, new MacEncoding()))
					{
						tr = Toporobot.Read(txt);
						txt.Close();
					}
				}
				using (FileStream fs = File.Open(outname, FileMode.Create))
				using (TextWriter tw = new StreamWriter(fs, new MacEncoding()))
				{
					// Only a new file takes its name from the output file; a merged file keeps its
					// own.
					if (tr == null)
					{
						tr = new Toporobot();
						name = Path.GetFileNameWithoutExtension(outname);
					}
					AddToporobot(tr, name, data, code, trip, auto, manual, include, vertical);
					tr.Write(tw);
					tw.Close();
				}
			}
			catch
			{
				MessageBox.Show(main.fileError.Text + outname);
			}
		}

		/// <summary>
		/// Returns, in metres, the largest projection of a cross-section shot onto the given wall
		/// direction. Shots are scaled to length 100, so the dot product lies in [-10000, 10000];
		/// only projections above 5000, under about 60 degrees off, count. E.g. a 2000 mm shot with
		/// dot 8000 gives 2000*8000/10000 = 1600 mm, 1.6 m.
		/// </summary>
		private float XSection(Angle azimuth, Angle incl, Station lines)
		{
			// rectangular coordinates of the vector perpendicular to the wall 
			int dirx, diry, dirz, t;
			Angle.ToRect(100, incl, out dirz, out t);
			Angle.ToRect(t, azimuth, out dirx, out diry);
			int min = 5000;
			Station act = null;
			for (Station s = lines; s != null; s = s.next)
			{
				// rect. coord. of the actual vector
				int x2, y2, z2, t2;
				Angle.ToRect(100, s.incl, out z2, out t2);
				Angle.ToRect(t2, s.azimuth, out x2, out y2);
				// projection of the actual vector onto the wall direction
				int dot = x2 * dirx + y2 * diry + z2 * dirz;
				if (dot > min)
				{
					min = dot;
					act = s;
				}
			}
			int res = 0;
			if (act != null)
				res = act.dist * min / 10000; //unit correctur
			return (float)(res/1000.0); // back to meters
		}

		/// <summary>
		/// Left and right lie A90DEG, a quarter circle, either side of the bisector of incoming and
		/// outgoing legs; up and down are tilted a quarter from the average inclination, or from
		/// level when vertical is set.
		/// </summary>
		private void AddXSections(Toporobot.Station tst, Station d, Station next, bool vertical)
		{
			// Angle.UNDEF marks a missing leg direction for AngleBisector.
			Angle act_i = Angle.UNDEF, act_a = Angle.UNDEF;
			Angle next_i = Angle.UNDEF, next_a = Angle.UNDEF;
			
			if (d.dist > 0)
			{
				act_i = d.FwIncl;
				act_a = d.FwAzimuth;
			}

			if ((next != null) && (next.dist > 0))
			{
				next_i = next.FwIncl;
				next_a = next.FwAzimuth;
			}
			else
				if (d.dist == 0) // blind sight
					return;

			Angle dir = Angle.AngleBisector(act_a, next_a);
			Angle ay = 0;
			// take average incl. for each wall
			if (!vertical)
			{
				ay = Angle.AngleBisector(act_i, next_i);
			}
			tst.left = XSection(dir - Angle.A90DEG, 0, d.cross);
			tst.right = XSection(dir + Angle.A90DEG, 0, d.cross);
			tst.up = XSection(dir, ay + Angle.A90DEG, d.cross);
			tst.down = XSection(dir, ay - Angle.A90DEG, d.cross);
		}

		private void AddInline(Toporobot tr, Toporobot.Station tst, Station s)
		{
			for (Station act = s.cross; act != null; act = act.next)
			{
				// Angles are 16-bit fractions of a circle, scaled to Config.fullCircle; e.g.
				// 0x4000 with fullCircle 360 gives 90.
				tr.AddLine(tst,
					act.dist / 1000f,
					(act.azimuth & 0xffff) * Config.fullCircle / 65536f,
					act.incl * Config.fullCircle / 65536f);
			}
		}

		// convert and add cave survey into the toporobot data
		private void AddToporobot(Toporobot tr, string cname, 
			Survey data, int code, int trip, bool auto, bool manual, 
			bool include, bool vertical)
		{
			// build dictionary of stations
			// index is the Id, content the station
			Station[] stations = data.GetStations(false);
			int len = stations.Length;
			// add reference stations
			for (int i = 0; i < len; i++)
				if (stations[i] is Reference)
				{
					Reference r = (Reference)stations[i];
					Toporobot.Reference rob = tr.AddReference(r.num.Series(), r.num.Station());
					rob.e = r.loc.e / 1000.0;
					rob.n = r.loc.n / 1000.0;
					rob.h = r.loc.alt / 1000.0;
					// A reference found in a merged file keeps its name.
					if (cname != "" || rob.name == null)
						rob.name = cname;
					// Only the first reference gets the cave name.
					cname = "";	// further refs will be numbered
					if (r.comment != null)
						rob.comment = r.comment;
				}


			// create mapping between the trip idx PT <=> trip idx Tr
			// start with a list to get unique trip's
			ArrayList trips = new ArrayList();
			for (int i = 0; i < len; i++)
			{
				Trip t = Trip.ByIndex(stations[i].trip);
				if ((t != null) && (trips.IndexOf(t) < 0)) // not null, not yet in list
					trips.Add(t);
			}
			int[] tripMap = new int[trips.Count];
			// Padding with null lets a new trip land at the requested trip number when the list is
			// shorter.
			while (tr.trips.Count < trip) // fill holes
				tr.trips.Add(null);
			for (int i = 0; i < trips.Count; i++)
			{
				Trip t = (Trip)trips[i];
				DateTime date = t.Date;
				string comment = t.Comment;
				string[] cc = new string[2] {"", ""};
				int ccs = 0;
				// The first two non-empty comment lines become the trip's two title lines; the
				// remainder goes to the trip comment.
				while ((comment != "") && (ccs < 2))
				{
					int s = comment.IndexOfAny(eol);
					int next = s + 1;
					if (s < 0)	// no eol
						s = next = comment.Length;
					string line = comment.Substring(0, next).Trim();
					comment = comment.Substring(next);
					if (line != "")
						cc[ccs++] = line;
				}
				Toporobot.Trip robTrip = tr.AddTrip(date.Day, date.Month, date.Year, cc[0], cc[1]);
				if (auto || (!manual && t.AutoDecl))
				{
					robTrip.auto = true;
					robTrip.aziOffs = 0.0f; // auto only
				}
				else
				{
					robTrip.auto = false;
					// Declination in 65536ths of a circle, converted to 400-grad units with sign
					// flipped; e.g. 16384 gives -100.
					robTrip.aziOffs = (int)t.Declination * -400 / 65536f;
				}
				robTrip.inclOffs = 0.0f;    // all tools calibrated
				robTrip.color = 1;
				if (comment != "")
					robTrip.comment = comment;
				tripMap[i] = robTrip.idx;
			}
			
			// create a template for a standard code. The station specific fields
			// are set w.r.t. each loop turn
			while(tr.codes.Count < code) // fill holes
				tr.codes.Add(null);
			Toporobot.Code robCode = tr.AddCode(Config.fullCircle, 
				Config.fullCircle, 0.05f, 1.0f, 1.0f, 1.0e2f, 
				vertical ? 0 : 100);

			// exporting all stations in a loop
			int lastSeries = -1;

			for (int i = 0; i < len; i++)
			{
				//create a series only if you have to
				int robTrip = trip;
				Station s = stations[i];
				ID from;
				if (s is Reference)
					from = ID.UNDEF;
				else
				{
					Trip t = Trip.ByIndex(s.trip);
					if (t != null)
						robTrip = tripMap[trips.IndexOf(t)]; 
					if (s.num == s.to)
						from = s.from;
					else
						from = s.to;
				}

				int series = s.num.Series();
				int station = s.num.Station();
				int fSeries = from.Series();
				int fStation = from.Station();
				// A station that starts a side branch inside the series just written; only a
				// one-station blind branch is added, tied to its from station, others are skipped.
				if (((series != fSeries) && (series == lastSeries)
					&& (station > 1)) && (from != ID.UNDEF)) // new branch
				{
					// find end station
					int k;
					for (k = i + 1; (k < len) && (stations[k].num.Series() == series); k++) 
					{}
					int end = stations[k-1].num.Station();
					if (station == end) // blind branch
					{
						Toporobot.Series robSeries;
						robSeries = tr.AddSeries(series);
						robSeries.endSer = fSeries;
						robSeries.endNum = fStation;
					}
				}
				else
				{
					// always create a new series if nothing matches
					Toporobot.Series robSeries = tr.AddSeries(series);

					Toporobot.Station robStation = null;
					bool newIt = false;

					// A series begins when it leaves another series, or starts at station 0 of a
					// new series.
					if ((series != fSeries) ||
						((series != lastSeries) && (fStation == 0)))
					{
						newIt = true;
					}
					
					if (newIt)
					{
						if ((station == 0 && !(s is Reference)) 
							&& s.comment != null)
						{
							robSeries.name = s.comment;
						}
						if (from == ID.UNDEF)
						{
							robSeries.startSer = series;
							robSeries.startNum = 0;
						}
						else
						{
							robSeries.startSer = fSeries;
							robSeries.startNum = fStation;
						}
						int k;
						for (k = i + 1; (k < len) && (stations[k].num.Series() == series); k++) 
						{}
						ID end = stations[k-1].num;
						robSeries.endSer = series;
						robSeries.endNum = end.Station();
						robSeries.length = end.Station();
						robSeries.chance = 3;
						robSeries.obst = 0;
						// Station 0 carries the series' code and trip; when the series begins
						// mid-way, it is also given the cross sections from the shot's start
						// station.
						robStation = tr.AddStation(series, 0); // add a virtual station for the states
						robStation.code = robCode.idx;
						robStation.trip = robTrip;
						if (station != 0)
						{
							if (s.start != null)
							{
								AddXSections(robStation, s.start, s, vertical);
								if (include)
									AddInline(tr, robStation, s.start);
							}
							// From here the real station is treated as measured from the virtual
							// station 0.
							fSeries = series;
							fStation = 0;
						}
					}
					// real stations always contain forward measurement data
					if ((series == fSeries) && (station != fStation))
					{
						robStation = tr.AddStation(series, station);
						robStation.code = robCode.idx;
						robStation.trip = robTrip;

						float dist; // actual length
						float az;   // actual forward azimuth
						float inc;  // actual forward inlination
						s.GetAvDirection(out dist, out az, out inc, false);

						robStation.dist = dist / 1000.0f;
						robStation.azimuth = az * Config.fullCircle / (2*(float)Math.PI);
						robStation.incl = inc * Config.fullCircle / (2*(float)Math.PI);
					}

					Station next = null;
					// The next station counts only if it directly follows in numbering, so cross
					// sections use the outgoing leg of the same branch.
					if (i < len - 1) // look ahead
					{
						Station s2 = stations[i+1];
						if (s2.num == s.num.Next()) // on same branch
							next = s2;
					}

					if (robStation != null) // only for upper loop
					{
						// cross sections are evaluated in the context of the actual branch
						AddXSections(robStation, s, next, vertical);
						if ((station != 0) && (s.comment != null))
							robStation.comment = s.comment; // insert first comment into toporobot
						if (include)
							AddInline(tr, robStation, s);
					}
					lastSeries = series;
				}

			} // for
		} // AddToporobot()
	} // ToporobotExp
}
