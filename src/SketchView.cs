/*
 * Draws one sketch of the survey, plan or side view, into an off-screen bitmap and turns pointer
 * input into edits of that sketch's drawing list. A press records a Delete for the element at the
 * point when erasing, starts a polygon when a pen is set, passes the point to XSection.Add, or
 * else begins a drag. Moves extend the polygon, or offset the list or pan the map. A release
 * without movement selects the nearest station, whose info replaces the scale text. Setup must run
 * before painting, because OnPaint uses the list and map it stores.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PocketTopo {
	internal class SketchView : Control {
		/// <summary>
		/// Stored in mX to mark that no press or drag is in progress.
		/// </summary>
		private const int UNDEF = int.MinValue;
		internal Survey survey;
		internal MainForm form;
		internal Pen pen;
		internal bool erase;
		internal bool offset;
		internal bool cornerMove;
		private Drawing list;
		private bool side;
		private Mapping map;
		private Polygon actualLine;
		private int mX = UNDEF, mY;
		private bool moved;
		private static Brush gray = new SolidBrush(Color.Gray);
		private static StringFormat format = new StringFormat();
		/// <summary>
		/// Set by Setup and cleared after the next paint, so the origin is centred at most once per
		/// Setup.
		/// </summary>
		private bool first;
		internal Station tapped;
		private Bitmap buffer;

		internal void Setup(Drawing list, Mapping map, bool side) {
			this.list = list;
			this.map = map;
			this.side = side;
			actualLine = null;
			format.Alignment = StringAlignment.Center;
			tapped = null;
			first = true;
		}

		internal void ResetFocus() {
			tapped = null;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e) {
			// The bitmap is rebuilt only when the control's size changes; the old one is disposed
			// first.
			if (buffer == null || buffer.Width != Width || buffer.Height != Height) {
				if (buffer != null) buffer.Dispose();
				buffer = new Bitmap(Width, Height);
			}
			Graphics g = Graphics.FromImage(buffer);
			g.Clear(Color.White);
			if (Config.rasterVisible && map.BigScale) {
				// Grid spacing is one unit, or five units when Config.unit is at most Config.FEET.
				int unit = (int) Config.unit;
                                if (Config.unit <= Config.FEET) unit = (int) (5*Config.unit);
				Rectangle world = new Rectangle();
				map.Screen2World(e.ClipRectangle, ref world);
				// Integer division snaps to a grid multiple toward zero, e.g. 1234 with unit 100
				// gives 1200, and -1234 gives -1200.
				int x = world.X/unit*unit, y = world.Y/unit*unit;
				int r = world.Right/unit*unit, b = world.Bottom/unit*unit;
				int xx, yy;
				while (x <= r) {
					map.World2Screen(x, y, out xx, out yy);
					g.DrawLine(MainForm.lgray, xx, e.ClipRectangle.Top, xx, e.ClipRectangle.Bottom);
					x += unit;
				}
				// Only yy is used here, so the x left past r by the first loop does not matter.
				while (y <= b) {
					map.World2Screen(x, y, out xx, out yy);
					g.DrawLine(MainForm.lgray, e.ClipRectangle.Left, yy, e.ClipRectangle.Right, yy);
					y += unit;
				}
			}
			string text;
			if (tapped != null)
				text = survey.StationInfo(tapped);
			else
				text = map.ScaleText();
			// The text sits on the bottom edge, centred on half the width through the alignment
			// set in Setup.
			int yoff = Height-(int)g.MeasureString(text, MainForm.textFont).Height-1;
			g.DrawString(text, MainForm.textFont, MainForm.grayBrush, Width>>1, yoff, format);
			int count;
			if (side)
				count = survey.PaintSideview(map, g, e.ClipRectangle, Config.showSketchId, MainForm.shotRd, MainForm.shotXs);
			else
				count = survey.PaintOutline(map, g, e.ClipRectangle, Config.paintAll,
					Config.showSketchId, MainForm.shotRd, MainForm.shotXs, MainForm.shotOr, MainForm.shotOr);
			int xf, yf, xt, yt;
			survey.GetRef(out xf, out yf, out xt, out yt);
			if (side) {
				// The side view swaps the reference axes, so the origin is taken from the opposite
				// end's coordinates; Therion.cs and DXFWriter.cs do the same swap.
				xf = yt;
				yf = xt;
			}
			// count totals what the survey and this drawing list painted inside the clip
			// rectangle.
			count += list.Paint(g, e.ClipRectangle, xf, yf);
			// The whole frame reaches the screen in one copy; the empty OnPaintBackground leaves
			// no separate clearing step.
			e.Graphics.DrawImage(buffer, 0, 0);
			g.Dispose();
			// If the first paint after Setup drew nothing, the map origin moves to the reference
			// point and a second paint follows.
			if (first && count == 0) {
				map.SetOrigin(xf, yf);
				Invalidate();
			}
			first = false;
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			if (erase) {
				int x, y;
				map.Screen2AltWorld(e.X, e.Y, out x, out y);
				Element a = list.Search(x, y);
				if (a != null)
					Delete.AddNew(list, a);
				return;
			}
			// A pen takes priority over a pending cross-section, and either one takes priority
			// over a drag.
			if (pen != null)
				actualLine = Polygon.AddNew(list, e.X, e.Y, pen);
			else if (XSection.actual != null) {
				XSection.Add(list, e.X, e.Y);
				form.ReenableMove();
			} else {
				mX = e.X;
				mY = e.Y;
				moved = false;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			if (actualLine != null)
				actualLine.AddPoint(e.X, e.Y);
			else if (!(erase || mX == UNDEF)) {
				if (offset)
					list.Offset(e.X - mX, e.Y - mY);
				else
 					map.MoveOrigin(mX-e.X, mY-e.Y);
				mX = e.X;
				mY = e.Y;
				moved = true;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			// A tap: no eraser, no pen, a recorded press and no movement; the previous selection
			// is passed to the search.
			if ((!erase && pen == null && mX != UNDEF) && !moved) {
				int x, y;
				map.Screen2World(e.X, e.Y, out x, out y);
				if (side)
					tapped = survey.NearestSide(x, y, map.Delta, tapped, null);
				else
					tapped = survey.Nearest(x, y, map.Delta, Config.paintAll, tapped, null);
				Invalidate();
			}
			// Every release ends the current polygon and any drag.
			actualLine = null;
			mX = UNDEF;
		}

		protected override void OnPaintBackground(PaintEventArgs e) {}

		/// <summary>
		/// The arrow keys pan the view (MainForm.Form_KeyDown) instead of moving the focus.
		/// </summary>
		protected override bool IsInputKey(Keys keyData) {
			return (keyData >= Keys.Left && keyData <= Keys.Down) || base.IsInputKey(keyData);
		}

		/// <summary>
		/// For another control to pan this map; it does not clear moved.
		/// </summary>
		internal void MoveMouseDown(object sender, MouseEventArgs e) {
			mX = e.X;
			mY = e.Y;
		}

		internal void MoveMouseMove(object sender, MouseEventArgs e) {
			if (mX != UNDEF) {
				map.MoveOrigin(mX-e.X, mY-e.Y);
				mX = e.X;
				mY = e.Y;
				moved = true;
			}
		}

		internal void MoveMouseUp(object sender, MouseEventArgs e) {
			mX = UNDEF;
		}
	}
}
