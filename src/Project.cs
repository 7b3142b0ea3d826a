/*
 * Keeps a survey project in memory as a survey, a map and two drawings. It saves and loads them in
 * one versioned binary file and writes rolling backup copies while edits are pending. Trip holds
 * all survey trips in one static list, with a boundary index that separates trips read from other
 * .top files in the same folder from trips of the current file. Calibrate fits linear corrections
 * for gravity and magnetic sensor readings from a bound list of entries. It converts the fit to
 * and from a 48-byte coefficient block and writes it as text or binary. All three classes keep
 * shared state in static fields, and Load resets the trip list before reading.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace PocketTopo
{
	internal class DataSet
	{
		internal Survey survey;
		internal Mapping mapMap;
		internal Drawing outline;
		internal Drawing sideview;

		internal DataSet(Survey survey, Mapping mapMap, Drawing outline, Drawing sideview)
		{
			this.survey = survey;
			this.mapMap = mapMap;
			this.outline = outline;
			this.sideview = sideview;
		}

		/// <summary>
		/// Bit flags of pending work: MakeDirty sets 7, CheckBackup clears 2 after the first backup
		/// and 4 after the second copy, so a value of 1 still reports Dirty but stops further
		/// backups.
		/// </summary>
		private static int dirty;
		internal static bool Dirty { get { return dirty > 0; } }

		/// <summary>
		/// Count of CheckBackup calls since the last backup cycle; the counts 30 and 60 trigger the
		/// two writes.
		/// </summary>
		private static int timeout;

		const string backDir = "backup";
		/// <summary>
		/// Not readonly: CheckBackup and LoadBackup swap these two names, so successive cycles
		/// alternate between the two backup files.
		/// </summary>
		private static string back = "~back1.top", back2 = "~back2.top";
		private static string hiddenBack = Path.Combine(backDir, back);
		private static string hiddenBack2 = Path.Combine(backDir, back2);

		/// <summary>
		/// Clears the pending state and moves any backup files left in the working directory into
		/// the backup folder, replacing copies already there; file errors are ignored so a failed
		/// move does not stop the reset.
		/// </summary>
		internal static void Reset()
		{
			dirty = 0;
			timeout = 0;

			if (File.Exists(back))
			{
				// Move backup to backup directory

				try
				{
					if (!Directory.Exists(backDir)) Directory.CreateDirectory(backDir);
					if (File.Exists(hiddenBack)) File.Delete(hiddenBack);
					File.Move(back, hiddenBack);
				}
				catch { }
			}
			if (File.Exists(back2))
			{
				// Move second backup to backup directory

				try
				{
					if (!Directory.Exists(backDir)) Directory.CreateDirectory(backDir);
					if (File.Exists(hiddenBack2)) File.Delete(hiddenBack2);
					File.Move(back2, hiddenBack2);
				}
				catch { }
			}
		}

		internal static void MakeDirty()
		{
			// Sets all three flag bits, so the next CheckBackup cycle performs both backup writes
			// again.
			dirty = 7;
		}

		internal static string ActualDirectory()
		{
			// With no current file there is no folder; Directory.GetFiles throws on the empty
			// path, and Load's catch then leaves the template list null.
			if (Config.actualFile == "") return "";
			return Path.GetDirectoryName(Config.actualFile);
		}

		internal void Write(string name)
		{
			// FileMode.Create truncates an existing file; the stream is closed through the
			// BinaryWriter's using block.
			FileStream fs = File.Open(name, FileMode.Create);
			using (BinaryWriter bw = new BinaryWriter(fs))
			{
				// Three signature bytes and a version byte; BinaryWriter is little-endian, so Read
				// sees them as one int whose low 24 bits are the signature and whose top byte is
				// the version.
				bw.Write((byte)0x54);
				bw.Write((byte)0x6F);
				bw.Write((byte)0x70);
				bw.Write((byte)3); // Version
				FileWriter w = new FileWriter(bw);
				// Sections go out in the order Read expects them; the trailing zero int ends the
				// file.
				survey.Write(w);
				mapMap.Write(w);
				outline.Write(w);
				sideview.Write(w);
				bw.Write(0);
				bw.Close();
			}
		}

		/// <summary>
		/// Returns true only when the header matches and every section reads without an exception;
		/// a missing file or a failure yields false, possibly with sections half filled. With
		/// template set only the survey part is read, and the flag is passed on to it.
		/// </summary>
		internal bool Read(string name, bool template)
		{
			bool r = false;
			try
			{
				FileStream fs = File.OpenRead(name);
				using (BinaryReader br = new BinaryReader(fs))
				{
					int i = br.ReadInt32();
					// Example: the int 0x03706F54 gives version 3 and signature 0x706F54; versions
					// above 3 are rejected.
					int version = i >> 24;
					FileReader f = new FileReader(br, version);
					if ((i & 0xFFFFFF) == 0x706F54 && version <= 3)
					{
						survey.Read(f, template);
						if (!template)
						{
							// Files older than version 3 have no map section, so the map is reset
							// instead of reading further bytes.
							if (version >= 3) mapMap.Read(f);
							else mapMap.Reset();
							outline.Read(f);
							sideview.Read(f);
						}
						r = true;
					}
					br.Close();
				}
			}
			catch { }
			return r;
		}

		/// <summary>
		/// Resets survey and trips, reads every other .top file in the current file's folder as a
		/// template, marks the boundary, then reads the named file. An empty name loads only
		/// templates and returns true; otherwise the result is Read's.
		/// </summary>
		internal bool Load(string name)
		{
			Cursor.Current = Cursors.WaitCursor;
			survey.Reset();
			Trip.Reset();
			string[] tops = null;
			try
			{
				tops = Directory.GetFiles(ActualDirectory(), "*.top");
			}
			catch { }
			if (tops != null)
			{
				for (int i = 0; i < tops.Length; i++)
				{
					// Read templates
					if (Path.GetFileName(tops[i]) != Path.GetFileName(Config.actualFile))
					{
						Read(tops[i], true);
					}
				}
			}
			// Marks where template data ends; it has to follow the template reads and come before
			// the real file is read.
			survey.SetBoundary();
			bool r = true;
			if (name != "")
			{
				r = Read(name, false);
			}
			Cursor.Current = null;
			return r;
		}

		/// <summary>
		/// Each call counts one tick while bit 2 or 4 is pending. The 30th tick writes the first
		/// backup; the 60th writes a copy to a storage folder, swaps the backup names and restarts
		/// the count. Example: after MakeDirty, dirty 7 becomes 5 at tick 30 and 1 at tick 60, and
		/// nothing more is written until MakeDirty runs again. Bits are cleared even when the write
		/// throws.
		/// </summary>
		internal void CheckBackup()
		{
			if (dirty > 1)
			{
				timeout++;
				if (timeout == 30)
				{
					if ((dirty & 2) != 0)
					{
						try { Write(back); }
						catch { }
						dirty -= 2;
					}
				}
				if (timeout == 60)
				{
					if ((dirty & 4) != 0)
					{
						// Only the first of the two folders that exists gets the copy; if neither
						// exists the bit is still cleared.
						if (Directory.Exists(@"\Storage Card")) // iPAQ
						{
							try { Write(Path.Combine(@"\Storage Card", back)); }
							catch { }
						}
						else if (Directory.Exists(@"\SD-Karte")) // Fujitsu Pocket LOOX
						{
							try { Write(Path.Combine(@"\SD-Karte", back)); }
							catch { }
						}
						dirty -= 4;
					}
					// Swapping names makes the next cycle overwrite the other file, so the
					// previous complete backup survives an interrupted write.
					string s = back;
					back = back2;
					back2 = s;
					timeout = 0;
				}
			}
		}

		/// <summary>
		/// Loads the current file first so templates and boundary are in place. It then makes back
		/// the newer existing backup and loads it, falling back to back2 if that read fails.
		/// </summary>
		internal void LoadBackup()
		{
			Load(Config.actualFile);
			// Swaps unless back exists and is at least as new as back2 or back2 is missing; so a
			// missing back with an existing back2 also swaps.
			if (!(File.Exists(back) && (!File.Exists(back2) || File.GetLastWriteTime(back2) <= File.GetLastWriteTime(back))))
			{
				string s = back;
				back = back2;
				back2 = s;
			}
			if (File.Exists(back))
			{
				if (!Load(back) && File.Exists(back2)) Load(back2);
				// Dirty is reported, but no backup cycle starts, because CheckBackup acts only
				// when dirty exceeds 1.
				dirty = 1;
				timeout = 0;
			}
		}
	}

	/// <summary>
	/// One survey trip with a date, a comment and a declination correction, or the automatic flag
	/// in place of a fixed correction; trips live in the static list and are referred to by index.
	/// </summary>
	class Trip
	{
		DateTime date;
		public DateTime Date { get { return date; } set { date = value; } }
		string comment;
		/// <summary>
		/// An empty string is stored as null and read back as empty, so WriteTxt prints no comment
		/// for it.
		/// </summary>
		public string Comment { get { return comment == null ? "" : comment; } set { comment = value != "" ? value : null; } }
		Angle declCorr;
		public Angle DeclCorr { get { return declCorr; } set { declCorr = value; } }
		bool automatic;
		public bool AutoDecl { get { return automatic; } set { automatic = value; } }
		Angle decl;
		public Angle Declination { get { return decl; } }
		/// <summary>
		/// Returns the given correction unchanged; the other arguments do not affect the result.
		/// </summary>
		internal static Angle GetDeclination(bool auto, Angle decl, DateTime date, Reference rf)
		{
			return decl;
		}

		/// <summary>
		/// Returns true only when some value differed and was replaced.
		/// </summary>
		internal bool Change(DateTime date, bool auto, Angle decl, string comment)
		{
			if (!Equals(date, auto, decl, comment))
			{
				this.date = date;
				declCorr = decl;
				automatic = auto;
				this.comment = comment;
				return true;
			}
			return false;
		}

		internal bool Equals(Trip t)
		{
			return date == t.date && automatic == t.automatic && declCorr == t.declCorr && comment == t.comment;
		}

		internal bool Equals(DateTime date, bool auto, Angle decl, string comment)
		{
			return this.date == date && automatic == auto && declCorr == decl && this.comment == comment;
		}

		/// <summary>
		/// Template trips come first in list; boundary is the index of the first trip of the
		/// current file.
		/// </summary>
		static ArrayList list;
		static int boundary;

		internal static void Reset()
		{
			list = new ArrayList();
			boundary = 0;
		}

		private void SetDecl(Reference rf)
		{
			decl = GetDeclination(automatic, declCorr, date, rf);
		}

		/// <summary>
		/// Recomputes each trip's Declination; DeclCorrByIndex returns the value stored here, so it
		/// reflects trip changes only after this runs.
		/// </summary>
		internal static void Evaluate(Reference rf)
		{
			for (int i = 0; i < list.Count; i++)
			{
				((Trip)list[i]).SetDecl(rf);
			}
		}

		internal static void SetBoundary()
		{
			boundary = list.Count;
		}

		internal short Idx()
		{
			// Cast to short; -1 means the trip is not in the list.
			return (short)list.IndexOf(this);
		}

		internal static Trip ByIndex(int i)
		{
			if (i >= 0 && i < list.Count) return (Trip)list[i];
			return null;
		}

		internal static Angle DeclCorrByIndex(int i)
		{
			// Out-of-range indices, including -1, give a zero angle.
			if (i >= 0 && i < list.Count) return ((Trip)list[i]).Declination;
			return 0;
		}

		/// <summary>
		/// Builds a trip from the Config defaults and returns its index, reusing the last trip when
		/// it is equal and belongs to the current file; a Config.declCorr of -32768 means automatic
		/// with zero correction.
		/// </summary>
		internal static short NewIdx()
		{
			Trip t = new Trip();
			t.date = Config.tripDate;
			if (Config.declCorr == -32768)
			{
				t.declCorr = 0;
				t.automatic = true;
			}
			else
			{
				t.declCorr = Config.declCorr;
				t.automatic = false;
			}
			t.Comment = Config.tripComment;
			int j = list.Count - 1;
			// Example: with boundary 3 and four trips, j is 3 and an equal trip 3 is reused; with
			// three trips j is 2, a template, so a new trip is appended.
			if (j >= boundary && t.Equals((Trip)list[j]))
			{
				return (short)j;
			}
			return (short)list.Add(t);
		}

		internal static int GetDefault()
		{
			Trip t = new Trip();
			t.date = new DateTime(2008, 1, 1);
			return list.Add(t);
		}

		/// <summary>
		/// Writes the count and then only trips at or after boundary, returning boundary, the
		/// offset between list indices and written positions.
		/// </summary>
		internal static int WriteList(FileWriter w)
		{
			w.w.Write(list.Count - boundary);
			for (int i = boundary; i < list.Count; i++)
			{
				((Trip)list[i]).Write(w);
			}
			return boundary;
		}

		/// <summary>
		/// Appends the stored trips and returns the list index where they start.
		/// </summary>
		internal static int ReadList(FileReader r)
		{
			int s = list.Count;
			int n = r.r.ReadInt32();
			for (int i = 0; i < n; i++)
			{
				Trip t = new Trip();
				t.Read(r);
				list.Add(t);
			}
			return s;
		}

		/// <summary>
		/// Numbers trips from 1 relative to boundary: list index 5 with boundary 3 prints as [3].
		/// </summary>
		internal static int WriteText(TextWriter w)
		{
			for (int i = boundary; i < list.Count; i++)
			{
				((Trip)list[i]).WriteTxt(w, i - boundary);
			}
			return boundary;
		}

		internal static int WriteTherion(TextWriter w, int i)
		{
			// i counts trips of the current file; the result is the list index written, or -1 once
			// past the end.
			i += boundary;
			if (i < list.Count)
			{
				((Trip)list[i]).WriteThe(w);
				return i;
			}
			return -1;
		}

		private void Write(FileWriter w)
		{
			w.w.Write(date.Ticks); // date
			w.w.Write(Comment); // string comment
			// Automatic trips store -32768 instead of a correction, which Read turns back into
			// automatic with zero correction.
			w.w.Write(automatic ? (short)-32768 : (short)declCorr); // declination correction
		}

		private void Read(FileReader r)
		{
			date = new DateTime(r.r.ReadInt64());
			Comment = r.r.ReadString();
			declCorr = r.r.ReadInt16();
			if (declCorr == -32768)
			{
				automatic = true;
				declCorr = 0;
			}
			else
			{
				automatic = false;
			}
		}

		private void WriteTxt(TextWriter w, int idx)
		{
			w.Write("[{0:d}]: ", idx + 1);
			w.Write("{0:d4}/{1:d2}/{2:d2} ", date.Year, date.Month, date.Day);
			if (automatic) w.Write("    Auto"); else Station.WriteAngle(w, declCorr, 0);
			w.Write("  ");
			if (comment != null) Station.WriteComment(w, comment);
			w.WriteLine();
		}

		private void WriteThe(TextWriter w)
		{
			w.WriteLine("TRIP");
			w.Write("DATE ");
			w.WriteLine("{0:d4}-{1:d2}-{2:d2} ", date.Year, date.Month, date.Day);
			w.Write("DECLINATION ");
			Station.WriteAngle(w, Declination, 360);
			w.WriteLine();
		}

		internal static int AddTrip(Trip t)
		{
			return list.Add(t);
		}

		/// <summary>
		/// Formats the angle in Config.fullCircle units with two decimals, switching to three when
		/// parsing the two-decimal text back gives a different Angle.
		/// </summary>
		internal static string GetAng(Angle val)
		{
			double d = val.ToUnit(Config.fullCircle);
			string s = d.ToString("f2");
			Angle a = val;
			SetAng(ref a, s);
			if (a != val)
				s = d.ToString("f3");
			return s;
		}
		internal static void SetAng(ref Angle val, string s)
		{
			try
			{
				// A parse failure leaves val unchanged.
				val = new Angle(float.Parse(s), Config.fullCircle);
			}
			catch { }
		}

	}

	class Calibrate
	{
		/// <summary>
		/// Set when entries are added or device data is decoded; New, Initial, Read and Write clear
		/// it.
		/// </summary>
		internal static bool dirty = false;

		internal static BindingSource database;

		internal static StatusBar statusBar;

		internal const int COEFF_ADDR = 0x8010;

		/// <summary>
		/// Raw readings and offsets are divided by FV to get working units; matrix entries in the
		/// coefficient block are scaled by FM.
		/// </summary>
		internal const float FV = 24000f;
		private const float FM = 16384f;

		// computation

		internal static bool resValid = false;

		/// <summary>
		/// The fitted correction, corrected = a * raw + b, for gravity (G) and magnetic (M)
		/// readings; alpha is the fitted angle between the two.
		/// </summary>
		internal static Matrix aG, aM;
		internal static Vector bG, bM;
		internal static float alpha;

		private const float EPS = 1e-6F;
		private const int MAX_IT = 200;

		private static void OptVectors(Vector gr, Vector mr, out Vector gx, out Vector mx)
		{
			Vector ez = Vector.Normalized(gr % mr);
			float sa = (float)Math.Sin(alpha), ca = (float)Math.Cos(alpha);
			gx = Vector.Normalized((mr * ca) + (mr % ez * sa) + gr);
			mx = gx * ca + (ez % gx * sa);
		}

		/// <summary>
		/// Turns the pair gxp, mxp about x by one angle psi derived from both pairs; Optimize uses
		/// it to bring group members to a common roll and to carry a group target back onto each
		/// member.
		/// </summary>
		private static void TurnVectors(Vector gxp, Vector mxp, Vector gr, Vector mr, out Vector gx, out Vector mx)
		{
			float num = gr.z * gxp.y - gr.y * gxp.z + mr.z * mxp.y - mr.y * mxp.z;
			float den = gr.y * gxp.y + gr.z * gxp.z + mr.y * mxp.y + mr.z * mxp.z;
			float psi = (float)Math.Atan2(num, den);
			gx = gxp.TurnX(psi);
			mx = mxp.TurnX(psi);
		}

		/// <summary>
		/// Iteratively fits aG, bG, aM, bM and alpha. Each pass corrects the readings and builds
		/// target vectors u, one shared target per group block. It then solves a least-squares
		/// update of the matrices against the raw readings. Stops when no matrix entry moves more
		/// than EPS or after MAX_IT passes, returning the pass count; delta gets each reading's
		/// distance from its target times 100.
		/// </summary>
		private static int Optimize(Vector[] g, Vector[] m, byte[] group, float[] delta)
		{
			int N = g.Length;
			Vector[] r0 = new Vector[N];
			Vector[] r1 = new Vector[N];
			Vector[] u0 = new Vector[N];
			Vector[] u1 = new Vector[N];
			Matrix ag0, am0;
			float Ni = 1f / N;
			Vector sr0 = Vector.zero;
			Vector sr1 = Vector.zero;
			Matrix prod00 = Matrix.zero;
			Matrix prod11 = Matrix.zero;
			float num = 0f;
			float den = 0f;
			int i = 0;
			// Sums and & products of the raw readings; their centered forms are inverted once and
			// reused every pass.
			while (i < N)
			{
				num += Vector.Abs(g[i] % m[i]);
				den += g[i] * m[i];
				sr0 += g[i];
				sr1 += m[i];
				prod00 += g[i] & g[i];
				prod11 += m[i] & m[i];
				i++;
			}
			alpha = (float)Math.Atan2(num, den);
			Vector avr0 = sr0 * Ni;
			Vector avr1 = sr1 * Ni;
			Matrix invq0 = Matrix.Inverse(prod00 - (sr0 & avr0));
			Matrix invq1 = Matrix.Inverse(prod11 - (sr1 & avr1));
			aG = aM = Matrix.one;
			bG = bM = Vector.zero;
			int k = 0;
			do
			{
				for (i = 0; i < N; i++)
				{
					r0[i] = aG * g[i] + bG;
					r1[i] = aM * m[i] + bM;
				}
				num = den = 0f;
				for (i = 0; i < N; i++)
				{
					// Consecutive entries sharing a nonzero group form one block: members are
					// turned onto the first, summed, given one target pair, and that target is
					// turned back onto each member.
					if (group[i] > 0)
					{
						Vector sum0 = Vector.zero;
						Vector sum1 = Vector.zero;
						int gr = group[i];
						int j = i;
						// group has N+1 slots with the last left 0, so this scan stops at the
						// array end even when a block reaches the last reading.
						while (group[i] == gr)
						{
							Vector d0, d1;
							TurnVectors(r0[i], r1[i], r0[j], r1[j], out d0, out d1);
							sum0 += d0;
							sum1 += d1;
							i++;
						}
						Vector opt0, opt1;
						OptVectors(sum0, sum1, out opt0, out opt1);
						num += Vector.Abs(sum1 % opt0);
						den += sum1 * opt0;
						i = j;
						while (group[i] == gr)
						{
							TurnVectors(opt0, opt1, r0[i], r1[i], out u0[i], out u1[i]);
							i++;
						}
						// Steps back one so the for loop's increment lands on the first entry
						// after the block.
						i--;
					}
					else
					{
						OptVectors(r0[i], r1[i], out u0[i], out u1[i]);
						num += Vector.Abs(r1[i] % u0[i]);
						den += r1[i] * u0[i];
					}
				}
				alpha = (float)Math.Atan2(num, den);
				Vector sm0 = Vector.zero;
				Vector sm1 = Vector.zero;
				Matrix prodU0 = Matrix.zero;
				Matrix prodU1 = Matrix.zero;
				for (i = 0; i < N; i++)
				{
					sm0 += u0[i];
					sm1 += u1[i];
				}
				for (i = 0; i < N; i++)
				{
					prodU0 += u0[i] & g[i];
					prodU1 += u1[i] & m[i];
				}
				ag0 = aG;
				am0 = aM;
				sm0 *= Ni;
				sm1 *= Ni;
				// Target products against raw readings, centered by their means, times the inverse
				// moment matrix.
				aG = (prodU0 - (sm0 & sr0)) * invq0;
				aM = (prodU1 - (sm1 & sr1)) * invq1;
				// Sets both y-z entries of aG to their mean, keeping that part of the gravity
				// matrix symmetric.
				aG.y.z = aG.z.y = (aG.y.z + aG.z.y) * 0.5f;
				// Offsets make the mean corrected reading equal the mean target.
				bG = sm0 - aG * avr0;
				bM = sm1 - aM * avr1;
				k++;
			}
			while (k < MAX_IT && Math.Max(Matrix.MaxDiff(aG, ag0), Matrix.MaxDiff(aM, am0)) > EPS);
			for (i = 0; i < N; i++)
			{
				Vector dif0 = u0[i] - r0[i];
				Vector dif1 = u1[i] - r1[i];
				// Example: differences of length 0.003 and 0.004 give a delta of 0.5.
				delta[i] = (float)(Math.Sqrt(dif0 * dif0 + dif1 * dif1) * 100.0);
			}
			return k;
		}

		/// <summary>
		/// Hands the deltas to valid entries in list order, the order Evaluate filled the arrays,
		/// and recomputes derived values for every entry, valid or not; returns the root mean
		/// square of the valid deltas.
		/// </summary>
		private static float CompleteEntries(float[] delta)
		{
			int count = database.Count;
			float sum = 0f;
			int idx = 0;
			for (int k = 0; k < count; k++)
			{
				CalibEntry e = (CalibEntry)database[k];
				if (e.valid)
				{
					e.delta = delta[idx];
					sum += e.delta * e.delta;
					idx++;
				}
				Vector vg = aG * new Vector(e.gx / FV, e.gy / FV, e.gz / FV) + bG;
				Vector vm = aM * new Vector(e.mx / FV, e.my / FV, e.mz / FV) + bM;
				e.glen = Vector.Abs(vg);
				e.mlen = Vector.Abs(vm);
				e.alpha = (float)(Math.Acos(vg * vm / (e.glen * e.mlen)));
				// Roll, then inclination, then azimuth: each angle is removed before the next is
				// taken, so azimuth comes from the levelled magnetic vector.
				e.roll = (float)Math.Atan2(vg.y, vg.z);
				vg = vg.TurnX(e.roll);
				vm = vm.TurnX(e.roll);
				e.incl = -(float)Math.Atan2(vg.x, vg.z);
				vg = vg.TurnY(e.incl);
				vm = vm.TurnY(e.incl);
				e.azimuth = -(float)Math.Atan2(vm.y, vm.x);
				// Wraps azimuth into the range 0 to 2π.
				if (e.azimuth < 0) e.azimuth += (float)Math.PI * 2;
				e.evaluated = true;
				database.ResetItem(k);
			}
			return (float)Math.Sqrt(sum / idx);
		}

		/// <summary>
		/// Counts valid entries N and grouped ones l, and fits only when asked (or
		/// MainForm.pcLayout is set), N is at least 32 and l at least 8. Results become valid only
		/// when the fit ends in fewer than MAX_IT passes; otherwise the status shows just the
		/// count.
		/// </summary>
		internal static void Evaluate(bool evaluate)
		{
			resValid = false;
			statusBar.Text = "";
			int count = database.Count;
			int N = 0;
			int l = 0;
			for (int k = 0; k < count; k++)
			{
				CalibEntry e = (CalibEntry)database[k];
				e.evaluated = false;
				if (e.valid)
				{
					N++;
					if (e.group != 0) l++;
				}
				database.ResetItem(k);
			}
			if (N > 0) statusBar.Text = "n: " + N;
			if ((evaluate || MainForm.pcLayout) && N >= 32 && l >= 8)
			{
				Vector[] g = new Vector[N];
				Vector[] m = new Vector[N];
				float[] delta = new float[N];
				// The extra zero slot ends the group scan in Optimize.
				byte[] group = new byte[N + 1];
				int n = 0;
				for (int k = 0; k < count; k++)
				{
					CalibEntry e = (CalibEntry)database[k];
					if (e.valid)
					{
						g[n] = new Vector(e.gx / FV, e.gy / FV, e.gz / FV);
						m[n] = new Vector(e.mx / FV, e.my / FV, e.mz / FV);
						group[n] = e.group;
						n++;
					}
				}
				int i = Optimize(g, m, group, delta);
				if (i < MAX_IT)
				{
					float err = CompleteEntries(delta);
					resValid = true;
					statusBar.Text = "n: " + N + "     i: " + i + "     Δ: " + err.ToString("f2");
				}
			}
		}

		private static void PutCoeff(byte[] data, int index, float value)
		{
			// Rounds and stores 16 bits little-endian: 1.0 * FM is 16384, giving bytes 0x00 and
			// 0x40.
			int s = (int)Math.Round(value);
			data[index] = (byte)s;
			data[index + 1] = (byte)(s >> 8);
		}

		internal static byte[] GetCoeff()
		{
			// Per axis, the offset scaled by FV comes first, then that row of the matrix scaled by
			// FM; gravity fills bytes 0 to 23, magnetic 24 to 47.
			byte[] data = new byte[48];
			PutCoeff(data, 0, bG.x * FV); // accel
			PutCoeff(data, 2, aG.x.x * FM);
			PutCoeff(data, 4, aG.x.y * FM);
			PutCoeff(data, 6, aG.x.z * FM);
			PutCoeff(data, 8, bG.y * FV);
			PutCoeff(data, 10, aG.y.x * FM);
			PutCoeff(data, 12, aG.y.y * FM);
			PutCoeff(data, 14, aG.y.z * FM);
			PutCoeff(data, 16, bG.z * FV);
			PutCoeff(data, 18, aG.z.x * FM);
			PutCoeff(data, 20, aG.z.y * FM);
			PutCoeff(data, 22, aG.z.z * FM);
			PutCoeff(data, 24, bM.x * FV); // magn
			PutCoeff(data, 26, aM.x.x * FM);
			PutCoeff(data, 28, aM.x.y * FM);
			PutCoeff(data, 30, aM.x.z * FM);
			PutCoeff(data, 32, bM.y * FV);
			PutCoeff(data, 34, aM.y.x * FM);
			PutCoeff(data, 36, aM.y.y * FM);
			PutCoeff(data, 38, aM.y.z * FM);
			PutCoeff(data, 40, bM.z * FV);
			PutCoeff(data, 42, aM.z.x * FM);
			PutCoeff(data, 44, aM.z.y * FM);
			PutCoeff(data, 46, aM.z.z * FM);
			return data;
		}

		internal static bool CoeffValid()
		{
			return resValid;
		}

		internal static void AddG(short x, short y, short z)
		{
			CalibEntry e = new CalibEntry();
			e.gx = x;
			e.gy = y;
			e.gz = z;
			if (database.Count < 16)
			{
				// The first 16 entries get groups in fours alternating 1 and 2: entries 0-3 group
				// 1, 4-7 group 2, 8-11 group 1, 12-15 group 2, so neighbouring blocks stay apart
				// in Optimize.
				e.group = (byte)(1 + ((database.Count >> 2) & 1));
			}
			database.Add(e);
			dirty = true;
		}

		internal static void AddM(short x, short y, short z)
		{
			// Only the newest entry is filled, and only while its magnetic values are all zero;
			// otherwise the reading is dropped.
			if (database.Count > 0)
			{
				CalibEntry e = (CalibEntry)database[database.Count - 1];
				if (e.mx == 0 && e.my == 0 && e.mz == 0)
				{
					e.mx = x;
					e.my = y;
					e.mz = z;
					database.ResetItem(database.Count - 1);
					dirty = true;
				}
			}
		}

		/// <summary>
		/// Synthesizes a raw reading for an ideal orientation: ideal vectors are turned by the
		/// angles and mapped through aG, bG and aM, bM, which ReadDevice has set to the inverse
		/// matrices.
		/// </summary>
		private static void AddVector(float psi, float theta, float phi)
		{
			Vector g = new Vector(0, 0, 1);
			g = g.TurnY(-theta).TurnX(-phi);
			g = aG * (g - bG);
			AddG((short)Math.Round(g.x * FV), (short)Math.Round(g.y * FV), (short)Math.Round(g.z * FV));
			Vector m = new Vector(1, 0, 0);
			m = m.TurnZ(-psi).TurnY(-theta).TurnX(-phi);
			m = aM * (m - bM);
			AddM((short)Math.Round(m.x * FV), (short)Math.Round(m.y * FV), (short)Math.Round(m.z * FV));
		}

		/// <summary>
		/// Four rolls at one azimuth and inclination, and four more at the negated inclination
		/// unless it is zero.
		/// </summary>
		private static void AddVectors(float psi, float theta)
		{
			AddVector(psi, theta, 0);
			AddVector(psi, theta, (float)(Math.PI / 2));
			AddVector(psi, theta, (float)(-Math.PI));
			AddVector(psi, theta, (float)(-Math.PI / 2));

			if (theta != 0)
			{
				AddVector(psi, -theta, 0);
				AddVector(psi, -theta, (float)(Math.PI / 2));
				AddVector(psi, -theta, (float)(-Math.PI));
				AddVector(psi, -theta, (float)(-Math.PI / 2));
			}
		}

		/// <summary>
		/// Adds 56 readings: 4 each for four level azimuths, 8 for inclination π/2, and 8 each for
		/// four diagonal azimuths. The first 16 receive groups, so Evaluate's thresholds of 32 and
		/// 8 are met.
		/// </summary>
		private static void AddAllVectors()
		{
			AddVectors(0, 0);
			AddVectors((float)(Math.PI / 2), 0);
			AddVectors((float)(Math.PI), 0);
			AddVectors((float)(Math.PI * 3 / 2), 0);
			AddVectors(0, (float)(Math.PI / 2));
			AddVectors((float)(Math.PI / 4), 0.6154797f);
			AddVectors((float)(Math.PI * 3 / 4), 0.6154797f);
			AddVectors((float)(Math.PI * 5 / 4), 0.6154797f);
			AddVectors((float)(Math.PI * 7 / 4), 0.6154797f);
		}

		private static float GetCoeff(byte[] data, int index)
		{
			// Little-endian 16 bits, sign-extended through the short cast: bytes 0x00, 0xC0 give
			// -16384.
			return (short)(data[index] + (data[index + 1] << 8));
		}

		/// <summary>
		/// Decodes a coefficient block and inverts the matrices so AddAllVectors produces raw
		/// readings the device would map to ideal directions, then refits from them.
		/// </summary>
		internal static void ReadDevice(byte[] data)
		{
			database.Clear();
			bG.x = GetCoeff(data, 0) / FV; // accel
			aG.x.x = GetCoeff(data, 2) / FM;
			aG.x.y = GetCoeff(data, 4) / FM;
			aG.x.z = GetCoeff(data, 6) / FM;
			bG.y = GetCoeff(data, 8) / FV;
			aG.y.x = GetCoeff(data, 10) / FM;
			aG.y.y = GetCoeff(data, 12) / FM;
			aG.y.z = GetCoeff(data, 14) / FM;
			bG.z = GetCoeff(data, 16) / FV;
			aG.z.x = GetCoeff(data, 18) / FM;
			aG.z.y = GetCoeff(data, 20) / FM;
			aG.z.z = GetCoeff(data, 22) / FM;
			bM.x = GetCoeff(data, 24) / FV; // magn
			aM.x.x = GetCoeff(data, 26) / FM;
			aM.x.y = GetCoeff(data, 28) / FM;
			aM.x.z = GetCoeff(data, 30) / FM;
			bM.y = GetCoeff(data, 32) / FV;
			aM.y.x = GetCoeff(data, 34) / FM;
			aM.y.y = GetCoeff(data, 36) / FM;
			aM.y.z = GetCoeff(data, 38) / FM;
			bM.z = GetCoeff(data, 40) / FV;
			aM.z.x = GetCoeff(data, 42) / FM;
			aM.z.y = GetCoeff(data, 44) / FM;
			aM.z.z = GetCoeff(data, 46) / FM;
			aG = Matrix.Inverse(aG);
			aM = Matrix.Inverse(aM);
			AddAllVectors();
			dirty = true;
			Evaluate(true);
		}

		internal static void New()
		{
			database.Clear();
			dirty = false;
			Evaluate(false);
		}

		internal static void Initial()
		{
			database.Clear();
			// An identity correction makes the synthetic readings equal the ideal vectors.
			aG = Matrix.one;
			aM = Matrix.one;
			bG = Vector.zero;
			bM = Vector.zero;
			AddAllVectors();
			dirty = false;
			Evaluate(false);
		}

		internal static void Read(BinaryReader r, int version)
		{
			// Events stay off during the bulk load and are restored in finally, with one
			// ResetBindings so bound views refresh once even if a read throws.
			database.RaiseListChangedEvents = false;
			try
			{
				database.Clear();
				int count = r.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					CalibEntry e = new CalibEntry();
					e.Read(r, version);
					database.Add(e);
				}
			}
			finally
			{
				database.RaiseListChangedEvents = true;
				database.ResetBindings(false);
			}
			Evaluate(true);
			dirty = false;
		}

		internal static void Write(BinaryWriter w)
		{
			int count = database.Count;
			w.Write(count);
			for (int k = 0; k < count; k++)
			{
				CalibEntry e = (CalibEntry)database[k];
				e.Write(w);
			}
			dirty = false;
		}

		private static void WriteVector(TextWriter w, Vector v, float d)
		{
			w.WriteLine(String.Format(Exporter.inv, "{0,7:f3}{1,7:f3}{2,7:f3}{3,9:f3}", v.x, v.y, v.z, d));
		}

		private static void WriteIVector(TextWriter w, Vector v, float d)
		{
			// Scales back to the integer units GetCoeff produces, before rounding.
			w.WriteLine(String.Format(Exporter.inv, "{0,7:f0}{1,7:f0}{2,7:f0}{3,9:f0}", v.x * FM, v.y * FM, v.z * FM, d * FV));
		}

		private static void WriteResult(TextWriter w)
		{
			w.WriteLine();
			w.WriteLine("G");
			WriteVector(w, aG.x, bG.x);
			WriteVector(w, aG.y, bG.y);
			WriteVector(w, aG.z, bG.z);
			w.WriteLine("M");
			WriteVector(w, aM.x, bM.x);
			WriteVector(w, aM.y, bM.y);
			WriteVector(w, aM.z, bM.z);
			w.WriteLine();
			w.WriteLine("Cg");
			WriteIVector(w, aG.x, bG.x);
			WriteIVector(w, aG.y, bG.y);
			WriteIVector(w, aG.z, bG.z);
			w.WriteLine("Cm");
			WriteIVector(w, aM.x, bM.x);
			WriteIVector(w, aM.y, bM.y);
			WriteIVector(w, aM.z, bM.z);
		}

		internal static void SaveText(TextWriter w)
		{
			w.WriteLine("    Gx     Gy     Gz     Mx     My     Mz    Azim   Incl   Roll   |G|    |M|     a      d");
			int count = database.Count;
			for (int k = 0; k < count; k++)
			{
				CalibEntry e = (CalibEntry)database[k];
				e.WriteText(w);
			}
			if (resValid) WriteResult(w);
		}
	}
}
