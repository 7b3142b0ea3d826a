using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace PocketTopo
{
	/// <summary>
	/// Encapsulation of all drawing information possessed or edited
	/// by the program. 
	/// It holds the <c> Mapping </c> of the sketch and the list of
	/// drawn elements with their undo/redo state.
	/// </summary>
	class Drawing
	{
		/// <summary>
		/// elems is a singly linked list, newest first; removed is the redo stack; limit is the
		/// first loaded element, below which Undo never goes.
		/// </summary>
		private Element elems;
		private Element removed;
		private Element limit;
		internal Mapping mapping;
		/// <summary>
		/// Undo/Redo manager needs to be notified about changes in
		/// the drawing
		/// </summary>
		internal event EventHandler UndoChanged;
		internal bool side;

		internal Drawing(Mapping map, bool side) 
		{
			this.mapping = map;
			this.side = side;
		}
		/// <summary>
		/// Removes all elements and clears the undo/redo information.
		/// </summary>
		/// <param name="resetMapping">
		///		whether the mapping is reset too
		/// </param>
		internal void Reset(bool resetMapping) 
		{
			elems = null;
			limit = null;
			removed = null;
			// UndoChanged is raised without a null check, so a handler must be attached before
			// Reset, Add, Undo or Redo.
			UndoChanged(null,EventArgs.Empty);
			if (resetMapping) mapping.Reset();
			if (mapping.ctrl != null) mapping.ctrl.Invalidate();
		}
		/// <summary>
		/// Finds the element nearest to the given point within the
		/// mapping's tolerance.
		/// </summary>
		internal Element Search(int x, int y) 
		{
			int d = mapping.Delta, dist;
			Element f = null;
			for (Element e = elems; e != null; e = e.next) {
				// hidden lasts for one walk: the element is skipped once and the flag cleared, in
				// every loop over elems.
				if (e.hidden) { e.hidden = false; continue; }
				dist = e.Distance(x,y);
				if (dist < d) {
					d = dist;
					f = e;
				}
			}
			return f;
		}
		/// <summary>
		/// Paints all visible elements and returns the sum of
		/// their paint results.
		/// </summary>
		internal int Paint(Graphics g, Rectangle clip, int x0, int y0) 
		{
			// Grown by 2 pixels on each side so strokes near the edge of the clip are drawn too.
			clip.X -= 2; clip.Y -= 2; 
			clip.Width += 4; clip.Height += 4;

			mapping.SetAltOffset(-x0,-y0);
			int result = 0;
			Rectangle box = new Rectangle();
			mapping.Screen2AltWorld(clip, ref box);
			for (Element p = elems; p != null; p = p.next) {
				if (p.hidden) { p.hidden = false; continue; }
				result += p.Paint(g,box);
			}
			return result;
		}
		internal void Offset(int dx, int dy) 
		{
			// Screen pixels are scaled to world units.
			dx *= mapping.ScaleFactor();
			dy *= mapping.ScaleFactor();
			for (Element p = elems; p != null; p = p.next) {
				if (p.hidden) { p.hidden = false; continue; };
				p.Offset(dx, dy);
			}
			mapping.ctrl.Invalidate();
		}
		internal void Add(Element e) 
		{
			e.next = elems;
			elems = e;
			// Adding a new element discards the redo list.
			removed = null;
			e.list = this;
			UndoChanged(e,EventArgs.Empty);
		}
		/// <summary>
		/// If there is any Element which could be Undoed
		/// </summary>
		internal bool CanUndo() 
		{
			return elems != null && elems != limit;
		}
		internal bool CanRedo() 
		{
			return removed != null;
		}
		/// <summary>
		/// Move the last added element to the Redo list
		/// </summary>
		internal void Undo(Control ctrl) 
		{
			Element e = elems;
			if (e != null && e != limit) {
				elems = e.next;
				e.next = removed;
				removed = e;
				UndoChanged(e,EventArgs.Empty);
				if (ctrl != null) ctrl.Invalidate();
			}
		}
		internal void Redo(Control ctrl) 
		{
			Element e = removed;
			if (e != null) {
				removed = e.next;
				e.next = elems;
				elems = e;
				UndoChanged(e,EventArgs.Empty);
				if (ctrl != null) ctrl.Invalidate();
			}
		}
		internal void Write(FileWriter w) 
		{
			mapping.Write(w);
			for (Element p = elems; p != null; p = p.next) {
				if (p.hidden) { p.hidden = false; continue; }
				p.Write(w);
			}
			// end of list
			w.w.Write((byte)0); 
		}
		internal void Read(FileReader r)
		{
			if (r.version >= 3) mapping.Read(r);
			else mapping.Reset();
			Element p = null;
			elems = null;
			int t = r.r.ReadByte();
			while (t > 0) {
				int length = 0;
				Element l = null;
				if (t == Polygon.id) l = new Polygon();
				else if (t == XSection.id) l = new XSection();
				if (l != null) {
					l.Read(r);
					if (p == null) elems = l;
					else p.next = l;
					p = l;
					l.list = this;
				} else {
					r.r.ReadBytes(length);
				}
				t = r.r.ReadByte();
			}
			// Elements loaded from file cannot be undone.
			limit = elems;
			removed = null;
		}
		internal void WriteTherion(TextWriter w, int x0, int y0, int opt) 
		{
			for (Element p = elems; p != null; p = p.next) {
				if (p.hidden) { p.hidden = false; continue; }
				p.WriteTherion(w, x0, y0, opt);
			}
		}
		internal void WriteDXF(DXFWriter w, int x0, int y0)
		{
			for (Element p = elems; p != null; p = p.next) {
				if (p.hidden) { p.hidden = false; continue; }
				p.WriteDXF(w, x0, y0);
			}
		}
		internal static void SetupPen(Pen pen) 
		{
			if (pen != null && pen.Width != Config.LineWidth) {
				pen.Width = Config.LineWidth;
			}
		}
	}
}
