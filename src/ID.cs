/*
 * Packs a station identifier into one int. Non-negative values hold a series in the high 16 bits
 * and a station in the low 16 ("series.station"). Values from LIMIT up to just below RESVD hold a
 * plain station number offset by LIMIT, and -1 is undefined. Parsing, printing, stepping and the
 * file format all decode this same layout.
 */
namespace PocketTopo {
using System;


public struct ID: IComparable {
	public static ID UNDEF = new ID(-1);
	const int LIMIT = -(1 << 20);
	const int RESVD = -256;
	public static ID DEFAULT = new ID(1 << 16);
	const int UNDEF_VAL = -1;

	int value;
	private ID(int value) {
		this.value = value;
	}

	public ID(int ser, int num) {
		value = (ser << 16) + num;
	}

	public ID(string s) {
		value = UNDEF_VAL;
		s = s.TrimStart();
		if (s != "") {
			try {
				int dot = s.LastIndexOf('.');
				if (dot < 0) {
					int num = int.Parse(s);
					// Plain numbers are accepted from 0 to RESVD-LIMIT-1 (1048319), so "5" is
					// stored as LIMIT+5.
					if ((num >= 0) && (num < RESVD - LIMIT)) value = num + LIMIT;
				} else {
					string ser = s.Substring(0, dot);
					int num = ushort.Parse(s.Substring(dot + 1));
					// A parse failure, a series outside 0..32767 or a station over 65535 leaves
					// the value at -1.
					try {
						int series = short.Parse(ser);
						if (series >= 0) {
							value = (series << 16) + num;
							return;
						}
					} catch {
					}
				}
			} catch {
			}
		}
	}

	public static bool operator == (ID a, ID b) {
		return a.value == b.value;
	}

	public static bool operator != (ID a, ID b) {
		return a.value != b.value;
	}

	/// <summary>
	/// Dotted IDs step to the next series with the same station (2.7 becomes 3.7), and plain
	/// numbers step by one. Past either end, or from reserved values, the result is undefined.
	/// </summary>
	internal ID NextMajor() {
		int val = UNDEF_VAL;
		if (value >= 0) {
			if (value <= 0x7ffeffff) val = value + 0x10000;
		} else if (value < RESVD - 1) {
			val = value + 1;
		}
		return new ID(val);
	}

	internal static ID NewStart(Survey survey, ID hint){
		ID id = Config.nextId;
		// When the hint is dotted, a plain number below 32768 becomes series n, station 0.
		// Subtraction binds before the shift, so this is (value - LIMIT) << 16, and 5 becomes 5.0.
		if ((hint.value >= 0) && (id.value >= LIMIT) && (id.value < LIMIT + 0x8000)){
			id.value = id.value - LIMIT << 16;
		}
		while (survey.SearchById(id) != null) id = id.NextMajor();
		Config.nextId = id.NextMajor();
		return id;
	}

	public override string ToString() {
		if (value >= 0) {
			return (value >> 16) + "." + (value & 0xffff);
		} else if (value < RESVD) {
			return (value - LIMIT).ToString();
		} else {
			return "";
		}
	}

	public override bool Equals (Object obj)
	{
		return obj is ID && (((ID)obj).value == value);
	}

	public override int GetHashCode ()
	{
		return value;
	}

	public int CompareTo(Object obj) {
		return value - ((ID)obj).value;
	}

	internal int Series() {
		if ((value >= 0) || (value < LIMIT)) {
			return (int) ((uint) value >> 16);
		} else {
			return -1;
		}
	}

	public string SeriesString() {
		if (value >= 0) {
			return (value >> 16).ToString();
		} else {
			return "";
		}
	}

	internal int Station() {
		if ((value >= 0) || (value < LIMIT)) {
			return (value & 0xffff);
		} else if (value < RESVD) {
			return value - LIMIT;
		} else {
			return 0;
		}
	}

	public ID Next() {
		return new ID(value + 1);
	}

	public ID NextStat(Survey survey) {
		ID id;
		for (id = Next(); survey.SearchById(id) != null; id = id.Next()) {
			continue;
		}
		return id;
	}

	internal bool NextTo(ID id) {
		return Math.Abs(id.value - value) == 1;
	}

	// returns negative if a is smaller
	internal static int Dist(ID a, ID b) {
		return (a.value - b.value);
	}

	internal void Adjust(int inc) {
		value += inc;
	}

	internal void PrepWrite(FileWriter w) {
	}

	internal void Write(FileWriter w) {
		int val = value;
		// Undefined is written as int.MinValue and plain numbers are moved down next to it, so
		// plain n is written as int.MinValue + n + 1. Dotted values are written unchanged, and
		// Read undoes the shift.
		if (val == UNDEF_VAL) val = int.MinValue;
		else if (val < 0) val -= int.MaxValue + LIMIT;
		w.w.Write(val);
	}

	internal static ID Read(FileReader r) {
		int val = r.r.ReadInt32();
		if (val == int.MinValue) val = UNDEF_VAL;
		else if (val < 0) val += int.MaxValue + LIMIT;
		return new ID(val);
	}

}
}
