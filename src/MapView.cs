/*
 * Draws the current survey into a bitmap the size of the control, showing the file name at the top
 * and a status line at the bottom. Dragging pans the shared Mapping, and a tap that does not move
 * selects the nearest station, whose details then replace the totals in the status line. Setup
 * must run before the first paint, since it sets the text alignment and arms the first-paint jump
 * to the reference point.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace PocketTopo
{
	/// <summary>
	/// In this control the loaded cave is drawn and the user can navigate
	/// through the cave and select the most crucial stations along with
	/// their parameters.
	/// </summary>
	class MapView : Control
	{
		private static StringFormat format = new StringFormat();

		/// <summary>
		/// While mX holds UNDEF no press is active, so mouse moves are ignored.
		/// </summary>
		private const int UNDEF = int.MinValue;
		private int mX = UNDEF;
		private int mY;
		private bool moved;
		private bool first;
		internal Station tapped;
		internal Survey survey;
		internal Mapping map;

		private Bitmap buffer;

		internal void Setup()
		{
			format.Alignment = StringAlignment.Center;
			tapped = null;
			first = true;
		}
		protected override void OnPaint(PaintEventArgs a)
		{
			// The bitmap is rebuilt only when the control's size changes, and the old one is
			// disposed first.
			if (buffer == null || buffer.Width != Width || buffer.Height != Height) {
				if (buffer != null) buffer.Dispose();
				buffer = new Bitmap(Width,Height);
			}
			Graphics g = Graphics.FromImage(buffer);
			survey.Update();
			g.Clear(Color.White);
			try {
				// Builds "folder: name" from the last folder and the bare file name, e.g. a path
				// ending in Main\cave.top gives "Main: cave"; if this fails, for example with no
				// file set, the title is simply left out.
				string s = Path.GetDirectoryName(Config.actualFile);
				int i = s.LastIndexOf(Path.DirectorySeparatorChar);
				if (i >= 0) s = s.Substring(i+1) + ": ";
				else s = "";
				s += Path.GetFileNameWithoutExtension(Config.actualFile);
				g.DrawString(s, MainForm.textFont, MainForm.grayBrush,
							Width>>1, 1, format);
			} catch {}
			string txt;
			if (tapped != null) {
				txt = survey.StationInfo(tapped);
			} else {
				// Length and height are divided by Config.unit and shown with one decimal and the
				// unit sign, with the map scale between them.
				txt = "L = " + (survey.Length/Config.unit).ToString("f1");
				txt += Config.unitCh;
				txt += "     ";
				txt += map.ScaleText();
				txt += "     H = ";
				txt += (survey.Height/Config.unit).ToString("f1");
				txt += Config.unitCh;
			}
			// Puts the bottom of the text one pixel above the control's bottom edge.
			int y = Height-(int)g.MeasureString(txt,MainForm.textFont).Height-1;
			g.DrawString(txt, MainForm.textFont, MainForm.grayBrush,
					Width>>1,y, format);
			int h = survey.PaintOutline(map, g, a.ClipRectangle, true, 
					Config.showMapId, MainForm.shotRd, null, MainForm.black, null);
			a.Graphics.DrawImage(buffer,0,0);
			g.Dispose();

			// Only on the first paint after Setup: if nothing was drawn, the view is centred on
			// the reference point and painted once more; clearing first stops this from repeating.
			if (first && h == 0) {
				// in the case of nothing painted jump to the reference
				int e,n,alt,id;
				survey.GetRef(out e, out n, out alt, out id);
				map.SetOrigin(e,n);
				Invalidate();
			}
			first = false;
		}
		protected override void OnMouseDown(MouseEventArgs a)
		{
			mX = a.X;
			mY = a.Y;
			moved = false;
		}
		protected override void OnMouseMove(MouseEventArgs a)
		{
			if (mX != UNDEF) {
				// Pans by the pointer's movement since the last event, and sets moved so the
				// release is not taken as a tap.
				map.MoveOrigin(mX-a.X, mY-a.Y);
				mX = a.X;
				mY = a.Y;
				moved = true;
			}
		}
		protected override void OnMouseUp(MouseEventArgs a)
		{
			// A release without dragging is a tap: it is converted to world coordinates and the
			// nearest station within Delta is searched for.
			if (mX != UNDEF && !moved) {
				int x,y;
				map.Screen2World(a.X,a.Y,out x,out y);
				tapped = survey.Nearest(x,y,map.Delta,true,tapped,null);
				Invalidate();
			}
			mX = UNDEF;
		}
		/// <summary>
		/// Left empty because OnPaint covers the whole control with the bitmap, so erasing first
		/// would only cause flicker.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs a)
		{
		}
		/// <summary>
		/// The arrow keys pan the view (MainForm.Form_KeyDown) instead of moving the focus.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			return (keyData >= Keys.Left && keyData <= Keys.Down) || base.IsInputKey(keyData);
		}
	}
}
