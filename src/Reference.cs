/*
 * A station with a fixed position whose easting, northing and altitude are shown and edited as
 * text through the shared grid. Columns 0 to 3 are the id, E, N and Alt; any other column is the
 * comment. Read and Write keep a binary order that must match, with an empty comment string
 * standing for null.
 */
using System.IO;

namespace PocketTopo
{
	/// <summary>
	/// Reference stations are stations whose position is already
	/// known and doesn't have to be estimated. They carry an additional
	/// location attribute.
	/// </summary>
	class Reference : Station
	{
		internal MetricLocation loc;
		internal static MetricGrid grid = new MetricGrid();

		/// <summary>
		/// A reference belongs to no trip, so trip is -1.
		/// </summary>
		internal Reference(ID id, MetricLocation loc)
		{
			this.num = id;
			this.loc = loc;
			this.trip = -1;
			this.comment = null;
		}
		public string Id 
		{
			get
			{
				return num.ToString();
			}
			set
			{
				// The setters do not change fields themselves; they forward the text to
				// survey.Change with the selected row and this column index, the same index Set
				// and Get use.
				Station.survey.Change(Station.survey.references, 
					Station.survey.references.Position, 0, value);
			}
		}
		public string E
		{
			get
			{
				return grid.GetE(loc);
			}
			set
			{
				Station.survey.Change(Station.survey.references, 
					Station.survey.references.Position, 1, value);
			}
		}
		public string N
		{
			get
			{
				return grid.GetN(loc);
			}
			set
			{
				Station.survey.Change(Station.survey.references, 
					Station.survey.references.Position, 2, value);
			}
		}
		public string Alt
		{
			get
			{
				return grid.GetH(loc);
			}
			set
			{
				Station.survey.Change(Station.survey.references, 
					Station.survey.references.Position, 3, value);
			}
		}
		internal override void Set(int col, string val) 
		{
			switch (col)
			{
				case 0:
					SetNum(ref num, val);
					break;
				case 1:
					// loc is changed in place, and error records whether the grid rejected the
					// text.
					error = !grid.PutE(ref loc, val);
					break;
				case 2:
					error = !grid.PutN(ref loc, val);
					break;
				case 3:
					error = !grid.PutH(ref loc, val);
					break;
				default:
					// An empty entry clears the comment to null, and Get turns null back into "".
					comment = (val != "") ? val : null;
					break;
			}
		}
		internal override string Get(int col) {
			switch (col) 
			{
				case 0: 
					return Id;
				case 1: 
					return E;
				case 2:
					return N;
				case 3:
					return Alt;
				default: 
					return (comment == null) ? "" : comment;
			}
		}
		/// <summary>
		/// Writes the id, then e and n as 64-bit values, alt as 32-bit, then the comment; Read
		/// depends on this exact order.
		/// </summary>
		internal void Write(FileWriter w) 
		{
			num.Write(w);
			w.w.Write(loc.e);
			w.w.Write(loc.n);
			w.w.Write(loc.alt);
			w.w.Write(comment != null ? comment : "");
		}
		internal void Read(FileReader r) 
		{
			num = ID.Read(r);
			loc.e = r.r.ReadInt64();
			loc.n = r.r.ReadInt64();
			loc.alt = r.r.ReadInt32();
			string s = r.r.ReadString();
			comment = s != "" ? s : null;
		}
		internal void WriteText(TextWriter w) 
		{
			WriteNum(w, num);
			// Fixed-width columns (14, 14, 10) keep text exports aligned.
			w.Write(grid.GetE(loc).PadLeft(14));
			w.Write(grid.GetN(loc).PadLeft(14));
			w.Write(grid.GetH(loc).PadLeft(10));
			w.Write("    ");
			if (comment != null) WriteComment(w, comment);
			w.WriteLine();
		}
		internal void WriteThRef(TextWriter w) 
		{
			w.Write(num.ToString());
			w.Write("\t");
			// Divides by 1000 and prints three decimals, e.g. e = 1234567 gives 1234.567.
			w.Write(string.Format(Exporter.inv, "{0:f3}\t", loc.e/1000.0));
			w.Write(string.Format(Exporter.inv, "{0:f3}\t", loc.n/1000.0));
			w.Write(string.Format(Exporter.inv, "{0:f3}", loc.alt/1000.0));
			w.WriteLine();
		}
	}
}
