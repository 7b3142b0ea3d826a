/*
 * Holds one calibration reading: six raw sensor values from the g and m triples, a group tag and a
 * valid flag, plus derived angles, lengths and a delta that are set elsewhere and flagged by
 * evaluated. Read and Write move only the raw values, group and valid, in a fixed binary order, so
 * a freshly read entry is unevaluated until it is recomputed. The string properties feed a table
 * display and return empty text for derived values until evaluated is true. WriteText emits the
 * same data as fixed-width text columns.
 */
using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.IO;
using System.Globalization;


namespace PocketTopo
{
    #region Calibration
    ///////////////////////////////////////////////////////////////////////////
    ///Calibration
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Calibration groups: readings of one group are the same shot at different rolls.
    /// </summary>
    enum Groups : byte { None = 0, A = 1, B = 2 }

    class CalibEntry
    {
        internal const int UNDEF = Int32.MinValue;
        internal short gx, gy, gz;
        internal short mx, my, mz;
        internal float azimuth;
        internal float incl;
        internal float roll;
        internal float glen;
        internal float mlen;
        internal float alpha;
        internal float delta;
        internal bool valid;
        internal bool evaluated;
        internal byte group;

        /// <summary>
        /// Starts with unit lengths, alpha at a quarter turn (π/2 radians), and the entry counted
        /// as valid but unevaluated.
        /// </summary>
        internal CalibEntry()
        {
            glen = mlen = 1;
            alpha = (float)(Math.PI/2);
            valid = true;
            evaluated = false;
        }

        private string GetAng(float val)
        {
            // Derived angles are kept in radians and scaled so a full turn equals
            // Config.fullCircle, e.g. π/2 shows as 90.0 when that value is 360.
            if (!evaluated) return "";
            return (val * Config.fullCircle / (2*Math.PI)).ToString("f1");
        }

        public string Valid
        {
            get { return valid ? "*" : ""; }
            // Only an empty string or a single space clears the flag; any other text, null
            // included, sets it.
            set { valid = value != "" && value != " "; }
        }

         public string Valid2
        {
             get { return valid ? "*" : ""; }
             set { valid = value != "" && value != " "; }
         }

         public string Group
         {
             get {
                 // Any stored value other than 1 or 2, including one read from a stream, shows as
                 // a blank.
                 if (group == (byte)Groups.A)
                     return "A";
                 else if (group == (byte)Groups.B)
                     return "B";
                 else 
                     return " "; 
             
             }
             set {
                 // Upper or lower case A and B select a group; any other text falls back to None.
                 group = (value == "A" || value == "a") ? (byte)Groups.A 
                 : (value == "B" || value == "b") ? (byte)Groups.B 
                 : (byte)Groups.None; 
             }
         }

        public string Gx { get { return gx.ToString(); } }
        public string Gy { get { return gy.ToString(); } }
        public string Gz { get { return gz.ToString(); } }
        public string Mx { get { return mx.ToString(); } }
        public string My { get { return my.ToString(); } }
        public string Mz { get { return mz.ToString(); } }

        public string Azimuth { get { return GetAng(azimuth); } }
        public string Incl { get { return GetAng(incl); } }
        public string Roll { get { return GetAng(roll); } }
        public string GLen { get { if (!evaluated) return ""; return glen.ToString("f3"); } }
        public string MLen { get { if (!evaluated) return ""; return mlen.ToString("f3"); } }
        public string Alpha { get { return GetAng(alpha); } }
        /// <summary>
        /// Delta stays hidden for invalid entries as well as for unevaluated ones.
        /// </summary>
        public string Delta { get { if (!evaluated || !valid) return ""; return delta.ToString("f2"); } }

        internal void ToggleValid()
        {
            valid = !valid;
            Calibrate.dirty = true;
        }

        internal void IncGroup()
        {
            // Cycles None → A → B → None.
            group = (byte)((group + 1) % 3);
            Calibrate.dirty = true;
        }

        internal void Read(BinaryReader r, int version)
        {
            // Stream layout is six Int16 values, a group byte and a Boolean, 14 bytes per entry;
            // Write must keep exactly this order. Derived values aren't stored, so evaluated is
            // cleared.
            gx = r.ReadInt16();
            gy = r.ReadInt16();
            gz = r.ReadInt16();
            mx = r.ReadInt16();
            my = r.ReadInt16();
            mz = r.ReadInt16();
            group = r.ReadByte();
            valid = r.ReadBoolean();
            evaluated = false;
        }

        internal void Write(BinaryWriter w)
        {
            w.Write(gx);
            w.Write(gy);
            w.Write(gz);
            w.Write(mx);
            w.Write(my);
            w.Write(mz);
            w.Write(group);
            w.Write(valid);
        }

        private static CultureInfo inv = CultureInfo.InvariantCulture;

        private void WriteAngle(TextWriter w, float val)
        {
            // Same radian-to-Config.fullCircle scaling as GetAng, formatted with Exporter.inv to
            // one decimal in 7 columns.
            w.Write(String.Format(Exporter.inv, "{0,7:f1}", val * Config.fullCircle / (2*Math.PI)));
        }

        internal void WriteText(TextWriter w)
        {
            // Row layout: group letter, six raw values right-aligned in 7 columns, then, only when
            // evaluated, azimuth, inclination, roll, both lengths and alpha, with delta only for
            // valid entries, so rows can differ in column count.
            w.Write(Group);
            w.Write("{0,7:d}", gx);
            w.Write("{0,7:d}", gy);
            w.Write("{0,7:d}", gz);
            w.Write("{0,7:d}", mx);
            w.Write("{0,7:d}", my);
            w.Write("{0,7:d}", mz);
            if (evaluated)
            {
                WriteAngle(w, azimuth);
                WriteAngle(w, incl);
                WriteAngle(w, roll);
                w.Write(String.Format(Exporter.inv, "{0,7:f3}", glen));
                w.Write(String.Format(Exporter.inv, "{0,7:f3}", mlen));
                WriteAngle(w, alpha);
                if (valid)
                {
                    w.Write(String.Format(Exporter.inv, "{0,7:f2}", delta));
                }
            }
            w.WriteLine();
        }

    }
    #endregion
}
