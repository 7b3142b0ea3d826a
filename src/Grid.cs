/*
 * Converts the easting, northing and height of a MetricLocation between stored numbers and text.
 * MetricGrid keeps each coordinate as an integer in thousandths of the shown unit and uses the
 * type's MinValue as "no value", showing it as empty text and storing it again for blank input.
 * The Put methods return false on text that doesn't parse.
 */
using System;
using System.Windows.Forms;

namespace PocketTopo
{
    public abstract class Grid
    {
        public abstract string ToString(MetricLocation loc);
        public abstract string GetE(MetricLocation loc);
        public abstract string GetN(MetricLocation loc);
        public abstract string GetH(MetricLocation loc);
        public abstract bool   PutE(ref MetricLocation loc, string s);
        public abstract bool   PutN(ref MetricLocation loc, string s);
        public abstract bool   PutH(ref MetricLocation loc, string s);
    }

    #region MetricGrid

    public class MetricGrid : Grid
    {
        public override string ToString(MetricLocation loc)
        {
            // Formats the raw values to one decimal: e = 12345 gives 12.3.
            String s = (loc.e / 1000.0).ToString("f1");
            s += " / ";
            s += (loc.n / 1000.0).ToString("f1");
            s += " / ";
            s += (loc.alt / 1000.0).ToString("f1");
            return s;
        }

        public override string GetE(MetricLocation loc)
        {
            if (loc.e == long.MinValue) return "";
            return (loc.e / 1000.0).ToString("f2");
        }

        public override string GetN(MetricLocation loc)
        {
            if (loc.n == long.MinValue) return "";
            return (loc.n / 1000.0).ToString("f2");
        }

        public override string GetH(MetricLocation loc)
        {
            if (loc.alt == int.MinValue) return "";
            return (loc.alt / 1000.0).ToString("f2");
        }

        public override bool PutE(ref MetricLocation loc, String s)
        {
            // Whitespace-only text also counts as blank.
            if (s.TrimStart() == "")
            {
                loc.e = long.MinValue;
                return true;
            }

            try
            {
                // Parsed with the current culture and rounded to the nearest thousandth, so
                // 12.3456 becomes 12346; on a parse failure the exception is caught and loc keeps
                // its old value.
                loc.e = (long)Math.Round(double.Parse(s) * 1000);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool PutN(ref MetricLocation loc, String s)
        {
            if (s.TrimStart() == "")
            {
                loc.n = long.MinValue;
                return true;
            }

            try
            {
                loc.n = (long)Math.Round(double.Parse(s) * 1000);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool PutH(ref MetricLocation loc, String s)
        {
            if (s.TrimStart() == "")
            {
                loc.alt = int.MinValue;
                return true;
            }
            try
            {
                // Height is stored as int, unlike the long easting and northing.
                loc.alt = (int)Math.Round(double.Parse(s) * 1000);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    #endregion
}
