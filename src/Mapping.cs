/*
 * Converts between world coordinates and pixels of a control. A screen point is the control centre
 * plus (world - origin) / scaleFact, so scaleFact is world units per pixel. A second origin (x1,
 * y1) serves an alternate frame, and zooming steps through a fixed ladder of ratios. The centre is
 * cached, so Prepare must run again after the control changes size.
 */
namespace PocketTopo {


using System;
using System.Windows.Forms;
using System.Drawing;


class Mapping {
	internal Control ctrl; // used to get the size of the displayed work area

	private static int PixPerMm = 5;
	private static int delta = 8;

	private int x0, y0;
	private int x1, y1;
	private int mx, my; // 1/2*screen size
	private int scaleFact;

	internal Mapping(Control ctrl) {
		this.ctrl = ctrl;
		Reset();
	}

	/// <summary>
	/// This is static and so changes every Mapping; an existing scale factor is only recomputed by
	/// its next Reset or Read.
	/// </summary>
	internal static void SetVga(int size) {
		PixPerMm = 10;
		delta = size/30;
	}

	internal String ScaleText() {
		return "1:" + (scaleFact * PixPerMm);
	}

	internal bool BigScale {
		get {return scaleFact < 1000 / PixPerMm;}
	}

	internal int Delta {
		// Converts the delta pixel distance into world units at the current zoom.
		get {return delta * scaleFact;}
	}

	internal void Prepare(){
		mx = ctrl.Width / 2;
		my = ctrl.Height / 2;
	}

	internal void Reset() {
		x0 = y0 = 0;
		// 500/PixPerMm gives 1:500 at either pixel density: 100 by default, 50 after SetVga.
		scaleFact = 500 / PixPerMm;
		Prepare();
	}

	internal void SetOrigin(int x, int y) {
		x0 = x; y0 = y;
	}

	internal void MoveOrigin(int dx, int dy) {
		x0 += dx * scaleFact;
		y0 += dy * scaleFact;
		ctrl.Invalidate();
	}

	internal void SetAltOffset(int dx, int dy) {
		// The alternate origin is fixed relative to the origin at the time of this call; a later
		// MoveOrigin does not shift it.
		x1 = x0 + dx; y1 = y0 + dy;
	}

	internal void Larger(){
		// Steps to the next smaller ratio: at 5 px/mm, scaleFact 100 (1:500) becomes 300/5 = 60
		// (1:300). Integer division can leave ratios off the ladder, e.g. 75/10 = 7 reads as 1:70
		// on VGA.
		int sf = scaleFact * PixPerMm;
		if (sf >= 50000) scaleFact = 20000 / PixPerMm;
		else if (sf >= 20000) scaleFact = 10000 / PixPerMm;
		else if (sf >= 10000) scaleFact = 5000 / PixPerMm;
		else if (sf >= 5000) scaleFact = 3000 / PixPerMm;
		else if (sf >= 3000) scaleFact = 2000 / PixPerMm;
		else if (sf >= 2000) scaleFact = 1500 / PixPerMm;
		else if (sf >= 1500) scaleFact = 1000 / PixPerMm;
		else if (sf >= 1000) scaleFact = 750 / PixPerMm;
		else if (sf >= 750) scaleFact = 500 / PixPerMm;
		else if (sf >= 500) scaleFact = 300 / PixPerMm;
		else if (sf >= 300) scaleFact = 200 / PixPerMm;
		else if (sf >= 200) scaleFact = 150 / PixPerMm;
		else if (sf >= 150) scaleFact = 100 / PixPerMm;
		else if (sf >= 100) scaleFact = 75 / PixPerMm;
		else scaleFact = 50 / PixPerMm;
		ctrl.Invalidate();
	}

	internal void Smaller(){
		int sf = scaleFact * PixPerMm;
		if (sf <= 50) scaleFact = 75 / PixPerMm;
		else if (sf <= 75) scaleFact = 100 / PixPerMm;
		else if (sf <= 100) scaleFact = 150 / PixPerMm;
		else if (sf <= 150) scaleFact = 200 / PixPerMm;
		else if (sf <= 200) scaleFact = 300 / PixPerMm;
		else if (sf <= 300) scaleFact = 500 / PixPerMm;
		else if (sf <= 500) scaleFact = 750 / PixPerMm;
		else if (sf <= 750) scaleFact = 1000 / PixPerMm;
		else if (sf <= 1000) scaleFact = 1500 / PixPerMm;
		else if (sf <= 1500) scaleFact = 2000 / PixPerMm;
		else if (sf <= 2000) scaleFact = 3000 / PixPerMm;
		else if (sf <= 3000) scaleFact = 5000 / PixPerMm;
		else if (sf <= 5000) scaleFact = 10000 / PixPerMm;
		else if (sf <= 10000) scaleFact = 20000 / PixPerMm;
		else scaleFact = 50000 / PixPerMm;
		ctrl.Invalidate();
	}

	internal int ScaleFactor() {
		return scaleFact;
	}


	internal void World2Screen(int wx, int wy, out int sx, out int sy) {
		// Integer division truncates toward zero, so points left of or above the origin round
		// toward it rather than down.
		sx = mx + (wx - x0) / scaleFact;
		sy = my + (wy - y0) / scaleFact;
	}

	internal void World2Screen(Rectangle w, ref Rectangle s) {
		s.X = mx + (w.X - x0) / scaleFact;
		s.Y = my + (w.Y - y0) / scaleFact;
		s.Width = w.Width / scaleFact;
		s.Height = w.Height / scaleFact;
	}

	internal void AltWorld2Screen(int wx, int wy, out int sx, out int sy) {
		sx = mx + (wx - x1) / scaleFact;
		sy = my + (wy - y1) / scaleFact;
	}

	internal void AltWorld2Screen(Rectangle w, ref Rectangle s) {
		s.X = mx + (w.X - x1) / scaleFact;
		s.Y = my + (w.Y - y1) / scaleFact;
		s.Width = w.Width / scaleFact;
		s.Height = w.Height / scaleFact;
	}


	internal void Screen2World(int sx, int sy, out int wx, out int wy) {
		wx = (sx - mx) * scaleFact + x0;
		wy = (sy - my) * scaleFact + y0;
	}

	internal void Screen2World(Rectangle s, ref Rectangle w) {
		w.X = (s.X - mx) * scaleFact + x0;
		w.Y = (s.Y - my) * scaleFact + y0;
		w.Width = s.Width * scaleFact;
		w.Height = s.Height * scaleFact;
	}

	internal void Screen2AltWorld(int sx, int sy, out int wx, out int wy) {
		wx = (sx - mx) * scaleFact + x1;
		wy = (sy - my) * scaleFact + y1;
	}

	internal void Screen2AltWorld(Rectangle s, ref Rectangle w) {
		w.X = (s.X - mx) * scaleFact + x1;
		w.Y = (s.Y - my) * scaleFact + y1;
		w.Width = s.Width * scaleFact;
		w.Height = s.Height * scaleFact;
	}

	internal void Write(FileWriter w) {
		w.w.Write(x0);
		w.w.Write(y0);
		// The ratio is saved instead of scaleFact so files read correctly at either density: 50 on
		// VGA is saved as 500 and read back as 100 at 5 px/mm.
		w.w.Write(scaleFact * PixPerMm);
	}

	internal void Read(FileReader r) {
		x0 = r.r.ReadInt32();
		y0 = r.r.ReadInt32();
		scaleFact = r.r.ReadInt32() / PixPerMm;
	}
}
}
