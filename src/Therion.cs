/*
 * Writes the survey and both sketches to a Therion text file: the survey data first, then a PLAN
 * section with the outline drawing, then an ELEVATION section with the side view. Each sketch
 * interleaves survey parts with drawing passes 1, 2 and 0, placed at the reference origin. Any
 * exception shows the file error text followed by the name.
 */
namespace PocketTopo {
	internal class Therion {
		private static void WriteThSketch(System.IO.TextWriter w, Survey survey, Drawing list, bool side) {
			int xf, yf, xt, yt;
			survey.GetRef(out xf, out yf, out xt, out yt);
			if (side) {
				xf = yt;
				yf = xt;
			}
			survey.WriteThSketch1(w, side);
			list.WriteTherion(w, xf, yf, 1);
			survey.WriteThSketch2(w, side);
			list.WriteTherion(w, xf, yf, 2);
			list.WriteTherion(w, xf, yf, 0);
		}

		internal static void WriteExport(string name, Survey survey, Drawing outline, Drawing sideview) {
			try {
				using (System.IO.Stream s = System.IO.File.Open(name, System.IO.FileMode.Create))
				using (System.IO.TextWriter w = new System.IO.StreamWriter(s)) {
					survey.WriteTherion(w);
					w.WriteLine();
					w.WriteLine("PLAN");
					WriteThSketch(w, survey, outline, false);
					w.WriteLine();
					w.WriteLine("ELEVATION");
					WriteThSketch(w, survey, sideview, true);
					w.Close();
				}
			}
			catch {
				System.Windows.Forms.MessageBox.Show(Exporter.main.fileError.Text + name);
			}
		}
	}
}
