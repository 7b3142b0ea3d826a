/*
 * Reads and writes a fixed-column Toporobot text format. Read passes every line to ReadLine, which
 * uses the key and reference fields to build reference points, trips, codes, series and their
 * stations. Parenthesised TID lines become comments, shot lines or name extensions on the record
 * last held in actual. Write emits the same lists back in the same columns, using LineHeader for
 * every line prefix and CommentLines for wrapped comments and running sub-numbers. The Add methods
 * find or create entries, and all lists leave index 0 empty so a list position equals the number
 * written. AziAngle and InclAngle turn a reading plus a unit code into an Angle.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections;

namespace PocketTopo
{
	/** Toporobot-Textdatei Funktionen */
	public class Toporobot
	{
		/**
		 * Datenstrukturen - fuer Laden/Bearbeiten/Speichern 
		 */
		internal static CultureInfo inv = CultureInfo.InvariantCulture;

		/* Fixpunkte */
		internal class Reference
		{
			internal string name; /* Name von TID5 */
			internal double e;    /* Ostkoordinate in TID7 */
			internal double n;	  /* Nordkoordinate in TID7 */
			internal double h;    /* Höhe in TID7 */
			internal int ser;     /* TID8 */
			internal int num;     /* TID8 */
			internal string comment; /* Comment from TIDxx layers */
		}

		/* Anlass */
		internal class Trip
		{
			internal int idx;     /* TID2 */
			internal int day;     /* TID12 */
			internal int month;   /* TID12 */
			internal int year;    /* TID12 */
			internal string name1;/* TID13 */
			internal string name2;/* TID14 */
			internal bool auto;   /* TID21 */
			internal float aziOffs;/* TID22 */
			internal float inclOffs;/* TID23 */
			internal int color;   /* TID24 */
			internal string comment; /* Comment from TIDxx layers */
		}

		/* Messcode */
		internal class Code
		{
			/// <summary>
			/// Set from the reference field by ReadLine and from the list position by AddCode;
			/// Write ignores it and numbers codes by their list position.
			/// </summary>
			internal int idx;   /* aktuelle Messcode Nr */
			internal int aziUnit; /* TID31 */
			internal int inclUnit;/* TID32 */
			internal float deltaLen;/* TID33 */
			internal float deltaAzi;/* TID34 */
			internal float deltaIncl;/* TID35 */
			internal float ratio; /* TID36 */
			internal float limit; /* TID37 */
			internal string comment; /* Comment from TIDxx layers */
		}

		/* Serie */
		internal class Series
		{
			internal string name; /* TID41 */
			internal int startSer;/* TID42/TID8 */
			internal int startNum;/*   "   */
			internal int endSer;  /* TID43/TID8 */
			internal int endNum;  /*   "   */
			internal int length;  /* TID44 */
			internal int chance;  /* TID45 */
			internal int obst;    /* TID46 */
			internal string comment; /* Comment from TIDxx layers */
			/* Messpunkte */
			internal ArrayList stations = new ArrayList();
		}

		/* Messpunkt */
		internal class Station
		{
			/// <summary>
			/// Index into trips, read from the header's trip column; Write puts it back in that
			/// column.
			/// </summary>
			internal int trip;    /* TIDxx/TID2 */
			/// <summary>
			/// Index into codes, read from the header's code column; Write puts it back in that
			/// column.
			/// </summary>
			internal int code;    /* TIDxx/TID31 */
			internal float dist;  /* TDOxxx/TID61 */
			internal float azimuth; /* TDOxxx/TID62 */
			internal float incl;  /* TDOxxx/TID63 */
			internal float left;  /* TID65 */
			internal float right; /* TID66 */
			internal float up;    /* TID67 */
			internal float down;  /* TID68 */
			internal string comment; /* Comment from TIDxx layers */
			/// <summary>
			/// Stays null until the first bracketed shot line or AddLine call, so Write must check
			/// it before iterating.
			/// </summary>
			internal ArrayList lines; /* List of line-class */
		}

		/* Messstrahl aus dem Messpunkt */
		internal class Line
		{
			internal float dist;   /* Länge */
			internal float azimuth;/* Azimut */
			internal float incl;   /* Neigung */
		}

		/**
		 * Kontrakt zum Laden einer Toporobot-Textdatei
		 * Indexierung der ArrayList ist 0-basierend!
		 */

		/* Referenzpunkte */
		internal ArrayList refs = new ArrayList();
		/* Messcodes */
		internal ArrayList codes = new ArrayList();
		/* Anlässe */
		internal ArrayList trips = new ArrayList();
		/* Serien */
		internal ArrayList series = new ArrayList();

		/** parsing state */
		private object actual = null;

		/** konstanten fuer die winkelangaben */
		private const int rev = -10;
		/// <summary>
		/// Added with rev to the 360 and 400 unit codes in InclAngle, giving 350/390, 361/401 and
		/// 359/399; percent and vertical are used as unit codes on their own.
		/// </summary>
		private const int zen = 1;
		private const int nad = -1;
		private const int percent = 370;
		private const int vertical = 380;

		/**
		 * Die Toporobot-Textgestalt einlesen
		 */
		internal static Toporobot Read(TextReader r)
		{
			// All state lives in the new instance; ReadLine returns false only at end of input, so
			// the loop consumes the whole reader.
			Toporobot tr = new Toporobot();

			while (tr.ReadLine(r)) ;

			// Cleared so that later use of the instance cannot attach text to the last record
			// read.
			tr.actual = null;

			/* Whitespace an Namen kuerzen */
			tr.CleanupTrips();

			return tr;
		}

		/*
		 * eine Zeile einlesen; false am Dateiende
		 */
		private bool ReadLine(TextReader r)
		{
			/* Rohzeile
			 *
			 * (001    1   13  243    0 TDO1006         44.93       163.5        175)        
			 * 123456123456123456123456123456123456123456123456123456123456123456123456123456789
			 *          1         2         3         4         5         6         7         
			 */
			string l = r.ReadLine();

			// A null from ReadLine marks end of input and ends the loop in Read.
			if (l == null)
				return false;

			// Empty lines are skipped, but any other line must be long enough for the header
			// substrings below, or Substring throws.
			if (l == "")
				return true;

			// The header is parsed before the '(' test, so TID lines need valid numbers in these
			// columns as well. Columns 16 to 19 are not read.
			int key  = int.Parse(l.Substring(1, 5));
			int @ref = int.Parse(l.Substring(6, 6));
			int code = int.Parse(l.Substring(12, 4));
			int trip = int.Parse(l.Substring(20, 4));

			// A TID line has '(' in column 0, and its text starts at index 25. Index 24 holds '-'
			// when the line continues the previous one without a break, matching what CommentLines
			// and the trip-name extension write.
			if (l[0] == '(') { /* eine TID Zeile */
				// TID lines that follow a header, a footer or the start of the file have no target
				// in actual and are dropped.
				if (l.Length < 26 || actual == null)
					return true;
				string dat = l.Substring(25);
				string sep = "\r\n";
				if (l[24] == '-')
					sep = "";
				int datlen = dat.Length;
				if (actual is Station) {
					Station sta = (Station) actual;
					// Text wrapped in brackets is read as an extra shot "[dist azi incl]" split at
					// the first two spaces. For example, "[12.30 45.0 -3.5]" gives 12.3, 45 and
					// -3.5. Any other text becomes comment.
					if (dat[0] == '[' && dat[datlen-1] == ']') {
						Line line = new Line();
						int start = dat.IndexOf(' ');
						int next  = dat.IndexOf(' ', start+1);
				       
						line.dist    = float.Parse(dat.Substring(1, start-1),              inv);
						line.azimuth = float.Parse(dat.Substring(start+1, next-start-1),   inv);
						line.incl    = float.Parse(dat.Substring(next+1, datlen-next-2),   inv);
						   
						if (sta.lines == null)
							sta.lines = new ArrayList();
						sta.lines.Add(line);
					} else {
						if (sta.comment == null)
							sta.comment = dat;
						else
							sta.comment = sta.comment + sep + dat;
					}
				} else if (actual is Series) {
					Series ser = (Series) actual;
					if (ser.comment == null)
						ser.comment = dat;
					else
						ser.comment = ser.comment + sep + dat;
				} else if (actual is Trip) {
					Trip tri = (Trip) actual;
					if (tri.comment == null) {
						// Only a continuation line ending in '1' or '2' that arrives before any
						// trip comment extends a name. Write emits these extensions before the
						// comment for this reason.
						if (sep == "" && (dat[datlen-1] == '1' || dat[datlen-1] == '2')) {
						   /* -...1,-...2 indicates extension for name1, name2 */
							int len = datlen - 1;
							// Drops the separator character that Write places before the trailing
							// digit, so only the name part is appended.
							if (len > 0 && dat[len-1] == 0xb8)
								len--;
							string extpart = dat.Substring(0, len);
							if (dat[datlen-1] == '1')
								tri.name1 += extpart;
							else
								tri.name2 += extpart;
						} else {
							tri.comment = dat;
						}
					} else
						tri.comment = tri.comment + sep + dat;
				} else if (actual is Code) {
					Code cod = (Code) actual;
					if (cod.comment == null)
						cod.comment = dat;
					else
						cod.comment = cod.comment + sep + dat;
				} else if (actual is Reference) {
					Reference rf = (Reference) actual;
					if (rf.comment == null)
						rf.comment = dat;
					else
						rf.comment = rf.comment + sep + dat;
				}
			} else if (key == -6) {
				/* Referenzpunkt-Ueberschrift */
				Reference rf = new Reference();
				// Headers shorter than 26 characters leave name null; Write then outputs an empty
				// string.
				if (l.Length >= 26)
					rf.name = l.Substring(25);
				// Pads with nulls until the index exists, so references can arrive in any order
				// and gaps stay null.
				for (/**/; this.refs.Count <= @ref; this.refs.Add(null))
					;
				this.refs[@ref] = rf;
				this.actual = null;
			} else if (key == -5) {
				/* Referenzpunkt-Daten */
				Reference rf = (Reference) this.refs[@ref];
				rf.e = double.Parse(l.Substring(24, 12), inv);
				rf.n = double.Parse(l.Substring(36, 12), inv);
				rf.h = double.Parse(l.Substring(48, 12), inv);
				rf.ser = Int32.Parse(l.Substring(60, 6));
				rf.num = Int32.Parse(l.Substring(66, 6));
				this.actual = rf;
			} else if (key == -4) {
				/* Referenzpunkt-Fusszeile */
				this.actual = null;
			} else if (key == -3) {
				/* Anlass-Fusszeile */
				this.actual = null;
			} else if (key == -2) {
			    /* Anlass-Daten */
				Trip tri = new Trip();
				// The trip keeps its number from the reference column, which is also its list
				// position.
				tri.idx = @ref;
				tri.day = Int32.Parse(l.Substring(25, 2));
				// Two date layouts are accepted. "dd/mm/yy" gives a two-digit year plus 1900, and
				// years below 1920 move up a century. For example, "05" gives 1905 and then 2005.
				// Without a slash the layout is "ddmmyyyy" with a four-digit year.
				if (l[27] == '/') {
					tri.month = Int32.Parse(l.Substring(28, 2));
					tri.year = Int32.Parse(l.Substring(31, 2)) + 1900;
					if (tri.year < 1920)
						tri.year += 100; /* Y2D */
				} else {
					tri.month = Int32.Parse(l.Substring(27, 2));
					tri.year = Int32.Parse(l.Substring(29, 4));
				}
				// Names are fixed 12-character cells with padding. Extension lines may append to
				// them, and CleanupTrips trims them only after the whole file has been read.
				tri.name1 = l.Substring(35, 12);
				tri.name2 = l.Substring(49, 12);
				tri.auto = Int32.Parse(l.Substring(61, 3)) != 0;
				tri.aziOffs = float.Parse(l.Substring(64, 8), inv);
				// The file stores tenths. For example, "  15" gives 1.5; Write multiplies by 10
				// and rounds back.
				tri.inclOffs = Int32.Parse(l.Substring(72, 4)) / 10.0F;
				tri.color = Int32.Parse(l.Substring(76, 4));
				for (/**/; this.trips.Count <= @ref; this.trips.Add(null))
					;
				this.trips[@ref] = tri;
				this.actual = tri;
			} else if (key == -1) {
				/* Code-Daten */
				Code cod = new Code();
				cod.idx = @ref;
				// Units are written as values like "360.00" and rounded to whole codes, which
				// AziAngle and InclAngle then switch on.
				cod.aziUnit = (int) Math.Round(double.Parse(l.Substring(24, 8), inv));
				cod.inclUnit = (int) Math.Round(double.Parse(l.Substring(32, 8), inv));
				cod.deltaLen = float.Parse(l.Substring(40, 8), inv);
				cod.deltaAzi = float.Parse(l.Substring(48, 8), inv);
				cod.deltaIncl = float.Parse(l.Substring(56, 8), inv);
				cod.ratio = float.Parse(l.Substring(64, 8), inv);
				cod.limit = float.Parse(l.Substring(72, 8), inv);
				for (/**/; this.codes.Count <= @ref; this.codes.Add(null))
					;
				this.codes[@ref] = cod;
				this.actual = cod;
			} else if (@ref == -2) {
				/* Serie-Ueberschrift */
				Series ser = new Series();
				if (l.Length >= 26)
					ser.name = l.Substring(25);
				for (/**/; this.series.Count <= key; this.series.Add(null))
					;
				this.series[key] = ser;
				this.actual = null;
			} else if (@ref == -1) {
				/* Serie-Daten */
				Series ser = (Series)this.series[key];
				ser.startSer = Int32.Parse(l.Substring(24, 8));
				ser.startNum = Int32.Parse(l.Substring(32, 8));
				ser.endSer = Int32.Parse(l.Substring(40, 8));
				ser.endNum = Int32.Parse(l.Substring(48, 8));
				ser.length = Int32.Parse(l.Substring(56, 8));
				ser.chance = Int32.Parse(l.Substring(64, 8));
				ser.obst = Int32.Parse(l.Substring(72, 8));
				// Replaces any stations already gathered for this series, so each series data line
				// starts an empty station list.
				ser.stations = new ArrayList();
				this.actual = ser;
			} else {
				/* Messpunktdaten */
				Station sta = new Station();
				sta.trip = trip;
				sta.code = code;
				sta.dist = float.Parse(l.Substring(24, 8), inv);
				sta.azimuth = float.Parse(l.Substring(32, 8), inv);
				sta.incl = float.Parse(l.Substring(40, 8), inv);
				sta.left = float.Parse(l.Substring(48, 8), inv);
				sta.right = float.Parse(l.Substring(56, 8), inv);
				sta.up = float.Parse(l.Substring(64, 8), inv);
				sta.down = float.Parse(l.Substring(72, 8), inv);
				((Series) this.series[key]).stations.Add(sta);
				this.actual = sta;
			}
			return true;
		}

		/** Namen werden mit Whitespace geladen, aber ohne gespeichert. */
		private void CleanupTrips()
		{
			// Starts at 1 because index 0 is the null slot. Assumes every stored trip has both
			// names set, as ReadLine always does.
			for (int i = 1; i < trips.Count; i++)
			{
				if (trips[i] != null)
				{
					Trip trip = (Trip)trips[i];
					trip.name1 = trip.name1.Trim();
					trip.name2 = trip.name2.Trim();
				}
			}
		}

		/* Nun kann der Input auf xxx.top ausgegeben werden */
		internal void Write(TextWriter w)
		{
			// The reference block and its footer lines are written only when refs holds entries.
			// All -6 name headers come first, then all -5 data lines, which is the order ReadLine
			// needs.
			if (refs.Count > 0) {
				/* ausschreiben Referenzpunkte */
				for (int i = 1; i < refs.Count; i++) {
					if (refs[i] != null) {
						LineHeader(w, -6, i, 1, 1);
						w.WriteLine(Limit(((Reference)refs[i]).name ?? "", 55));
					}
				}
				for (int i = 1; i < refs.Count; i++) {
					if (refs[i] != null) {
						LineHeader(w, -5, i, 1, 1);
						Reference r = (Reference)refs[i];
						w.Write(string.Format(inv, " {0,10:f2}  {1,10:f2}  {2,10:f2}", r.e, r.n, r.h));
						w.WriteLine("{0,6:d}{1,6:d}", r.ser, r.num);
						CommentLines(w, -5, i, r.comment, 1);
					}
				}
				/* footer */
				DateTime now = DateTime.Now;
				// Writes two -4 footer lines stamped with the current local time as yy/mm/dd
				// hh:mm:ss.
				for (int i = 1; i <= 2; i++) {
					LineHeader(w, -4, i, 1, 1);
					w.Write("{0:d2}/{1:d2}/{2:d2} ",
							now.Year % 100, now.Month, now.Day);
					w.WriteLine("{0:d2}:{1:d2}:{2:d2}  Guest",
							now.Hour, now.Minute, now.Second);
				}
				LineHeader(w, -3, 1, 1, 1);
				w.WriteLine();
			}

			/* ausschreiben Anlaesse */
			for (int i = 1; i < trips.Count; i++) {
				if (trips[i] != null) {
					LineHeader(w, -2, i, 1, 1);
					Trip trip = (Trip)trips[i];
					// Years 1920 to 2019 use the two-digit form that ReadLine maps back into that
					// range. For example, 2005 is written as "dd/mm/05", which reads back as 1905
					// plus 100. Other years use "ddmmyyyy".
					if (trip.year >= 1920 && trip.year < 2020)
						w.Write("{0:d2}/{1:d2}/{2:d2}  ",
								trip.day, trip.month,
								trip.year % 100);
					else
						w.Write("{0:d2}{1:d2}{2:d4}  ",
								trip.day, trip.month, trip.year);
					// Each name fills a 14-character slot; only the first 12 characters go in the
					// cell and the rest goes into extension lines below.
					w.Write(Limit(trip.name1, 12).PadRight(14));
					w.Write(Limit(trip.name2, 12).PadRight(14));
					w.Write(trip.auto ? '1' : '0');
					w.WriteLine(string.Format(inv, " {0,7:f2}{1,4:d1}{2,4:d1}",
							trip.aziOffs,
							(int) Math.Round(trip.inclOffs * 10),
							trip.color));

					// n is the running sub-number in the code column of the following TID lines,
					// shared by name extensions and then comments.
					int n = 1;
					if (trip.name1.Length > 12) {
						LineHeader(w, -2, i, n++, -1);
						// The rest of a long name, capped at 53 characters, is followed by the
						// separator and digit that ReadLine uses to route it to name1 or name2.
						w.WriteLine("-{0}¸1",
							Limit(trip.name1.Substring(12), 53));
					}
					if (trip.name2.Length > 12) {
						LineHeader(w, -2, i, n++, -1);
						w.WriteLine("-{0}¸2",
							Limit(trip.name2.Substring(12), 53));
					}

					CommentLines(w, -2, i, trip.comment, n);
				}
			}

			/* ausschreiben Messcodes */
			for (int i = 1; i < codes.Count; i++) {
				if (codes[i] != null) {
					LineHeader(w, -1, i, 1, 1);
					Code code = (Code)codes[i];
					w.Write(" {0:d3}.00  {1:d3}.00",
							code.aziUnit, code.inclUnit);
					w.Write(string.Format(inv, " {0,7:f2} {1,7:f2} {2,7:f2}",
							code.deltaLen,
							code.deltaAzi,
							code.deltaIncl));
					w.WriteLine(string.Format(inv, " {0,7:f2} {1,7:f2}",
							code.ratio, code.limit));

					CommentLines(w, -1, i, code.comment, 1);
				}
			}

			/* ausschreiben Serien */
			for (int i = 1; i < series.Count; i++) {
				if (series[i] != null) {
					Series ser = (Series) series[i];

					// Series lines put the series number first and -2 or -1 in the second field,
					// mirroring the checks in ReadLine.
					LineHeader(w, i, -2, 1, 1);
						string name = ser.name;
						if (name != null) {
							w.WriteLine(Limit(name, 55));
						} else {
							w.WriteLine();
						}
					LineHeader(w, i, -1, 1, 1);
					w.Write("{0,7:d} {1,7:d}", ser.startSer, ser.startNum);
					w.Write(" {0,7:d} {1,7:d} {2,7:d}",
						ser.endSer, ser.endNum, ser.length);
					w.WriteLine(" {0,7:d} {1,7:d}", ser.chance, ser.obst);
					CommentLines(w, i, -1, ser.comment, 1);

					// The station number written is the list position, so it starts at 0 and null
					// entries leave gaps in the numbering.
					for (int st = 0; st < ser.stations.Count; st++) {
						Station sta = (Station) ser.stations[st];
						if (sta != null) {
						LineHeader(w, i, st,
							sta.code, sta.trip);
						w.Write(string.Format(inv, "{0,7:f2} {1,7:f2} {2,7:f2}",
							sta.dist, sta.azimuth, sta.incl));
						w.Write(string.Format(inv, " {0,7:f2} {1,7:f2}",
							sta.left, sta.right));
						w.WriteLine(string.Format(inv, " {0,7:f2} {1,7:f2}",
							sta.up, sta.down));
						// Shot lines continue the sub-numbering after the comment lines, using the
						// count CommentLines returns.
						int n = CommentLines(w, i, st, sta.comment, 1);

						if (sta.lines != null) {
							for (int l = 0; l < sta.lines.Count; l++) {
								Line line = (Line) sta.lines[l];
								LineHeader(w, i, st, n++, -1);
								w.WriteLine(string.Format(inv, " [{0:f2} {1:f1} {2:f1}]",
									line.dist, line.azimuth, line.incl));
							}
						}
						}
					}
				}
			}
		}

		/* check if text-cell is exceeded to emit truncated text */
		private string Limit(string s, int len)
		{
			// Returns s unchanged when it fits, otherwise the first len characters. s must not be
			// null.
			if (s.Length <= len)
				return s;
			else
				return s.Substring(0, len);
		}

		/*
		 * Zeilenkopf schreiben; negativer trip kennzeichnet eine TID-Zeile
		 */
		private void LineHeader(TextWriter w, int ser, int num,
			int code, int trip)
		{
			// A negative trip marks a TID line: '(' is written first and its absolute value goes
			// in the trip column. Without the trailing space, the caller's next character lands at
			// index 24, where ReadLine looks for the '-' continuation mark. The fourth numeric
			// column is always 1.
			if (trip < 0) w.Write('('); else w.Write(' ');
			w.Write("{0,5:d}", ser);
			w.Write("{0,6:d}", num);
			w.Write("{0,4:d}", code);
			w.Write("{0,4:d}", 1);
			w.Write("{0,4:d}", Math.Abs(trip));
			if (trip >= 0) w.Write(' ');
		}

		/**
		 * Kommentar zeilenweise ausgeben, hoechstens 254 Zeichen,
		 * Zeilen laenger als 55 Zeichen werden fortgesetzt
		 */
		private int CommentLines(TextWriter w, int ser, int st,
			string comment, int n)
		{
			if (comment != null) {
				// Splitting on both '\r' and '\n' leaves empty entries between CR and LF; these
				// trim to "" and are skipped below.
				string[] lines = comment.Split(new char[] { '\r', '\n' });
				int cnt = 254;
				
				foreach (string line in lines) {
					string co = Limit(line.Trim(), cnt);
					if (co != "") {
						// Each line uses its length plus 2 from the 254-character budget. For
						// example, three 100-character lines give 100 (cnt 152), 100 (cnt 50),
						// then 50 characters (cnt -2), and the loop stops.
						cnt -= co.Length + 2;
						LineHeader(w, ser, st, n++, -1);
						w.Write(' ');
						// Text longer than 55 characters continues on new TID lines that start
						// with '-'. ReadLine joins these back without a line break.
						while (co.Length > 55) {
							w.WriteLine(co.Substring(0, 55));					
							LineHeader(w, ser, st, n++, -1);
							w.Write('-');
							co = co.Substring(55);
						}	
						w.WriteLine(co);
					}
					if (cnt <= 0)
						break;					
				}			
			}
			// Returns the next free sub-number, so the caller can keep numbering further TID lines
			// for the same record.
			return n;
		}

		internal Reference AddReference(int ser, int num)
		{
			int i;
			/* search */
			for (i = 1; i < refs.Count; i++) {
				// Finds an existing reference with the same ser/num pair and returns it instead of
				// adding a duplicate.
				if (refs[i] != null &&
				    ((Reference) refs[i]).ser == ser &&
				    ((Reference) refs[i]).num == num) {
					return (Reference) refs[i];
				}
			}
			/* create */
			Reference r = new Reference();
			r.ser = ser; r.num = num;
			// Reserves index 0 when the list is empty, so the first new entry sits at 1, where
			// Write starts. New entries are always appended and never fill null gaps.
			if (refs.Count == 0) refs.Add(null);
			refs.Add(r);
			return r;
		}

		internal Trip AddTrip(int day, int month, int year,
			string name1, string name2)
		{
			int i;
			/* search */
			for (i = 1; i < trips.Count; i++) {
				// Reuses a trip only when date and both names match exactly. Names are compared by
				// string value, so untrimmed names from ReadLine differ from trimmed ones.
				if (trips[i] != null &&
				    ((Trip) trips[i]).day  == day &&
				    ((Trip) trips[i]).month== month &&
				    ((Trip) trips[i]).year == year &&
				    ((Trip) trips[i]).name1 == name1 &&
				    ((Trip) trips[i]).name2 == name2) {
					return (Trip) trips[i];
				}
			}
			/* create */
			Trip t = new Trip();
			t.day = day;
			t.month = month;
			t.year = year;
			t.name1 = name1;
			t.name2 = name2;
			if (trips.Count == 0) trips.Add(null);
			t.idx = trips.Count;
			trips.Add(t);
			return t;
		}

		internal Code AddCode(int aziUnit, int inclUnit,
			float deltaLen, float deltaAzi,
			float deltaIncl, float ratio, float limit)
		{
			int i;
			/* search */
			for (i = 1; i < codes.Count; i++) {
				// Uses exact float equality, so values that differ only by rounding produce
				// separate codes.
				if (codes[i] != null &&
				    ((Code) codes[i]).aziUnit == aziUnit &&
				    ((Code) codes[i]).inclUnit == inclUnit &&
				    ((Code) codes[i]).deltaLen == deltaLen &&
				    ((Code) codes[i]).deltaAzi == deltaAzi &&
				    ((Code) codes[i]).deltaIncl == deltaIncl &&
				    ((Code) codes[i]).ratio == ratio &&
				    ((Code) codes[i]).limit == limit) {
					return (Code) codes[i];
				}
			}
			/* create */
			Code c = new Code();
			c.aziUnit = aziUnit;
			c.inclUnit = inclUnit;
			c.deltaLen = deltaLen;
			c.deltaAzi = deltaAzi;
			c.deltaIncl = deltaIncl;
			c.ratio = ratio;
			c.limit = limit;
			if (codes.Count == 0) codes.Add(null);
			// The index is the position the code is about to take, so idx matches the number Write
			// emits.
			c.idx = codes.Count;
			codes.Add(c);
			return c;
		}

		internal Series AddSeries(int ser)
		{
			// Returns the existing series, or pads the list with nulls and places a new one at
			// index ser.
			if (series.Count > ser && series[ser] != null) {
				return (Series) series[ser];
			}
			Series s = new Series();
			for (; series.Count <= ser; series.Add(null))
				;
			series[ser] = s;
			return s;
		}

		internal Station AddStation(int sernum, int stat)
		{
			// The series must already exist, for example from AddSeries, or the cast gives null.
			Series ser = (Series) series[sernum];
			ArrayList sta = ser.stations;

			if (sta.Count > stat && sta[stat] != null) {
				return (Station) sta[stat];
			}
			
			Station station = new Station();
			
			for (; sta.Count <= stat; sta.Add(null))
				;
			sta[stat] = station;
			
			// Growing past the current length also moves endNum when the series ended on its own
			// last station. For example, with length 5, endSer equal to sernum, endNum 5 and stat
			// 7, both endNum and length become 7.
			if (stat > ser.length) {
				/* Serie verlaengern */
				if (ser.endSer == sernum && ser.endNum == ser.length)
					ser.endNum = stat;
				ser.length = stat;
			}
			return station;
		}

		internal Line AddLine(Station stat,
			float dist, float azimuth, float incl)
		{
			ArrayList lines = stat.lines;
			if (lines != null) {
				for (int i = 0; i < lines.Count; i++) {
					Line line = (Line) lines[i];
					// A shot counts as a duplicate when distance, azimuth and inclination each
					// differ by less than 0.1, and the existing Line is returned.
					if (line != null &&
					    Math.Abs(line.dist - dist) < 0.1 &&
					    Math.Abs(line.azimuth - azimuth) < 0.1 &&
					    Math.Abs(line.incl - incl) < 0.1) {
						return line;
					}
				}
			} else {
				lines = new ArrayList();
				stat.lines = lines;
			}
			Line l = new Line();
			l.dist = dist;
			l.azimuth = azimuth;
			l.incl = incl;
			lines.Add(l);
			return l;
		}

		internal static Angle AziAngle(double a, int unit) {
			switch (unit) {
				case 360:
					return new Angle(a, 360);
				case 400:
					return new Angle(a, 400);
				case 350:
					// Unit 350 adds 180 on the 360 scale, so a=10 gives Angle(190, 360). Unit 390
					// adds 200 on the 400 scale. Unknown units give Angle.UNDEF.
					return new Angle(a+180, 360);
				case 390:
					return new Angle(a+200, 400);
				default:
					return Angle.UNDEF;
			}
		}
		
		internal static Angle InclAngle(double a, int unit, double length) {
			switch (unit) {
				case 360:
					return new Angle(a, 360);
				case 400:
					return new Angle(a, 400);
				// Unit 350 here negates the reading, unlike in AziAngle, where it adds 180.
				case 360+rev:
					return new Angle(-a, 360);
				case 400+rev:
					return new Angle(-a, 400);
				case 360+zen:
					// Unit 361 measures from 90 on the 360 scale, so a=80 gives Angle(10, 360).
					// Unit 401 uses 100 on the 400 scale.
					return new Angle(90.0-a, 360);
				case 400+zen:
					return new Angle(100.0-a, 400);
				case 360+nad:					
					return new Angle(a-90.0, 360);
				case 400+nad:
					return new Angle(a-100.0, 400);
				case percent:
					// Reads a as a percent slope: a=100 gives Math.Atan2(100, 100), which is π/4
					// radians, passed to the one-argument constructor.
					return new Angle(Math.Atan2(a, 100.0));
				case vertical:
					// Treats a as a vertical difference over the shot length; a/length outside -1
					// to 1 makes Math.Asin return NaN.
					return new Angle(Math.Asin(a/length));

				default:
					return Angle.UNDEF;
			}
		}
	}
}
