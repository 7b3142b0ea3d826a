/*
 * Sketch elements chained in a Drawing's linked list, plus an importer for Toporobot files.
 * Polygon holds a mouse-drawn stroke in alt-world coordinates and thins it out while it is drawn.
 * It can paint, move, save, load and export itself to DXF and Therion. Delete is a placeholder
 * that hides an earlier element instead of removing it. ToporobotImp parses a Toporobot file, then
 * copies its references, trips and series into the current survey as references, legs and splay
 * shots, adding trips before series because legs look up the trip indices.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace PocketTopo
{
	// *************************************************
	// ******** Sketch element, as part of Drawing *****
	// *************************************************

	abstract class Element
	{
		/// <summary>
		/// Elements are chained through next; list is the owning Drawing whose mapping converts
		/// coordinates, and hidden is set on an element when a Delete placeholder refers to it.
		/// </summary>
		internal Element next;
		internal Drawing list;
		internal Boolean hidden;

		internal abstract int Distance(int x, int y);
		internal abstract int Paint(Graphics g, Rectangle clip);
		internal abstract void Offset(int dx, int dy);
		internal abstract void Write(FileWriter w);
		internal abstract void Read(FileReader r);
		internal abstract void WriteDXF(DXFWriter w, int x0, int y0);
		internal abstract void WriteTherion(TextWriter w, int x0, int y0, int opt);
	}

	// *************************************************
	// ******** Polygon, Polyline and Point element *****
	// *************************************************

	class Polygon : Element
	{
		internal const byte id = 1;
		private Point[] points;
		private Pen pen;
		private Rectangle box;

		// geometry operations
		private static Point left, right, last, temp;
		/// <summary>
		/// Cross product of a→b and a→c: its sign tells on which side of the line through a and b
		/// the point c lies, and 0 means collinear. E.g. a=(0,0), b=(10,0), c=(5,3) gives 3*10 -
		/// 5*0 = 30.
		/// </summary>
		private static int Orientation(Point a, Point b, Point c)
		{
			return (c.Y - a.Y) * (b.X - a.X) - (c.X - a.X) * (b.Y - a.Y);
		}

		// Allocate new element from input by mouse
		internal static Polygon AddNew(Drawing list, int x, int y, Pen pen)
		{
			// Starts a stroke with one converted point and sets the shared last and temp to it, so
			// the next AddPoint opens a fresh segment. The repainted screen area is the 1x1 box
			// moved up and left by one pixel and widened.
			list.mapping.Screen2AltWorld(x, y, out x, out y);
			Polygon line = new Polygon();
            Point[] p = { new Point(x, y) };
            line.points = p;
			temp = last = p[0];
			line.pen = pen;
			Rectangle box = new Rectangle(x, y, 1, 1);
			line.box = box;
			list.Add(line);
			list.mapping.AltWorld2Screen(box, ref box);
			box.X -= 1;
			box.Y -= 1;
			box.Width += 3;
			box.Height += 2;
			list.mapping.ctrl.Invalidate(box);
			return line;
		}

		// Add a new point to element created by mouse
		internal void AddPoint(int x, int y)
		{
			// The static last, temp, left and right are shared by all polygons, so AddNew must
			// come first and only one stroke can be in progress. The final vertex follows the
			// mouse while new points stay inside the wedge from last through left and right. Once
			// a point leaves it, temp is fixed as the new start and a slot is appended. A point
			// equal to temp changes nothing.
			list.mapping.Screen2AltWorld(x, y, out x, out y);
			if (x != temp.X || y != temp.Y)
			{
				Point p = new Point(x, y);

				// A point on the outer side of either wedge edge ends the open segment: temp
				// becomes the fixed vertex, and the else branch below appends a slot.
				if (last != temp && (Orientation(last, left, p) < 0 || Orientation(last, right, p) > 0))
					last = temp;

				int dx = p.X - last.X;
				int dy = p.Y - last.Y;
				// d is half of mapping.ScaleFactor(); l and r are p shifted sideways by d across
				// the direction of travel. E.g. d=5, last=(90,50), p=(100,50): dx=10, dy=0, so
				// l=(100,45), r=(100,55). A diagonal move shifts both coordinates.
				int d = list.mapping.ScaleFactor() >> 1;

				Point l = p, r = p;
				if (dx > 0) { l.Y -= d; r.Y += d; };
				if (dx < 0) { l.Y += d; r.Y -= d; };
				if (dy > 0) { l.X += d; r.X -= d; };
				if (dy < 0) { l.X -= d; r.X += d; };

				if (last != temp)
				{
					// Inside an open segment the wedge only narrows: an edge moves to l or r only
					// when that point lies further inside than the edge did.
					if (Orientation(last, left, l) > 0) left = l;
					if (Orientation(last, right, r) < 0) right = r;
				}
				else
				{
					// New segment: the wedge restarts around p and points grows by one slot, which
					// p fills below.
					left = l;
					right = r;

					int n = points.Length;
					Point[] newpoints = new Point[n + 1];
					Array.Copy(points, newpoints, n);
					points = newpoints;
				}

				// The final slot always holds the latest point, replacing the tentative one while
				// its segment is still open.
				points[points.Length - 1] = p;

				// The element box grows by the span from last to p; the repaint area also takes in
				// temp so the line drawn to the replaced point is erased.
				Rectangle box = Rectangle.FromLTRB(Math.Min(x, last.X), Math.Min(y, last.Y), Math.Max(x, last.X), Math.Max(y, last.Y));
				this.box = Rectangle.Union(this.box, box);

				if (!box.Contains(temp))
					box = Rectangle.Union(box, new Rectangle(temp.X, temp.Y, 1, 1));

				list.mapping.AltWorld2Screen(box, ref box);
				box.X -= 1;
				box.Y -= 1;
				box.Width += 2;
				box.Height += 2;
				list.mapping.ctrl.Invalidate(box);

				temp = p;
			}
		}


		internal override int Distance(int x, int y)
		{
			// Sum of |dx| and |dy| to the nearest vertex only, not to the segments between; e.g.
			// (3,4) against a vertex at (0,0) scores 7. With no points the result stays
			// int.MaxValue.
			int mind = int.MaxValue;
			for (int i = 0; i < points.Length; i++)
			{
                int d = Math.Abs(x - points[i].X) + Math.Abs(y - points[i].Y);
				if (d < mind) mind = d;
			}
			return mind;
		}

		internal override int Paint(Graphics g, Rectangle clip)
		{
            // Nothing is drawn when the box misses clip. Vertices are converted with
            // AltWorld2Screen and joined in order; a single point becomes a one-pixel-long line so
            // it still shows.
            if (box.IntersectsWith(clip))
			{
				Drawing.SetupPen(pen);
				int x0, y0, x1, y1;
				list.mapping.AltWorld2Screen(points[0].X, points[0].Y, out x0, out y0);
				if (points.Length > 1)
				{
					for (int i = 1; i < points.Length; i++)
					{
						list.mapping.AltWorld2Screen(points[i].X, points[i].Y, out x1, out y1);
						g.DrawLine(pen, x0, y0, x1, y1);
						x0 = x1;
						y0 = y1;
					}
				}
				else
				{
					// single point
					g.DrawLine(pen, x0, y0, x0 + 1, y0);
				}

				return 1;
			}
			else
				return 0;
		}

		/// <summary>
		/// The box moves with the points so the clip test in Paint stays right.
		/// </summary>
		internal override void Offset(int dx, int dy)
		{
			for (int i = 0; i < points.Length; i++)
			{
				points[i].X += dx;
				points[i].Y += dy;
			}
			box.X += dx;
			box.Y += dy;
		}

		internal override void Write(FileWriter w)
		{
			// Layout: id byte, point count, X and Y per point, then pen code 1 to 5 for black,
			// gray, brown, blue, red; any other pen, green included, is written as 6.
			w.w.Write(id);
			w.w.Write(points.Length);
			for (int i = 0; i < points.Length; i++)
			{
				w.w.Write(points[i].X);
				w.w.Write(points[i].Y);
			}

			if (pen == MainForm.black) w.w.Write((byte)1);
			else if (pen == MainForm.gray) w.w.Write((byte)2);
			else if (pen == MainForm.brown) w.w.Write((byte)3);
			else if (pen == MainForm.blue) w.w.Write((byte)4);
			else if (pen == MainForm.red) w.w.Write((byte)5);
			else w.w.Write((byte)6);
		}

		internal override void Read(FileReader r)
		{
			// Reading starts at the count, so the id byte written by Write must already be
			// consumed. The box is rebuilt from the extreme coordinates, and code 6 or any unknown
			// code reads back as green.
			int n = r.r.ReadInt32();
			points = new Point[n];
			int
				minx = int.MaxValue,
				miny = int.MaxValue,
				maxx = int.MinValue,
				maxy = int.MinValue;
			for (int i = 0; i < n; i++)
			{
				int x = r.r.ReadInt32();
				int y = r.r.ReadInt32();
				points[i].X = x;
				points[i].Y = y;
				if (x < minx) minx = x;
				if (x > maxx) maxx = x;
				if (y < miny) miny = y;
				if (y > maxy) maxy = y;
			}
			box = Rectangle.FromLTRB(minx, miny, maxx, maxy);

			n = r.r.ReadByte();
			if (n == 1) pen = MainForm.black;
			else if (n == 2) pen = MainForm.gray;
			else if (n == 3) pen = MainForm.brown;
			else if (n == 4) pen = MainForm.blue;
			else if (n == 5) pen = MainForm.red;
			else pen = MainForm.green;
		}

		internal override void WriteDXF(DXFWriter w, int x0, int y0)
		{
			// Two or more points go out as a polygon with one vertex each, a lone point as a DXF
			// point; x0 and y0 are handed to the writer.
			if (points.Length > 1)
			{
				w.DxfPolygon(pen);
				for (int i = 0; i < points.Length; i++)
					w.DxfVertex(pen, points[i], x0, y0);
				w.DxfEnd();
			}
			else
			{
				w.DxfPoint(points[0], pen, x0, y0);
			}
		}

		internal override void WriteTherion(TextWriter w, int x0, int y0, int opt)
		{
			// Only opt 0 produces output: a POLYLINE line with the colour name, then X and negated
			// Y per point, each shifted by x0 or y0 and divided by 1000. E.g. X=1500, x0=500 gives
			// 2.000.
			if (opt == 0)
			{
				w.Write("POLYLINE ");
				if (pen == MainForm.red) w.WriteLine("RED");
				else if (pen == MainForm.blue) w.WriteLine("BLUE");
				else if (pen == MainForm.gray) w.WriteLine("GRAY");
				else if (pen == MainForm.brown) w.WriteLine("BROWN");
				else if (pen == MainForm.green) w.WriteLine("GREEN");
				else w.WriteLine("BLACK");
				for (int i = 0; i < points.Length; i++)
				{
					w.Write(String.Format(Exporter.inv, "{0:f3}\t",(points[i].X+x0)/1000.0));
					w.WriteLine(String.Format(Exporter.inv, "{0:f3}", -(points[i].Y+y0)/1000.0));
				}
			}
		}
	}

	// *************************************************
	// ******** Deleted element (placeholder) **********
	// *************************************************

	class Delete : Element
	{
		/// <summary>
		/// The deleted element stays in the list; every method here except Read sets its hidden
		/// flag. The placeholder reports the largest distance, paints nothing and writes no data of
		/// its own.
		/// </summary>
		private Element deleted;

		/// <summary>
		/// The whole control is repainted because Element keeps no box for the hidden target.
		/// </summary>
		internal static void AddNew(Drawing list, Element e)
		{
			Delete del = new Delete();
			del.deleted = e;
			list.Add(del);
			list.mapping.ctrl.Invalidate();
		}

		internal override int Distance(int x, int y)
		{
			deleted.hidden = true;
			return int.MaxValue;
		}

		internal override int Paint(Graphics g, Rectangle clip)
		{
			deleted.hidden = true;
			return 0;
		}

		internal override void Offset(int dx, int dy)
		{
			deleted.hidden = true;
		}

		internal override void Write(FileWriter w)
		{
			deleted.hidden = true;
		}

		internal override void Read(FileReader r)	{}

		internal override void WriteDXF(DXFWriter w, int x0, int y0)
		{
			deleted.hidden = true;
		}

		internal override void WriteTherion(TextWriter w, int x0, int y0, int opt)
		{
			deleted.hidden = true;
		}
	}

	// *************************************************
	// ******** Import Toporobot *.pl? file **************
	// *************************************************

	class ToporobotImp : Importer
	{
		public override void Install()
		{
			MenuItem item = new MenuItem();
			item.Text = "Toporobot...";
			item.Click += new EventHandler(menu_Click);
			AddMenuItem(item);
		}

		private void menu_Click(Object sender, EventArgs e)
		{
			// Proceeds only when SaveActual returns true. After a confirmed file choice the
			// current data is reset before reading, and Update runs whether the import succeeded
			// or not.
			if (SaveActual())
			{
				ToporobotForm file = new ToporobotForm(null);
				if (file.openFileDialog.ShowDialog() == DialogResult.OK)
				{
					Reset();
					ReadImport(file.openFileDialog.FileName);
					Update();
				}
			}
		}

		private void AddXSections(Toporobot tr, Toporobot.Series s, int ser, int num, Survey survey)
		{
			// Adds splay shots at station num of series ser: the station's explicit lines if it
			// has them, otherwise one shot for each positive left, right, up and down value.
			// Lengths are scaled by 1000, so 1.25 becomes 1250.
			ID id = new ID(ser, num);

			// get current station data
			Toporobot.Station st = (Toporobot.Station)s.stations[num];
			Toporobot.Code cd = (Toporobot.Code)tr.codes[st.code];
			short trip = (short)((Toporobot.Trip)tr.trips[st.trip]).idx;

			if (st.lines != null)
			{
				for (int i = 0; i < st.lines.Count; i++)
				{
					Toporobot.Line line = (Toporobot.Line)st.lines[i];
					Station exp = new Station(id, ID.UNDEF, (int)Math.Round(line.dist * 1000), Toporobot.AziAngle(line.azimuth, cd.aziUnit), Toporobot.InclAngle(line.incl, cd.inclUnit, line.dist), 0, trip);
					survey.AddStation(exp);
				}
			}
			else
			{
				// get next station data
				Toporobot.Station stb = null;
				// st.dist belongs to the leg arriving here and stb to the next leg. Both
				// directions are bisected when both legs have length, otherwise the one with
				// length is used. With neither, no LRUD shots are added.
				if (num < s.length) stb = (Toporobot.Station)s.stations[num + 1];

				// limit comes from this station's code, read before cd is replaced by the next
				// station's code.
				Angle limit = new Angle(cd.limit,400);
				Angle az = Toporobot.AziAngle(st.azimuth,cd.aziUnit);
				Angle dip = Toporobot.InclAngle(st.incl,cd.inclUnit,st.dist);
				if (stb != null && stb.dist > 0)
				{
					cd = (Toporobot.Code)tr.codes[stb.code];
					Angle azb = Toporobot.AziAngle(stb.azimuth,cd.aziUnit);
					Angle dipb = Toporobot.InclAngle(stb.incl,cd.inclUnit,stb.dist);
					if (st.dist > 0)
					{
						az = Angle.AngleBisector(az, azb);
						dip = Angle.AngleBisector(dip, dipb);
					}
					else
					{
						az = azb;
						dip = dipb;
					}
				}
				else if (st.dist == 0)
					return;
				// When the legs are steep to within the code's limit of vertical, up and down are
				// written as true vertical.
				if (Math.Abs((int)dip) >= Angle.A90DEG - limit) dip = 0;

				if (st.left > 0)
				{
					// Left and right are horizontal, a quarter turn either side of az; up and down
					// turn dip by a quarter turn within the vertical plane of az.
					Station exp = new Station(id, ID.UNDEF, (int)Math.Round(st.left * 1000), az - Angle.A90DEG, 0, 0, trip);
					survey.AddStation(exp);
				}
				if (st.right > 0)
				{
					Station exp = new Station(id, ID.UNDEF, (int)Math.Round(st.right * 1000), az + Angle.A90DEG, 0, 0, trip);
					survey.AddStation(exp);
				}
				if (st.up > 0)
				{
					Station exp = new Station(id, ID.UNDEF, (int)Math.Round(st.up * 1000), az, dip + Angle.A90DEG, 0, trip);
					survey.AddStation(exp);
				}
				if (st.down > 0)
				{
					Station exp = new Station(id, ID.UNDEF, (int)Math.Round(st.down * 1000), az, dip - Angle.A90DEG, 0, trip);
					survey.AddStation(exp);
				}
			}
		}

		private Station NewBranch(Toporobot tr, int s1, int n1, int s2, int n2, double dist, double azimuth, double incl, int cx, int tx)
		{
			// Zero-length legs get zero angles and need no code lookup; a negative n1 means no
			// start station. A negative tx leaves trip at -1, otherwise the index stored by
			// GetData is used. A leg whose code has a negative limit is marked invisible.
			Angle azm = 0, dip = 0;
			Toporobot.Code cd = null;
			if (dist > 0)
			{
				cd = (Toporobot.Code)tr.codes[cx];
				azm = Toporobot.AziAngle(azimuth,cd.aziUnit);
				dip = Toporobot.InclAngle(incl,cd.inclUnit,dist);
			}
			ID from = (n1 < 0) ? ID.UNDEF : new ID(s1, n1);
			ID to = new ID(s2, n2);
			short trip = -1;
			if (tx >= 0)
			{
				trip = (short)((Toporobot.Trip)tr.trips[tx]).idx;
			}
			Station x = new Station(from, to, (int)Math.Round(dist * 1000), azm, dip, 0, trip);
			if (dist > 0 && cd.limit < 0) x.invisible = true;
			return x;
		}

		private void GetData(Toporobot tr)
		{
			Survey survey = ActualSurvey();

			// Index 0 of refs, trips and series is skipped and null slots are gaps; coordinates
			// are scaled by 1000.
			for (int r = 1; r < tr.refs.Count; r++)
			{
				if (tr.refs[r] != null)
				{
					Toporobot.Reference tref = (Toporobot.Reference)tr.refs[r];
					Reference nref = new Reference(new ID(tref.ser, tref.num), new MetricLocation((long)(tref.e * 1000), (long)(tref.n * 1000), (int)(tref.h * 1000)));
					nref.comment = tref.comment;
					survey.AddReference(nref);
				}
			}

			for (int t = 1; t < tr.trips.Count; t++)
			{
				if (tr.trips[t] != null)
				{
					Toporobot.Trip xtrip = (Toporobot.Trip)tr.trips[t];
					Trip trip = new Trip();

					// A zero month or day becomes 1 so the DateTime can be built.
					trip.Date = new DateTime(xtrip.year,xtrip.month==0?1:xtrip.month,xtrip.day==0?1:xtrip.day);

					String comment = xtrip.name1 + "\r\n" + xtrip.name2;
					if (xtrip.comment != null) comment += "\r\n" + xtrip.comment;
					trip.Comment = comment;

					trip.AutoDecl = xtrip.auto;
					trip.DeclCorr = new Angle(-xtrip.aziOffs,400);

					// The survey's trip index is stored back on the Toporobot trip for NewBranch
					// and AddXSections, which is why trips are added before series.
					xtrip.idx = survey.AddTrip(trip);
				}
			}

			for (int s = 1; s < tr.series.Count; s++)
			{
				if (tr.series[s] != null)
				{
					Toporobot.Series ser = (Toporobot.Series)tr.series[s];

					// A series that does not start at its own station 0, or that has a name, gets
					// a zero-length leg from its start station carrying the name.
					if (
						ser.startSer != s ||
						ser.startNum != 0 ||
						ser.name != null)
					{
						Station exp = NewBranch(tr, ser.startSer, ser.startNum, s, 0, 0, 0, 0, -1, -1);
						exp.comment = ser.name;
						survey.AddStation(exp);
					}

					AddXSections(tr, ser, s, 0, survey); // 1st station may have cross-section

					// Station st gets the leg from st-1 built from its own reading, then its
					// cross-sections.
					for (int st = 1; st <= ser.length; st++)
					{
						Toporobot.Station stat = (Toporobot.Station)ser.stations[st];
						Station exp = NewBranch(tr, s, st-1, s, st, stat.dist, stat.azimuth, stat.incl, stat.code, stat.trip);
						exp.comment = stat.comment;
						survey.AddStation(exp);

						AddXSections(tr, ser, s, st, survey); // last station may have cross-section
					}

					// A series not ending on its own last station is joined to its end station by
					// a zero-length leg.
					if (
						ser.endSer != s ||
						ser.endNum != ser.length)
					{
						Station last = NewBranch(tr, s, ser.length, ser.endSer, ser.endNum, 0, 0, 0, -1, -1);
						survey.AddStation(last);
					}
				}
			}
		}

        // read data from the file
        internal bool ReadImport(string name)
        {
            // The file is decoded with MacEncoding. Survey changes are bracketed by Open and
            // Close, and a null parse result returns false without touching the survey.
            try
            {
                Toporobot tr = null;
                using (FileStream stream = File.OpenRead(name))
                using (TextReader txt = new StreamReader(stream, new MacEncoding()))
                    tr = Toporobot.Read(txt);
                if (tr != null)
                {
                    Open();
                    GetData(tr);
                    Close();
                    return true;
                }
            }
            catch
            {
                // What was read so far stays, counted as changed.
                Close();
                MessageBox.Show(main.fileError.Text + name);
            }
            return false;
        }

	}


}
