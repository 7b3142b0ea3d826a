/**
* Generate a very dumb 3-d model consisting of triangles.
*/
namespace PocketTopo {

using System;
using System.IO;
using System.Collections;

class ThreeD {

	/// <summary>
	/// The three-point constructor gives the cross product (b-a)x(c-a), the normal of triangle
	/// a,b,c, and * is the dot product computed in long.
	/// </summary>
	struct Vector {
		internal int x, y, z;
		internal Vector(int x, int y, int z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
		internal Vector(Point a, Point b) : this(b.x - a.x, b.y - a.y, b.z - a.z) {
		}
		internal Vector(Point a, Point b, Point c) :
		this(
			(b.y - a.y) * (c.z - a.z) - (b.z - a.z) * (c.y - a.y),
			(b.z - a.z) * (c.x - a.x) - (b.x - a.x) * (c.z - a.z),
			(b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x)
		) {
		}
		public static long operator * (Vector a, Vector b) {
			return (long)a.x * (long)b.x + (long)a.y * (long)b.y + (long)a.z * (long)b.z;
		}
	}

	class Point {
		internal int x, y, z;
		internal Point next;
		/// <summary>
		/// Holds null, one Point or an ArrayList of Points; these are the edges queued at this
		/// point for the walk in WriteConvexHull.
		/// </summary>
		internal Object edge;
		internal Point(int x, int y, int z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
		internal Point(int x, int y, int z, ref Point list) {
			this.x = x;
			this.y = y;
			this.z = z;
			next = list;
			list = this;
		}

		/// <summary>
		/// Returns false if p is already queued, in both the single and the list form.
		/// </summary>
		internal bool Add (Point p) {
			if (edge == null) {
				edge = p;
			} else {
				ArrayList list;
				if (edge is ArrayList) {
					list = (ArrayList)edge;
				} else {
					list = new ArrayList();
					list.Add(edge);
					edge = list;
				}
				if (list.Contains(p)) return false;
				list.Add(p);
			}
			return true;
		}

		internal bool Remove(Point p) {
			if (edge != null) {
				if (edge == p) {
					edge = null;
					return true;
				} else if (edge is ArrayList) {
					ArrayList list = (ArrayList)edge;
					if (list.Contains(p)) {
						list.Remove(p);
						if (list.Count == 0) edge = null;
						return true;
					}
				}
			}
			return false;
		}

		internal Point Next() {
			if (edge == null) return null;
			Point result;
			if (edge is Point) {
				result = (Point)edge;
				edge = null;
			} else {
				ArrayList list = (ArrayList)edge;
				result = (Point)list[0];
				list.RemoveAt(0);
				if (list.Count == 0) edge = null;
			}
			return result;
		}
	}

	TextWriter wr;
	Point points;
	Vector prev;

	internal ThreeD(TextWriter wr) {
		this.wr = wr;
	}

	private void DxfElement(string name){
		wr.WriteLine(0); wr.WriteLine(name);
		wr.WriteLine(8); wr.WriteLine("0");
	}

	private void DxfCoord(Point p, int index) {
		// The << 4 undoes the >> 4 from AddPoints, so output coordinates lose their low four bits.
		wr.WriteLine(10 + index); wr.WriteLine((p.x << 4).ToString());
		wr.WriteLine(20 + index); wr.WriteLine((p.y << 4).ToString());
		wr.WriteLine(30 + index); wr.WriteLine((p.z << 4).ToString());
	}

	private void DxfLine(Point a, Point b) {
		DxfElement("LINE");
		DxfCoord(a, 0);
		DxfCoord(b, 1);
	}

	private void DxfFace(Point a, Point b, Point c){
		DxfElement("3DFACE");
		DxfCoord(a, 0);
		DxfCoord(b, 1);
		DxfCoord(c, 2);
		// A 3DFACE takes four corners, and repeating the third makes a triangle.
		DxfCoord(c, 3);
	}

	private void AddPoints(Station s){
		while ((s.cross == null) && (s.dist == 0) && (s.start != null)) s = s.start;
		// y and height are negated, and all coordinates are divided by 16 before Vector's int
		// cross products.
		new Point(s.x >> 4, -s.y >> 4, -s.h >> 4, ref points);
		Station c = s.cross;
		while (c != null) {
			new Point(c.x >> 4, -c.y >> 4, -c.h >> 4, ref points);
			c = c.next;
		}
	}

	/// <summary>
	/// One gift-wrapping step: for edge a-b it scans all points and moves p to any t lying on the
	/// positive side of plane a,b,p. Coplanar ties are settled by the previous normal in prev, by a
	/// zero normal when p is collinear with a and b, and by the orientation of b,p,t and a,p,t. The
	/// result is stored in prev, so each call depends on the one before.
	/// </summary>
	private Point FindFace (Point a, Point b) {
		Point p = points;
		Vector prevLoc = new Vector(a, b, p);
		Point t = p.next;
		while (t != null) {
			long c = new Vector(a, t) * prevLoc;
			if (c > 0) {
				p = t;
				prevLoc = new Vector(a, b, p);
			} else if (c == 0) {
				c = new Vector(a, b, t) * prevLoc;
				if (c < 0) {
					if ((prevLoc * prev) < 0) {
						p = t;
						prevLoc = new Vector(a, b, p);
					}
				} else if (c == 0) {
					if ((prevLoc.x == 0) && (prevLoc.y == 0) && (prevLoc.z == 0)) {
						p = t;
						prevLoc = new Vector(a, b, p);
					}
				} else if (
					((c = new Vector(b, p, t) * prevLoc) < 0) ||
					((c == 0) && ((new Vector(a, p, t) * prevLoc) > 0))
				) {
					p = t;
				}
			}
			t = t.next;
		}
		prev = prevLoc;
		return p;
	}

	private void WriteConvexHull(){
		Point p0, p1, p2;

		// The largest x. The two helper points just beyond it form a starting edge outside the
		// point set.
		int maxX = int.MinValue;

		p0 = points;
		while (p0 != null) {
			if (p0.x > maxX) maxX = p0.x;
			p0 = p0.next;
		}

		// The two helpers lie beyond every point and one unit apart in z, so wrapping around them
		// yields a first hull point p0.
		p1 = new Point(maxX + 1, points.y, points.z);
		p2 = new Point(maxX + 1, points.y, points.z + 1);

		p0 = FindFace(p2, p1);

		p1 = FindFace(p1, p0);
		p1.Add(p0);

		// Each pass writes the triangle on edge p0-p1 and updates the queues; matched edges are
		// removed, unmatched ones added. When both match, the walk restarts from any point still
		// holding an edge. It ends when none is left or an edge would be queued twice.
		while (true) {
			p2 = FindFace (p0, p1);
			DxfFace(p0, p1, p2);

			if (p2.Remove(p0)) {
				if (p1.Remove(p2)) {
					p0 = points;
					while (p0.edge == null) {
						p0 = p0.next;
						if (p0 == null) return;
					}
					p1 = p0.Next();
				} else {
					p0 = p2;
				}
			} else {
				if (p1.Remove(p2)) {
					p1 = p2;
				} else {
					if (!p2.Add(p1)) return;
					p1 = p2;
				}
			}
		}
	}

	private void WriteStretch(Station s0, Station s1) {
		points = null;
		AddPoints(s0);
		AddPoints(s1);
		// Two points give a line, three give a single face, and four or more give the hull; fewer
		// than two write nothing.
		if ((points != null) && (points.next != null)) {
			if (points.next.next == null) {
				DxfLine(points, points.next);
			} else if (points.next.next.next == null) {
				DxfFace(points, points.next, points.next.next);
			} else {
				WriteConvexHull();
			}
		}
	}

	private static void WriteDXF3D(TextWriter w, Survey survey) {
		ThreeD t = new ThreeD(w);
		Station[] list = survey.GetStations(true);
		for(int i = 0; i < list.Length; i++) {
			Station s = list[i];
			if (s.dist > 0 && s.start != null && !s.invisible) {
				t.WriteStretch(s.start, s);
			}
		}
	}

	internal static void WriteDXF(string name, Survey survey, bool side){
		try {
			using(TextWriter w = new StreamWriter(File.Open(name, FileMode.Create))) {
				w.WriteLine(0);	w.WriteLine("SECTION");
				w.WriteLine(2); w.WriteLine("HEADER");
				w.WriteLine(9); w.WriteLine("$ACADVER");
				w.WriteLine(1); w.WriteLine("AC1002");
				w.WriteLine(0); w.WriteLine("ENDSEC");

				w.WriteLine(0); w.WriteLine("SECTION");
				w.WriteLine(2); w.WriteLine("ENTITIES");
				WriteDXF3D(w, survey);
				w.WriteLine(0); w.WriteLine("ENDSEC");

				w.WriteLine(0); w.WriteLine("EOF");
			}
		} catch {
			System.Windows.Forms.MessageBox.Show(Exporter.main.fileError.Text + name);
		}
	}
}

}
