/*
 * Writes a drawing and the survey shots to an ASCII DXF file. WriteDXF writes the header and a
 * line-type table, then opens the ENTITIES section. It creates a DXFWriter that holds the writer,
 * options, scale and survey, and passes it to the drawing list and the survey, which call the Dxf*
 * methods. Each of those methods writes pairs of lines, a group code followed by its value. Layer
 * and colour are chosen by comparing the pen against the MainForm pens, which is reference
 * equality for Pen.
 */
using System.Drawing;
using System.IO;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PocketTopo {
	internal class DXFWriter {
		internal TextWriter w;
		private Survey survey;
		internal int scale;
		/// <summary>
		/// Bit set: the SEP* flags choose how entities are split into layers, SIDE swaps which
		/// reference offsets the drawing gets, and GEO adds the reference base location to every
		/// coordinate.
		/// </summary>
		internal enum Options {
			NONE = 0,
			SIDE = 1,
			ENS = 2,
			ENX = 4,
			ENL = 8,
			SEPS = 16,
			SEPX = 32,
			SEPL = 64,
			SEPC = 128,
			GEO = 256
		}
		internal Options opt;

		/// <summary>
		/// Writes group code 8 and a layer name: "Shots" or "XSect" for shot pens depending on
		/// SEPS/SEPX, otherwise a per-colour name under SEPC, else "Sketch"; for example, SEPC with
		/// MainForm.blue gives "Blue", and any unmatched pen under SEPC gives "LGray".
		/// </summary>
		internal void DxfLayer(Pen pen) {
			w.WriteLine(8);
			string name = "Sketch";
			if (pen == MainForm.shotRd) {
				if ((opt & (Options.SEPS | Options.SEPX)) != 0) name = "Shots";
			} else if (pen == MainForm.shotXs || pen == MainForm.shotDa) {
				if ((opt & Options.SEPX) != 0) name = "XSect";
				else if ((opt & Options.SEPS) != 0) name = "Shots";
			} else if ((opt & Options.SEPC) != 0) {
				if (pen == MainForm.black) name = "Black";
				else if (pen == MainForm.red) name = "Red";
				else if (pen == MainForm.blue) name = "Blue";
				else if (pen == MainForm.green) name = "Green";
				else if (pen == MainForm.gray) name = "Gray";
				else if (pen == MainForm.brown) name = "Brown";
				else name = "LGray";
			}
			w.WriteLine(name);
		}

		internal void DxfColor(Pen pen) {
			// Group 62 takes a colour index; pens matching none of the listed ones get 255.
			w.WriteLine(62);
			int col;
			if (pen == MainForm.shotRd || pen == MainForm.shotDa) {
				col = 1;
			} else if (pen == MainForm.shotXs) {
				col = 1;
			} else if (pen == MainForm.black) {
				col = 0;
			} else if (pen == MainForm.red) {
				col = 1;
			} else if (pen == MainForm.blue) {
				col = 5;
			} else if (pen == MainForm.green) {
				col = 3;
			} else if (pen == MainForm.gray) {
				col = 9;
			} else if (pen == MainForm.brown) {
				col = 32;
			} else {
				col = 255;
			}
			w.WriteLine(col);
			// Dashed pens add group 6 naming the "DASH" line type, which WriteDXF defines in the
			// LTYPE table.
			if (pen.DashStyle == DashStyle.Dash) {
				w.WriteLine(6);
				w.WriteLine("DASH");
			}
		}

		/// <summary>
		/// With index 0 this writes groups 10/20 and with index 1 it writes 11/21 (a line's second
		/// point); for example, p=(100,50), offsets 0, scale 100 gives x=1 and y=-0.5, because Y is
		/// negated before dividing.
		/// </summary>
		internal void DxfCoord(Point p, int index, int x0, int y0) {
			double x = p.X + x0;
			double y = -(p.Y + y0);
			if ((opt & Options.GEO) != 0) {
				x += survey.refBase.loc.e;
				y += survey.refBase.loc.n;
			}
			w.WriteLine(10 + index);
			w.WriteLine((x / scale).ToString(Exporter.inv));
			w.WriteLine(20 + index);
			w.WriteLine((y / scale).ToString(Exporter.inv));
		}

		/// <summary>
		/// Each end takes its own offset pair, so the two points may be referred to different
		/// origins.
		/// </summary>
		internal void DxfLine(Point from, Point to, Pen pen, int x0f, int y0f, int x0t, int y0t) {
			w.WriteLine(0);
			w.WriteLine("LINE");
			DxfLayer(pen);
			DxfColor(pen);
			DxfCoord(from, 0, x0f, y0f);
			DxfCoord(to, 1, x0t, y0t);
		}

		internal void DxfPoint(Point p, Pen pen, int x0, int y0) {
			w.WriteLine(0);
			w.WriteLine("POINT");
			DxfLayer(pen);
			DxfColor(pen);
			DxfCoord(p, 0, x0, y0);
		}

		/// <summary>
		/// The radius (group 40) is a fixed 50 drawing units divided by scale.
		/// </summary>
		public void DxfCircle(Point p, Pen pen, int x0, int y0) {
			w.WriteLine(0);
			w.WriteLine("CIRCLE");
			DxfLayer(pen);
			DxfColor(pen);
			DxfCoord(p, 0, x0, y0);
			w.WriteLine(40);
			w.WriteLine((50.0 / scale).ToString(Exporter.inv));
		}

		/// <summary>
		/// Opens a POLYLINE; group 66 = 1 says vertices follow, so callers must add DxfVertex
		/// entries and then DxfEnd.
		/// </summary>
		internal void DxfPolygon(Pen pen) {
			w.WriteLine(0);
			w.WriteLine("POLYLINE");
			w.WriteLine(66);
			w.WriteLine(1);
			DxfLayer(pen);
			DxfColor(pen);
		}

		/// <summary>
		/// A vertex carries a layer but no colour.
		/// </summary>
		internal void DxfVertex(Pen pen, Point p, int x0, int y0) {
			w.WriteLine(0);
			w.WriteLine("VERTEX");
			DxfLayer(pen);
			DxfCoord(p, 0, x0, y0);
		}

		internal void DxfEnd() {
			w.WriteLine(0);
			w.WriteLine("SEQEND");
		}

		internal void DxfText(Point p, string str, int x0, int y0) {
			w.WriteLine(0);
			w.WriteLine("TEXT");
			w.WriteLine(8);
			if ((opt & Options.SEPL) != 0) w.WriteLine("Label");
			else if ((opt & Options.SEPS) != 0) w.WriteLine("Shots");
			else w.WriteLine("Sketch");
			// The text height is a fixed 1.5 and, unlike coordinates, is not divided by scale.
			w.WriteLine(40);
			w.WriteLine(1.5.ToString(Exporter.inv));
			w.WriteLine(1);
			w.WriteLine(str);
			DxfCoord(p, 0, x0, y0);
		}

		internal static void WriteDXF(string name, Survey survey, Drawing list, int scale, Options opt) {
			// An error is reported with the file name, and a partly written file may remain.
			try {
				using (FileStream stream = File.Open(name, FileMode.Create)) {
					using (TextWriter w = new StreamWriter(stream)) {
						w.WriteLine(0);
						w.WriteLine("SECTION");
						w.WriteLine(2);
						w.WriteLine("HEADER");
						// The header sets the version and $INSUNITS; the LTYPE table then defines
						// "DASH" with a total length of 0.6, made of a 0.3 dash and a 0.3 gap.
						w.WriteLine(9);
						w.WriteLine("$ACADVER");
						w.WriteLine(1);
						w.WriteLine("AC1002");
						w.WriteLine(9);
						w.WriteLine("$INSUNITS");
						w.WriteLine(70);
						w.WriteLine(4);
						w.WriteLine(0);
						w.WriteLine("ENDSEC");
						w.WriteLine(0);
						w.WriteLine("SECTION");
						w.WriteLine(2);
						w.WriteLine("TABLES");
						w.WriteLine(0);
						w.WriteLine("TABLE");
						w.WriteLine(2);
						w.WriteLine("LTYPE");
						w.WriteLine(70);
						w.WriteLine(1);
						w.WriteLine(0);
						w.WriteLine("LTYPE");
						w.WriteLine(2);
						w.WriteLine("DASH");
						w.WriteLine(70);
						w.WriteLine(0);
						w.WriteLine(3);
						w.WriteLine("---");
						w.WriteLine(72);
						w.WriteLine(65);
						w.WriteLine(73);
						w.WriteLine(2);
						w.WriteLine(40);
						w.WriteLine(0.6.ToString(Exporter.inv));
						w.WriteLine(49);
						w.WriteLine(0.3.ToString(Exporter.inv));
						w.WriteLine(49);
						w.WriteLine((-0.3).ToString(Exporter.inv));
						w.WriteLine(0);
						w.WriteLine("ENDTAB");
						w.WriteLine(0);
						w.WriteLine("ENDSEC");
						w.WriteLine(0);
						w.WriteLine("SECTION");
						w.WriteLine(2);
						w.WriteLine("ENTITIES");
						DXFWriter dxf = new DXFWriter();
						dxf.w = w;
						dxf.opt = opt;
						dxf.scale = scale;
						dxf.survey = survey;
						int x0, y0, x0r, y0r;
						// GetRef returns two origin pairs; with SIDE the drawing gets y0r and x0r
						// in that order, otherwise x0 and y0, and the drawing is written before
						// the survey's shots.
						survey.GetRef(out x0, out y0, out x0r, out y0r);
						list.WriteDXF(dxf, (opt & Options.SIDE) != 0 ? y0r : x0, (opt & Options.SIDE) != 0 ? x0r : y0);
						survey.WriteDXF(dxf, MainForm.shotRd, MainForm.shotXs);
						w.WriteLine(0);
						w.WriteLine("ENDSEC");
						w.WriteLine(0);
						w.WriteLine("EOF");
						w.Close();
					}
				}
			} catch {
				MessageBox.Show(Exporter.main.fileError.Text + name);
			}
		}
	}
}
