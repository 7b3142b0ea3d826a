/*
 * Places a station's cross-section at a free spot in a drawing's alternate frame, joined to the
 * station by a dashed line. Create prepares the pending element in actual, and Add positions it
 * from a screen click and adds it. The station reference is a cache: Offset and Read clear it, and
 * SetBox finds it again by num through the static survey.
 */
namespace PocketTopo {

using System;
using System.IO;
using System.Drawing;

using PocketTopo;


class XSection : Element {
	internal const byte id = 3;

	Point center;
	ID num;
	Station station;
	int direction;
	Rectangle box;

	internal static XSection actual;
	internal static Survey survey;

	internal static void Create(Survey survey, Station station, bool hor){
		XSection tag = new XSection();
		tag.station = station;
		tag.num = station.num;
		if (hor) {
			tag.direction = -1;
		} else {
			// The angle is kept as 0 to 65535. -1 marks a horizontal section and cannot come from
			// this cast.
			tag.direction = (ushort)(int)station.FwAzimuth;
			Station next = survey.SearchById(station.num.Next());
			if ((next != null) && (next.start == station)) {
				// Between two shots the section faces the bisector of both azimuths: 0x1000 and
				// 0x3000 give 0x1000 + (0x2000 >> 1) = 0x2000.
				tag.direction = (ushort)Angle.AngleBisector(station.FwAzimuth, next.FwAzimuth);
			}
		}
		actual = tag;
	}

	internal static void Add(Drawing list, int x, int y) {
		list.mapping.Screen2AltWorld(x, y, out x, out y);
		actual.center = new Point(x,y);
		actual.SetBox();
		list.Add(actual);
		actual = null; // "tag" must not be reused
		list.mapping.ctrl.Invalidate();
	}


	void SetBox() {
		int size = 0;
		if (station == null) station = survey.SearchById(num);
		if (station != null) {
			Station s = station.cross;
			while (s != null) {
				if (s.dist > size) size = s.dist;
				s = s.next;
			}
		}
		// Builds a square around the centre whose half-side is the longest cross-section shot;
		// with no station or no shots it has zero size.
		box = new Rectangle(center.X - size, center.Y - size, size << 1, size << 1);
	}

	internal override int Distance(int x, int y) {
		// Manhattan distance to the centre.
		return (Math.Abs(x - center.X) + Math.Abs(y - center.Y));
	}

	internal override int Paint(Graphics g, Rectangle clip) {
		if (station == null) SetBox();
		if (station != null && box.IntersectsWith(clip)) {
			int wx1, wy1, wx2, wy2;
			list.mapping.AltWorld2Screen(center.X, center.Y, out wx1, out wy1);
			// The centre is in the alternate frame and the station in the main frame: side view
			// uses d and height, plan view uses x and y.
			if (list.side) {
				list.mapping.World2Screen(station.d, station.h, out wx2, out wy2);
			} else {
				list.mapping.World2Screen(station.x, station.y, out wx2, out wy2);
			}
			g.DrawLine(MainForm.dashed, wx1, wy1, wx2, wy2);
			station.PaintXSection(list.mapping, g, MainForm.shotXs, center.X, center.Y, direction);
			return 1;
		}
		return 0;
	}

	internal override void Offset(int dx, int dy) {
		center.X += dx;
		center.Y += dy;
		// Clearing station makes the next Paint or export run SetBox, which rebuilds the box
		// around the moved centre.
		station = null; // detach
	}

	internal override void Write(FileWriter w) {
		w.w.Write(id);
		w.w.Write(center.X);
		w.w.Write(center.Y);
		if (station != null) num = station.num; // reattach
		num.Write(w);
		w.w.Write(direction);
	}

	/// <summary>
	/// The type byte that Write puts first is not read here; reading starts at the centre.
	/// </summary>
	internal override void Read(FileReader r) {
		int wx = r.r.ReadInt32();
		int wy = r.r.ReadInt32();
		center	= new Point(wx, wy);
		num = ID.Read(r);
		station = null; // attach later
		direction = r.r.ReadInt32();
	}

	internal override void WriteDXF(DXFWriter w, int x0, int y0) {
		Point p;
		if (station == null) SetBox();
		if (station != null) {
			if (list.side) {
				p = new Point(station.d, station.h);
			} else {
				p = new Point(station.x, station.y);
			}
			w.DxfLine(center, p, MainForm.dashed, x0, y0, 0, 0);
			if ((w.opt & DXFWriter.Options.ENS) != 0) {
				station.WriteXSectDXF(w, center.X, center.Y, direction, x0, y0);
			}
		}
	}

	internal override void WriteTherion(TextWriter w, int x0, int y0, int opt) {
		if (station == null) SetBox();
		if (station != null) {
			if (opt == 0) {
				w.Write("POLYLINE ");
				w.WriteLine("CONNECT");
				// Coordinates are written divided by 1000 with y negated; x0 and y0 shift only the
				// centre, not the station position.
				w.Write(String.Format(Exporter.inv, "{0:f3}\t", (center.X + x0) / 1000.0));
				w.WriteLine(String.Format(Exporter.inv, "{0:f3}", (-center.Y - y0) / 1000.0));
				w.Write(String.Format(Exporter.inv, "{0:f3}\t", (list.side ? station.d : station.x) / 1000.0));
				w.WriteLine(String.Format(Exporter.inv, "{0:f3}", (list.side ? -station.h : -station.y) / 1000.0));
			} else if (opt == 1)  {
				w.Write(String.Format(Exporter.inv, "{0:f3}\t", (center.X + x0) / 1000.0));
				w.Write(String.Format(Exporter.inv, "{0:f3}\t", (-center.Y - y0) / 1000.0));
				w.Write(station.num.ToString());
				w.WriteLine();
			} else {
				station.WriteThXSect(w, center.X + x0, center.Y + y0, direction);
			}
		}
	}
}
}
