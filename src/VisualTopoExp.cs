/*
 * Writes the current survey as a VisualTopo .tro text file. WriteExport opens the file and runs
 * WriteList. WriteList writes the version line and an entrance block from the reference with the
 * highest idx, then one data line per non-reference station, with a Param line before it whenever
 * the trip declination changes. Each data line ends with left, right, up and down widths taken
 * from the station's cross-section shots.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace PocketTopo
{
	// *************************************************
	// ******** Export VisualTopo *.tro file
	// *************************************************

	class VisualTopoExp: Exporter
	{
		/// <summary>
		/// wr and stations are set only during WriteExport, which clears both afterwards.
		/// </summary>
		private TextWriter wr;	// output text stream
		private Station[] stations;

		public override void Install()
		{
			MenuItem item = new MenuItem();
			item.Text = "VisualTopo...";
			item.Click += new EventHandler(menu_Click);
			AddMenuItem(item);
		}

		private void menu_Click(Object sender, EventArgs e)
		{
			SaveFileDialog file = new SaveFileDialog();
			file.FileName = System.IO.Path.GetFileNameWithoutExtension(Config.actualFile);
			file.Filter = "VisualTopo (tro)|*.tro";
			if (file.ShowDialog() == DialogResult.OK)
				WriteExport(file.FileName);
		}

		/// <summary>
		/// Picks the cross-section shot lying closest to the given direction and writes its length
		/// projected onto that direction, in metres. When azimuth is Angle.UNDEF, or no shot scores
		/// above the threshold, 0.00 is written.
		/// </summary>
		private void WriteXSection(Angle azimuth, Angle incl, Station lines)
		{
			// Target and shot are both turned into 1000-long vectors, so their dot product f is
			// 1000000 times the cosine between them. Starting F at 500000 admits only shots within
			// 60° of the target, and the best shot's length is scaled by that cosine: a 2000 shot
			// lying exactly on target gives 2000, written as 2.00.
			int x = 0;
			if (azimuth != Angle.UNDEF)
			{
				// 1m long vector
                int z0;  // in azimuth direction: S(+)-N(-)
                int y0;  // in azimuth direction: W(+)-E(-)
				Angle.ToRect(1000, incl, out z0, out y0);
                int x0;  // horizontal offset: W(+)-E(-)
				Angle.ToRect(y0, azimuth, out x0, out y0);

				// scale factor to 1000 == 1m
                int F = 500000;
                Station max = null;
				for (Station line = lines; line != null; line = line.next)
				{
                    int z;   // S/N
                    int y;   // W/E
					Angle.ToRect(1000, line.incl, out z, out y);
                    int x1;   // W/E
					Angle.ToRect(y, line.azimuth, out x1, out y);
                    int f = x1*x0 + y*y0 + z*z0;
					if (f > F)
					{
						F = f;
						max = line;
					}
				}
				if (max != null)
					x = (int)(((long)max.dist * F) / 1000000);
			}
            wr.Write(String.Format(inv, "{0,6:f2} ", (float)x / 1000.0));
		}

		private void WriteXSections(Station st, int i)
		{
			Station back = null;
			// The next array entry counts as the following leg only when its station number is the
			// successor of st's.
			if (i < stations.Length - 1)
			{
				Station fore = stations[i + 1];
				if (fore.num == st.num.Next())
					back = fore;
			}

			// Legs without length contribute Angle.UNDEF instead of a direction.
			int front = Angle.UNDEF;
			int rear = Angle.UNDEF;
			if (st.dist > 0)
				front = st.FwAzimuth;
			if (back != null && back.dist > 0)
				rear = back.FwAzimuth;
			Angle avg = Angle.AngleBisector(front, rear);

			// A90DEG turns the direction a quarter circle to either side, and then up and down.
			WriteXSection(avg - Angle.A90DEG, 0, st.cross);
			WriteXSection(avg + Angle.A90DEG, 0, st.cross);
			WriteXSection(avg, Angle.A90DEG, st.cross);
			WriteXSection(avg, -Angle.A90DEG, st.cross);
		}

		private void WriteId(ID id)
		{
			wr.Write(id.SeriesString() + '_' + id.Station());
		}

		private void WriteParam(Angle decl)
		{
			// Deca value in degrees
			double v = decl.ToUnit(360);

			wr.Write("Param Deca ");
			wr.Write(Config.fullCircle == 360 ? "Degd" : "Gra");
			wr.Write(" Clino ");
			wr.Write(Config.fullCircle == 360 ? "Degd" : "Gra");

			// The sign stands before the value, apart from the unit.
			wr.Write(' ');
			// A positive declination is written with a minus sign and a negative one without. The
			// magnitude follows as degrees.minutes seconds: 2.5 gives 2, 30, 0, written 2.3000.
			if (v > 0) wr.Write('-');
			else v = -v;

			double d = v;
			int deg = (int)d;
			d = (d - deg) * 60;
			int min = (int)d;
			d = (d - min) * 60;
			int sec = (int)d;
            wr.Write("{0:d}.{1:d2}{2:d2} ", deg, min, sec);

			wr.WriteLine("Dir,Dir,Dir Inc Std");
		}

		private void WriteData(Station s, int idx)
		{
			// The first column is whichever end of the leg is not s.num. Dots in ids become
			// underscores, and ids are padded to 10 characters.
			ID from = (s.num == s.to) ? s.from : s.to;
			wr.Write(from.ToString().Replace('.', '_').PadRight(10));
			wr.Write(' ');
			wr.Write(s.num.ToString().Replace('.', '_').PadRight(10));
			wr.Write("           ");

            float dist, az, incl;
			s.GetAvDirection(out dist, out az, out incl, false);
            wr.Write(String.Format(inv, "{0,9:f2} ", dist / 1000.0));
            // 6.2831855 is 2π, so radians become Config.fullCircle units: π/2 with 360 gives
            // 90.00.
            wr.Write(String.Format(inv, "{0,7:f2} ", az * Config.fullCircle / 6.2831855f));
            wr.Write(String.Format(inv, "{0,7:f2} ", incl * Config.fullCircle / 6.2831855f));

			WriteXSections(s, idx);

			bool flipped = false;
			if (s.start != null)
				flipped = s.start.flipped;
			if (s.flipped != flipped) wr.Write("I ");
			else wr.Write("N ");
			wr.Write("I ");

			if (s.comment != null)
			{
				wr.Write(';');
				// Line breaks become spaces and semicolons commas, so the comment cannot break its
				// ; delimiters.
				wr.Write(s.comment.Trim().Replace('\r', ' ').Replace('\n', ' ').Replace(';', ','));
				wr.Write(';');
			}

			wr.WriteLine();
		}

		private void WriteList()
		{
			stations = ActualSurvey().GetStations(false);
			int n = stations.Length;
			wr.WriteLine("Version 5.02");

			Reference es = null;
			for (int i = 0; i < n; i++)
			{
				Station s = stations[i];
				// With equal idx the later reference in the array wins because of >=.
				if (s is Reference && (es == null || s.idx >= es.idx))
					es = (Reference)s;
			}
			if (es != null)
			{
				wr.Write("Trou ");
				if (es.comment != null) wr.Write(es.comment); else wr.Write('?');
				wr.Write(',');
				// e and n are divided by 1e6 and written to 3 decimals; alt is divided by 1000 and
				// written as an integer.
				wr.Write(String.Format(inv,"{0:f3},",es.loc.e/1e6));
				wr.Write(String.Format(inv,"{0:f3},",es.loc.n/1e6));
				wr.Write("{0:d},", es.loc.alt/1000);
				wr.WriteLine("SWISS");
				wr.Write("Entree ");
				wr.WriteLine(es.num.ToString().Replace('.', '_'));
			}

			// UNDEF forces a Param line before the first data line.
			Angle lastDecl = Angle.UNDEF;
			for (int i = 0; i < n; i++)
			{
				Station s = stations[i];
				if (s is Reference) continue;

				// print declination value if it changed
				Angle decl = 0;
				Trip t = Trip.ByIndex(s.trip);
				// A station without a trip borrows the next station's; with neither, declination 0
				// is used.
				if (t == null && i < n - 1) t = Trip.ByIndex(stations[i + 1].trip);
				if (t != null) decl = t.Declination;
				if (decl != lastDecl)
				{
					WriteParam(decl);
					lastDecl = decl;
				}

				WriteData(s, i);
			}
		}

		internal void WriteExport(string name)
		{
			try
			{
                // write VisualTopo .tro file
				using (FileStream stream = File.Open(name, System.IO.FileMode.Create))
				using (TextWriter txt = new StreamWriter(stream, Encoding.Default))
				{
					wr = txt;
					WriteList();
					txt.Close();
				}
			}
			catch
			{
				MessageBox.Show(main.fileError.Text + name);
			}
			// Cleared after success and failure alike.
			wr = null;
			stations = null;
		}
	}

}
