/*
 * Holds one survey entry: from/to station IDs, distance, azimuth, inclination, roll, trip, flags
 * and an optional comment, plus plotting coordinates filled in elsewhere. Grid edits go through
 * the string properties, which hand a column index and the text to survey.Change. Set and Get use
 * the same column numbering, and Set parses through helpers that report failure in the shared
 * static error flag. The rest of the class draws the entry in the outline, sideview and
 * cross-section views. It also writes the entry to the binary file, plain text, Therion and DXF.
 * Entries link through next, start and cross, and all of them share the static survey.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace PocketTopo
{
	public class Station : IComparable
	{
		/// <summary>
		/// Stored as one byte by Write and Read; hasComment is derived from comment at write time
		/// and is not kept in sync otherwise.
		/// </summary>
		[Flags]
		internal enum Flags : byte
		{
			flipped = 1,
			hasComment = 2,
			invisible = 4,
			special = 8,
			projected = 16,
			readOnly = 128
		};

		internal Flags flags;
		/// <summary>
		/// A to of ID.UNDEF marks an entry with no target station; painting, export and renumbering
		/// treat such entries separately.
		/// </summary>
		internal ID from, to;
		/// <summary>
		/// int.MinValue marks an empty distance field (see SetDist and GetDist).
		/// </summary>
		internal int dist;
		internal short azimuth, incl;
		internal byte roll;
		internal string comment;
		/// <summary>
		/// A negative trip means no trip: the file offset is not applied to it and the text export
		/// leaves the trip column blank.
		/// </summary>
		internal short trip;

		internal ID num;             // Serial number of this station
		internal int x, y, h, d;     // Coordinates of from-station
		internal int idx;            // Row index on the screen

		/// <summary>
		/// A null start means no line is drawn and SetBox falls back to a one-pixel box.
		/// </summary>
		internal Station start;		 // Starting station of this book
		internal int dx, dy, dh, dd; // Relative coordinates

		internal Station next;	     // Next station linked-list
		internal Station cross;      // XSection linked-list

		internal Rectangle olBox;		// Outline bounding box
		internal Rectangle svBox;		// Sideview bounding box

		/// <summary>
		/// Shared result of the last SetNum, SetDist or SetAng call; each of them clears it first.
		/// </summary>
		internal static bool error;
		internal static Survey survey;

		public Station()
		{
			from = ID.UNDEF;
			to = ID.UNDEF;
		}
		
		internal Station(ID f, ID t, short tr)
		{
			from = f;
			to = t;
			trip = tr;
		}

		internal Station(ID f, ID t, int l, Angle d, Angle i, byte r, short tr)
		{
			// An inclination past vertical is folded back: reflected about A180DEG and the azimuth
			// turned by A180DEG, so the same direction is stored with the inclination inside plus
			// or minus A90DEG.
			if (i > Angle.A90DEG || i < -Angle.A90DEG)
			{
				i = Angle.A180DEG - i;
				d = d + Angle.A180DEG;
			}
			from = f;
			to = t;
			dist = l;
			// After folding, the angles are stored as the raw short values of Angle.
			azimuth = (short)d;
			incl = (short)i;
			roll = r;
			comment = null;
			flags = 0;
			trip = tr;
		}

		/// <summary>
		/// Blank text clears the ID to ID.UNDEF without error; text that gives ID.UNDEF leaves val
		/// unchanged and sets error.
		/// </summary>
		internal static void SetNum(ref ID val, string s)
		{
			ID a;
			error = false;
			if (s.TrimStart(null) == "")
			{
				val = ID.UNDEF;
			}
			else
			{
				a = new ID(s);
				if (a != ID.UNDEF)
					val = a;
				else
					error = true;
			}
		}

		/// <summary>
		/// Blank text stores int.MinValue; otherwise the number is scaled by unit and rounded, e.g.
		/// "1.5" with unit 1000 gives 1500. A parse failure leaves val unchanged.
		/// </summary>
		static void SetDist(ref int val, string s, double unit)
		{
			error = false;
			if (s.TrimStart(null) == "")
				val = int.MinValue;
			else
				try
				{
					val = (int) Math.Round(float.Parse(s)*unit);

				}
				catch
				{
					error = true;
				}
		}

		/// <summary>
		/// There is no blank case, so empty text fails in float.Parse, sets error and keeps the old
		/// angle. Input is read in Config.fullCircle units.
		/// </summary>
		static void SetAng(ref short val, string s)
		{
			error = false;
			try
			{
				val = (short) new Angle(float.Parse(s), Config.fullCircle);
			}
			catch
			{
				error = true;
			}
		}

		/// <summary>
		/// Reverses SetDist: 1500 with unit 1000 gives "1.500"; units below 1000 get two decimals.
		/// </summary>
		static string GetDist(int val, double unit)
		{
			if (val == int.MinValue)
			{
				return "";
			}
			else
			{
				double x = val/unit;
				return x.ToString(unit < 1000 ? "f2" : "f3");
			}
		}

		static string GetAng(Angle val)
		{
			return val.ToUnit(Config.fullCircle).ToString("f1");
		}

		/// <summary>
		/// Azimuth is shown unsigned and inclination signed (GetAng), both with one decimal.
		/// </summary>
		static string GetAngU(Angle val)
		{
			return val.ToUnsigned(Config.fullCircle).ToString("f1");
		}

		/// <summary>
		/// The setters do not parse; they pass the grid column (0 here, 1 to 4 below) with the
		/// current database position to survey.Change.
		/// </summary>
		public string From
		{
			get
			{
				return from.ToString();
			}

			set
			{	
				survey.Change(survey.database, survey.database.Position, 0, value);
			}
		}

		public string To
		{
			get
			{
				return to.ToString();
			}

			set
			{
				survey.Change(survey.database, survey.database.Position, 1, value);
			}
		}

		public string Dist
		{
			get
			{
				return GetDist(dist, Config.unit);
			}

			set
			{
				survey.Change(survey.database, survey.database.Position, 2, value);
			}
		}

		public string Azimuth
		{
			get
			{
				return GetAngU(azimuth);
			}

			set
			{
				survey.Change(survey.database, survey.database.Position, 3, value);
			}
		}

		public string Incl
		{
			get
			{
				return GetAng(incl);
			}

			set
			{
				survey.Change(survey.database, survey.database.Position, 4, value);
			}
		}
		
		/// <summary>
		/// Marker for the grid: "*" comment, "+" comment on a read-only entry, "-" read-only
		/// without comment, "" neither.
		/// </summary>
		public string Comment
		{
			get
			{
				if (comment != null)
					return readOnly ? "+" : "*";
				else
					return readOnly ? "-" : "";
			}
		}

		/// <summary>
		/// Each flag property below tests or sets or clears one bit, leaving the others unchanged.
		/// </summary>
		internal bool flipped
		{
			get
			{
				return (flags & Flags.flipped) != 0;
			}
			
			set
			{
				if (value)
				{
					flags = flags | Flags.flipped;
				}
				else
				{
					flags = flags & ~Flags.flipped;
				}
			}
		}

		internal bool projected
		{
			get
			{
				return (flags & Flags.projected) != 0;
			}
			
			set
			{
				if (value)
				{
					flags = flags | Flags.projected;
				}
				else
				{
					flags = flags & ~Flags.projected;
				}
			}
		}

		internal bool invisible
		{
			get
			{
				return (flags & Flags.invisible) != 0;
			}
			
			set
			{
				if (value)
				{
					flags = flags | Flags.invisible;
				}
				else
				{
					flags = flags & ~Flags.invisible;
				}
			}
		}

		internal bool special
		{
			get
			{
				return (flags & Flags.special) != 0;
			}
			
			set
			{
				if (value)
				{
					flags = flags | Flags.special;
				}
				else
				{
					flags = flags & ~Flags.special;
				}
			}
		}

		internal bool readOnly
		{
			get
			{
				return (flags & Flags.readOnly) != 0;
			}
			
			set
			{
				if (value)
				{
					flags = flags | Flags.readOnly;
				}
				else
				{
					flags = flags & ~Flags.readOnly;
				}
			}
		}

		internal virtual void Set(int col, string val)
		{
			switch (col)
			{
				case 0:
					SetNum(ref from, val);
					break;
				case 1:
					SetNum(ref to, val);
					break;
				case 2:
					SetDist(ref dist, val, Config.unit);
					break;
				case 3:
					SetAng(ref azimuth, val);
					break;
				case 4:
					SetAng(ref incl, val);
					break;
				default:
					// Any column past 4 is the comment; empty text stores null, so Write omits it.
					comment = val != "" ? val : null;
					break;
			}
		}

		internal virtual string Get(int col)
		{
			switch (col)
			{
				case 0:
					return From;
				case 1:
					return To;
				case 2:
					return Dist;
				case 3:
					return Azimuth;
				case 4:
					return Incl;
				default:
					// Unlike the Comment property, this returns the full comment text.
					return comment == null ? "" : comment;
			}
		}

		internal Angle RealAzimuth()
		{
			// Adds the trip's declination correction to the stored azimuth.
			return azimuth + Trip.DeclCorrByIndex(trip);
		}

		internal Angle FwAzimuth
		{
			get
			{
				// Zero-length entries have no direction; Angle.UNDEF marks that.
				if (dist == 0)
					return Angle.UNDEF;
				else if (num == from)
					return azimuth + Angle.A180DEG;
				else
					return azimuth;
			}
		}

		internal Angle FwIncl
		{
			get
			{
				if (dist == 0)
					return Angle.UNDEF;
				else if (num == from)
					return -incl;
				else
					return incl;
			}
		}

		internal ID ActualId()
		{
			// Gives the from-station when there is no to-station, or when the entry has length and
			// ID.Dist(to, from) is negative; otherwise the to-station. SetupNew uses it as the
			// from of the next entry.
			return to == ID.UNDEF || dist != 0 && ID.Dist(to, from) < 0 ? from : to;
		}

		/// <summary>
		/// A new entry inherits flipped and projected from prev. In smart mode, when this entry,
		/// prev and third are shots from the same station with mutually close directions, they are
		/// taken as one repeated leg. All three then get the same from and to.
		/// </summary>
		internal void SetupNew(Station prev, Station third, Station fourth)
		{
			from = prev.ActualId();
			if (prev.flipped)
				flags |= Flags.flipped;
			if (prev.projected)
				flags |= Flags.projected;
			if (Config.smartMode && to == ID.UNDEF && prev.to == ID.UNDEF && from == prev.from)
			{
				if (third != null && from == third.from && third.to == ID.UNDEF && Angle.NearTo(this, prev) && Angle.NearTo(this, third) && Angle.NearTo(prev, third))
				{
					// In reverse mode the leg ends at the current station and starts at a new one
					// from NextStat.
					if (Config.reverse)
					{
						to = from;
						from = to.NextStat(survey);
					}
					else if (fourth != null && fourth.to == from && Angle.RevNearTo(this, fourth) && Angle.RevNearTo(prev, fourth) && Angle.RevNearTo(third, fourth))
					{
						to = fourth.from;
					}
					else
					{
						to = from.NextStat(survey);
					}
					prev.from = third.from = from;
					prev.to = third.to = to;
				}
			}
		}

		/// <summary>
		/// Only entries with a from-station and positive length are renumbered. An oldID of
		/// ID.UNDEF matches any entry. Returns true only when an ID actually changed.
		/// </summary>
		internal bool Renumber(ID oldID, ID newID)
		{
			if (from != ID.UNDEF && dist > 0)
			{
				if (to == ID.UNDEF)
				{
					if (oldID == ID.UNDEF || from == oldID)
					{
						if (from != newID)
						{
							from = newID;
							return true;
						}
					}
				}
				else if (to == from.Next())
				{
					if (oldID == ID.UNDEF || from == oldID)
					{
						if (from != newID)
						{
							from = newID;
							to = newID.Next();
							return true;
						}
					}
				}
				else if (to.Next() == from)
				{
					if (oldID == ID.UNDEF || to == oldID)
					{
						if (to != newID)
						{
							to = newID;
							from = newID.Next();
							return true;
						}
					}
				}
			}
			return false;
		}
		
		internal bool ToBack()
		{
			// True for an entry with no to-station in reverse mode, or when ID.Dist(to, from) is
			// positive.
			return to == ID.UNDEF && Config.reverse || ID.Dist(to, from) > 0;
		}

		/// <summary>
		/// Turns an entry with no to-station into a leg, reusing last's stations when last shares
		/// the station, else taking NextStat. An existing leg is reversed by swapping from and to.
		/// Returns false only when from is undefined.
		/// </summary>
		internal bool TurnToBranch(Station last)
		{
			ID tmp;
			if (from != ID.UNDEF)
			{
				if (to == ID.UNDEF)
				{
					if (Config.reverse)
					{
						to = from;
						if (last != null && last.to == to)
							from = last.from;
						else
							from = to.NextStat(survey);
					}
					else
					{
						if (last != null && last.from == from)
							to = last.to;
						else
							to = from.NextStat(survey);
					}
					return true;
				}
				else
				{
					tmp = to;
					to = from;
					from = tmp;
					return true;
				}
			}
			return false;
		}

		public int CompareTo(object obj)
		{
			// Orders by num; obj must be a Station or the cast throws.
			return num.CompareTo(((Station)obj).num);
		}

		/// <summary>
		/// The boxes span from this point to start in both views, so OutlineVisible and
		/// SideviewVisible see the whole line. Without start, a 1x1 box at the point keeps the clip
		/// test working.
		/// </summary>
		internal void SetBox()
		{
			if (start != null)
			{
				olBox = Rectangle.FromLTRB(Math.Min(x, start.x), Math.Min(y, start.y), Math.Max(x, start.x), Math.Max(y, start.y));
				svBox = Rectangle.FromLTRB(Math.Min(d, start.d), Math.Min(h, start.h), Math.Max(d, start.d), Math.Max(h, start.h));
			}
			else
			{
				olBox = Rectangle.FromLTRB(x, y, x+1, y+1);
				svBox = Rectangle.FromLTRB(d, h, d+1, h+1);
			}
		}

		internal void PaintOutline(Mapping m, Graphics g, Pen pen, int showStat)  // painting outline on the Outline-window
		{
			int x0, y0;

			m.World2Screen(x, y, out x0, out y0);

			if (start != null && (flags & Flags.invisible) == 0)
			{
				int x1, y1;
				m.World2Screen(start.x, start.y, out x1, out y1);

				// Pen priority: special turns black into blue, and selection then overrides both.
				if ((flags & Flags.special) != 0 && pen == MainForm.black)
					pen = MainForm.blue;

				if (idx == survey.selectedRow)
					pen = MainForm.selected;
				// A shot without a to-station steeper than A90DEG/2 is drawn dashed only when
				// selected or drawn with shotXs. For any other pen the method returns, skipping
				// the circle and label too.
				if (to == ID.UNDEF && Math.Abs(incl) > Angle.A90DEG >> 1)
				{
					if (idx == survey.selectedRow)
						pen = MainForm.selectedDa;
					else if (pen == MainForm.shotXs)
						pen = MainForm.shotDa;
					else
						return;
				}
				g.DrawLine(pen, x0, y0, x1, y1);
			}

			// Circles need showStat >= 1 and big scale; labels need showStat >= 2 and a positive
			// length.
			if (showStat > 0 && m.BigScale)
			{
				PaintCircle(g, pen, x0, y0);

				if (showStat >= 2 && dist > 0)
				{
					g.DrawString(num.ToString(), MainForm.labelFont, MainForm.blackBrush, x0, y0);
				}
			}
		}

		internal void PaintSideview(Mapping m, Graphics g, Pen pen, int showStat)  // painting sideview on the Sideview-window
		{
			int x0, y0;
	
			m.World2Screen(d, h, out x0, out y0);
			
			if (start != null && (flags & Flags.invisible) == 0)
			{
				int x1, y1;
				m.World2Screen(start.d, start.h, out x1, out y1);
	
				if (idx == survey.selectedRow)
					pen = MainForm.selected;
				// dist*(dist>>4) is about dist²/16 and the right side about (ld²+dh²)/8. A shot is
				// therefore dashed when its projected length is under about 0.71 of its length:
				// dist 1000, ld 500, dh 0 gives 62000 > 31000.
				int ld = d - start.d;
				if (to == ID.UNDEF && dist*(dist >> 4) > ld*(ld >> 3) + dh*(dh >> 3))
				{
					pen = MainForm.shotDa;
					if (idx == survey.selectedRow)
						pen = MainForm.selectedDa;
				}
	
				g.DrawLine(pen, x0, y0, x1, y1);
			}
	
			if (showStat > 0 && m.BigScale)
			{
				PaintCircle(g, pen, x0, y0);
	
				if (showStat >= 2 && dist > 0)
				{
					g.DrawString(num.ToString(), MainForm.labelFont, MainForm.blackBrush, x0, y0);
				}
			}
		}
	
		/// <summary>
		/// The offset is scaled down by factor; dy is subtracted because screen y grows downward.
		/// </summary>
		private void PaintHXSection(Graphics g, Pen pen, int x0, int y0, int factor)  // painting horizontal cross section
		{
			if (Math.Abs(incl) > Angle.A90DEG >> 1)
			{
				pen = MainForm.shotDa;
			}
			g.DrawLine(pen, x0, y0, x0 + dx/factor, y0 - dy/factor);			
		}

		private void PaintVXSection(Graphics g, Pen pen, int x0, int y0, int direction, int factor)  // painting vertical cross section
		{
			int rd, rh;

			// The horizontal offset rd comes from ToRect on dd with the azimuth taken relative to
			// the section direction.
			Angle.ToRect(dd, azimuth - direction, out rd, out rh);
			// Dashed when |rh| exceeds about 5/7 of dist: dist 1000 and rh 800 gives 5600 > 5000.
			if (Math.Abs(rh)*7 > dist*5)
			{
				pen = MainForm.shotDa;
			}
			g.DrawLine(pen, x0, y0, x0 + rd/factor, y0 - dh/factor);
		}
		
		/// <summary>
		/// x and y are in the alternate world frame. A direction of -1 selects the horizontal
		/// section; any other value is used as the section azimuth. The cross list runs through
		/// each member's next field.
		/// </summary>
		internal void PaintXSection(Mapping m, Graphics g, Pen pen, int x, int y, int direction)
		{
			// painting cross sections

			int x0, y0;

			m.AltWorld2Screen(x, y, out x0, out y0);

			if (m.BigScale)
			{
				PaintCircle(g, pen, x0, y0);

				if (Config.showSketchId && dist > 0)
				{
					g.DrawString(num.ToString(), MainForm.labelFont, MainForm.blackBrush, x0, y0);
				}
			}

			Drawing.SetupPen(pen);
			int factor = m.ScaleFactor();

			if (direction == -1)
			{
				for (Station s = cross; s != null; s = s.next)
					s.PaintHXSection(g, pen, x0, y0, factor);
			}
			else
			{
				for (Station s = cross; s != null; s = s.next)
					s.PaintVXSection(g, pen, x0, y0, direction, factor);
			}
		}

		internal static void PaintCircle(Graphics g, Pen pen, int x, int y)
		{
			// Radius 4 with thick lines, otherwise 2.
			if (Config.thickLines)
				g.DrawEllipse(pen, x-4, y-4, 8, 8);
			else
				g.DrawEllipse(pen, x-2, y-2, 4, 4);
		}

		/// <summary>
		/// Relies on olBox and svBox from SetBox, so SetBox must run after the coordinates change.
		/// </summary>
		internal bool OutlineVisible(Rectangle clip)
		{
			return olBox.IntersectsWith(clip);
		}

		internal bool SideviewVisible(Rectangle clip)
		{
			return svBox.IntersectsWith(clip);
		}

		internal void PrepWrite(FileWriter w)
		{
			from.PrepWrite(w);
			to.PrepWrite(w);
		}

		/// <summary>
		/// Record layout: from, to, int32 dist, int16 azimuth and inclination, flag byte, roll
		/// byte, int16 trip, then the comment only when hasComment is set. Non-negative trips are
		/// stored relative to tripOffs, which Read adds back.
		/// </summary>
		internal void Write(FileWriter w, int tripOffs)
		{
			from.Write(w);
			to.Write(w);
			w.w.Write(dist);
			w.w.Write(azimuth);
			w.w.Write(incl);
			Flags f = flags;
			if (comment != null)
				f |= Flags.hasComment;
			else
				f &= ~Flags.hasComment;
			w.w.Write((byte) f);
			w.w.Write(roll);
			short tr = trip;
			if (tr >= 0)
				tr -= (short) tripOffs;
			w.w.Write(tr);
			if (comment != null)
				w.w.Write(comment);
		}

		internal void Read(FileReader r, int tripOffs)
		{
			from = ID.Read(r);
			to = ID.Read(r);
			dist = r.r.ReadInt32();
			azimuth = r.r.ReadInt16();
			incl = r.r.ReadInt16();
			// Version 1 records hold only the IDs and geometry; flags, roll and trip default to
			// zero, and trip 0 then still gets tripOffs added.
			if (r.version >= 2)
			{
				flags = (Flags) r.r.ReadByte();
				roll = r.r.ReadByte();
				trip = r.r.ReadInt16();
				if ((flags & Flags.hasComment) != 0)
					comment = r.r.ReadString();
			}
			else
			{
				flags = 0;
				roll = 0;
				trip = 0;
			}
			if (trip >= 0)
				trip += (short) tripOffs;
		}

		/// <summary>
		/// The out parameters shadow the fields of the same names. The long casts keep the squares
		/// from overflowing int. Azimuth is measured from the y axis toward x, has the trip
		/// declination removed and is wrapped into 0 to 2π. A zero vector returns all zeros.
		/// </summary>
		internal void GetAvDirection(out float dist, out float azimuth, out float incl, bool rev)
		{
			// calculates average direction vector of this network station

			int x = dx, y = dy, h = dh;

			dist = (float) Math.Sqrt(x*(long)x + y*(long)y + h*(long)h);
			if (dist > 0)
			{
				if (rev)
				{
					x = -x;
					y = -y;
					h = -h;
				}
				azimuth = (float) Math.Atan2(x, y);
				azimuth = azimuth - (float) (Trip.DeclCorrByIndex(trip).ToRad());
				if (azimuth < 0)
					azimuth = azimuth + 2*(float)Math.PI;
				incl = (float) Math.Atan2(h, Math.Sqrt(x*(long)x + y*(long)y));

			}
			else
				azimuth = incl = 0;

		}

		/// <summary>
		/// Aligns IDs on the dot: text with a dot at index l is right-padded to l+6 characters,
		/// then everything is left-padded to 12. For example "1.2" becomes seven characters before
		/// the left padding.
		/// </summary>
		internal static void WriteNum(TextWriter w, ID val)
		{
			string s = val.ToString();
			int l = s.IndexOf(".");
			if (l > 0)
				s = s.PadRight(l + 6);
			w.Write(s.PadLeft(12));
		}

		internal static void WriteDist(TextWriter w, int val, double unit)
		{
			// Eight blanks keep the column width for an empty distance.
			if (val == int.MinValue)
				w.Write("        ");
			else
				w.Write(string.Format(Exporter.inv, unit < 1000 ? "{0,8:f2}" : "{0,8:f3}", val/unit));
		}

		internal static void WriteAngle(TextWriter w, Angle val, int unit)
		{
			// A unit of 0 means the configured Config.fullCircle.
			if (unit == 0)
				unit = Config.fullCircle;
			w.Write(string.Format(Exporter.inv, "{0,8:f2}", val.ToUnit(unit)));
		}

		internal static void WriteAngleU(TextWriter w, Angle val, int unit)
		{
			if (unit == 0)
				unit = Config.fullCircle;
			w.Write(string.Format(Exporter.inv, "{0,8:f2}", val.ToUnsigned(unit)));
		}

		internal static void WriteComment(TextWriter w, string str)
		{
			w.Write('\"');
			// Backslashes are escaped first so the escapes added next are not doubled; line feeds
			// are dropped.
			str = str.Replace("\\", "\\\\");
			str = str.Replace("\"", "\\\"");
			str = str.Replace("\r", "\\r");
			str = str.Replace("\n", "");
			w.Write(str);
			w.Write('\"');
		}

		internal void WriteText(TextWriter w, int tripOffs)
		{
			WriteNum(w, from);
			WriteNum(w, to);
			WriteDist(w, dist, Config.unit);
			WriteAngleU(w, azimuth, 0);
			WriteAngle(w, incl, 0);
			if (trip >= 0)
				w.Write("  [{0:d}]  ", trip - tripOffs + 1);
			else
				w.Write("       ");
			// Only one flag marker is written, with priority invisible, projected, flipped, then
			// special.
			if (invisible)
				w.Write("~ ");
			else if (projected)
				w.Write("= ");
			else if (flipped)
				w.Write("< ");
			else if (special)
				w.Write(". ");
			else
				w.Write("  ");
			if (comment != null)
				WriteComment(w, comment);
			w.WriteLine();
		}

		internal void WriteTherion(TextWriter w)
		{
			// Entries with neither a to-station nor length are skipped. The vector is reversed for
			// legs whose own station is their from. Radians become degrees and the distance is
			// divided by 1000.
			if (to != ID.UNDEF || dist != 0)
			{
				w.Write(from.ToString());
				w.Write("\t");
				w.Write(to.ToString());
				w.Write("\t");
				float dist, az, incl;
				GetAvDirection(out dist, out az, out incl, to != ID.UNDEF && num == from);
				w.Write(string.Format(Exporter.inv, "{0:f2}\t", az*360/(2*Math.PI)));
				w.Write(string.Format(Exporter.inv, "{0:f2}\t", incl*360/(2*Math.PI)));
				w.Write(string.Format(Exporter.inv, "{0:f3}\t", dist/1000.0));
				w.Write(flipped ? "<" : ">");
				w.WriteLine();
			}
		}

		internal void WriteThShot(TextWriter w, bool side)
		{
			if (start != null)
			{
				// The y and h values are negated on output; side selects sideview (d, h) over
				// outline (x, y) coordinates.
				w.Write(string.Format(Exporter.inv, "{0:f3}\t", (side ? start.d : start.x)/1000.0));
				w.Write(string.Format(Exporter.inv, "{0:f3}\t", -(side ? start.h : start.y)/1000.0));
				w.Write(string.Format(Exporter.inv, "{0:f3}\t", (side ? d : x)/1000.0));
				w.WriteLine(string.Format(Exporter.inv, "{0:f3}", -(side ? h : y)/1000.0));
			}
		}

		internal void WriteThStation(TextWriter w, bool side)
		{
			w.Write(string.Format(Exporter.inv, "{0:f3}\t", (side ? d : x)/1000.0));
			w.Write(string.Format(Exporter.inv, "{0:f3}\t", -(side ? h : y)/1000.0));
			w.Write(num.ToString());
			w.WriteLine();
		}

		/// <summary>
		/// Writes one line per cross-list member from the section centre, using the same geometry
		/// as PaintHXSection and PaintVXSection without scaling.
		/// </summary>
		internal void WriteThXSect(TextWriter w, int x, int y, int direction)
		{
			if (direction == -1)
			{
				for (Station s = cross; s != null; s = s.next)
				{
					w.Write(string.Format(Exporter.inv, "{0:f3}\t", x/1000.0));
					w.Write(string.Format(Exporter.inv, "{0:f3}\t", -y/1000.0));
					w.Write(string.Format(Exporter.inv, "{0:f3}\t", (x + s.dx)/1000.0));
					w.WriteLine(string.Format(Exporter.inv, "{0:f3}", -(y - s.dy)/1000.0));
				}
			}
			else
			{
				for (Station s = cross; s != null; s = s.next)
				{
					int rd, rh;
					Angle.ToRect(s.dd, s.azimuth - direction, out rd, out rh);
					w.Write(string.Format(Exporter.inv, "{0:f3}\t", x/1000.0));
					w.Write(string.Format(Exporter.inv, "{0:f3}\t", -y/1000.0));
					w.Write(string.Format(Exporter.inv, "{0:f3}\t", (x + rd)/1000.0));
					w.WriteLine(string.Format(Exporter.inv, "{0:f3}", -(y - s.dh)/1000.0));
				}
			}
		}

		internal void WriteDXF(DXFWriter w, Pen pen)
		{
			Point p0, p1;
			// The local d shadows the field, so the field is read as this.d.
			int d;

			if ((w.opt & DXFWriter.Options.SIDE) != 0)
			{
				p1 = new Point(this.d, h);
				if (start != null && (flags & Flags.invisible) == 0)
				{
					p0 = new Point(start.d, start.h);
					d = this.d - start.d;
					// Same dash tests as PaintSideview and PaintOutline; here a steep shot stays
					// drawn with a dashed pen rather than being skipped.
					if (to == ID.UNDEF && dist*(dist >> 4) > d*(d >> 3) + dh*(dh >> 3))
						pen = MainForm.shotDa;
					w.DxfLine(p0, p1, pen, 0, 0, 0, 0);
				}
			}
			else
			{
				p1 = new Point(x, y);
				if (start != null && (flags & Flags.invisible) == 0)
				{
					p0 = new Point(start.x, start.y);
					if (to == ID.UNDEF && Math.Abs(incl) > Angle.A90DEG >> 1)
						pen = MainForm.shotDa;
					w.DxfLine(p0, p1, pen, 0, 0, 0, 0);
				}
			}
			// Only entries with a to-station get a circle, and a label when ENL is set and the
			// length is positive.
			if (to != ID.UNDEF)
			{
				w.DxfCircle(p1, MainForm.shotRd, 0, 0);
				if ((w.opt & DXFWriter.Options.ENL) != 0 && dist > 0)
				{
					w.DxfText(p1, num.ToString(), 0, 0);
				}
			}
		}

		internal void WriteXSectDXF(DXFWriter w, int x, int y, int direction, int x0, int y0)
		{
			Point p0 = new Point(x, y), p1;
			Pen pen;

			// x0 and y0 are passed through to every DXF call as an offset for this section.
			w.DxfCircle(p0, MainForm.shotRd, x0, y0);

			// Cross-section lines are written only with the ENX option, using the same dash rules
			// as the painted sections.
			if ((w.opt & DXFWriter.Options.ENX) != 0)
			{
				if (direction == -1)
				{
					for (Station s = cross; s != null; s = s.next)
					{
						p1 = new Point(x + s.dx, y - s.dy);
						pen = MainForm.shotXs;
						if (Math.Abs(s.incl) > Angle.A90DEG >> 1)
							pen = MainForm.shotDa;
						w.DxfLine(p0, p1, pen, x0, y0, x0, y0);
					}
				}
				else
				{
					int rd, rh;
					for (Station s = cross; s != null; s = s.next)
					{
						Angle.ToRect(s.dd, s.azimuth - direction, out rd, out rh);
						p1 = new Point(x + rd, y - s.dh);
						pen = MainForm.shotXs;
						if (Math.Abs(rh)*7 > s.dist*5)
							pen = MainForm.shotDa;
						w.DxfLine(p0, p1, pen, x0, y0, x0, y0);
					}
				}
			}
			if ((w.opt & DXFWriter.Options.ENL) != 0 && dist > 0)
			{
				w.DxfText(p0, num.ToString(), x0, y0);
			}
		}
	}
}
