/*
 * Keeps a cave survey as two bound row lists, shots and cross-sections in database and fixed
 * points in references, each split by a boundary into earlier template rows and active rows after
 * it. Update evaluates lazily: EvalRef places fixed points, and EvalData chains each shot onto an
 * already placed station found through the actDir and tplDir tables, linking results through
 * Station.next into the actual and template lists. Picking, painting, statistics and exports read
 * those lists, so most of them call Update first. Most edits run as Undoable operations passed to
 * undo.DoOp and leave the active part to be evaluated again.
 */
namespace PocketTopo {
using System;
using System.Windows.Forms;  // BindingSource
using System.Collections;
using System.Drawing;

/* ****************************************************************** Survey */

    public class Survey {

	/// <summary>
	/// Rows are Station objects; rows below dataBoundary form the template, evaluated into the
	/// template list, and the rest are active.
	/// </summary>
	internal BindingSource database;
	internal int dataBoundary;

	/// <summary>
	/// Rows are Reference objects, split at refBoundary like database; refBase is the first fixed
	/// point placed and the origin of all x, y and h values.
	/// </summary>
	internal BindingSource references;
	internal int refBoundary;
	internal Reference refBase;

	/// <summary>
	/// Map a station ID to its first placed Station for active and template rows; Update swaps them
	/// during template evaluation so EvalRef and EvalData fill tplDir.
	/// </summary>
	private Hashtable actDir = new Hashtable();
	private Hashtable tplDir = new Hashtable();

	internal Undo undo;

	/// <summary>
	/// Heads of the lists linked through Station.next, with the most recently placed station first.
	/// </summary>
	private Station actual;
	private Station template;
	private bool templateValid = true;

	/// <summary>
	/// Per list, the sum of visible shot lengths and the lowest and highest h; Length and Height
	/// combine them.
	/// </summary>
	private int aLength, tLength;
	private int aMinH, tMinH;
	private int aMaxH, tMaxH;

	private bool valid;

	/// <summary>
	/// Row of the last hit in GetEntry, where its next search starts.
	/// </summary>
	private int lastIndex;
	internal int selectedRow;

	internal Survey(BindingSource database, BindingSource references, EventHandler undoChanged) {
	    this.database = database;
	    this.references = references;

	    undo = new Undo(this);
	    undo.UndoChanged += undoChanged;

	    // Station code reaches the survey through this static field, so it sees the most recently
	    // constructed Survey.
	    Station.survey = this;
	}

	/// <summary>
	/// Finds the station closest to (x,y) in Manhattan distance, no farther than dist, among active
	/// stations and, if all is set, template ones. A tie keeps the earlier find unless the
	/// candidate is act. Passing old raises the limit by one, so a later station at the same
	/// distance wins. Example: A, old and B, in list order, all at distance 3 with dist 10: A sets
	/// dist 3, old raises it to 4, and B wins.
	/// </summary>
	internal Station Nearest(int x, int y, int dist, bool all, Station old, Station act) {
	    Station nearest = null;
	    Station s = actual;
	    while (s != null) {
		int d = Math.Abs(x - s.x) + Math.Abs(y - s.y);
		if (d <= dist) {
		    if (d < dist || s == act) {
			dist = d;
			nearest = s;
		    }
		    if (s == old) dist++;
		}
		s = s.next;
	    }
	    if (all) {
		s = template;
		while (s != null) {
		    int d = Math.Abs(x - s.x) + Math.Abs(y - s.y);
		    if (d <= dist) {
			if (d < dist || s == act) {
			    dist = d;
			    nearest = s;
			}
			if (s == old) dist++;
		    }
		    s = s.next;
		}
	    }
	    return nearest;
	}

	/// <summary>
	/// Same selection rule as Nearest, in side-view coordinates (d along the extended profile and
	/// h), over active stations only.
	/// </summary>
	internal Station NearestSide(int x, int h, int dist, Station old, Station act) {
	    Station nearest = null;
	    Station s = actual;
	    while (s != null) {
		int d = Math.Abs(x - s.d) + Math.Abs(h - s.h);
		if (d <= dist) {
		    if (d < dist || s == act) {
			dist = d;
			nearest = s;
		    }
		    if (s == old) dist++;
		}
		s = s.next;
	    }
	    return nearest;
	}

	/// <summary>
	/// Walks back through start links past zero-length stations to the first one with a length, or
	/// to one without a start.
	/// </summary>
	internal Station DefiningStation(Station s) {
	    while (s != null && s.dist == 0 && s.start != null)
		s = s.start;
	    return s;
	}

	/// <summary>
	/// Places a shot by attaching it to a station already in actDir or else tplDir, looked up by
	/// from and, when reverse is set, also by to. Returns false if no end is placed yet, so
	/// EvalData can retry later. On success the shot is prepended to actual, registered under num,
	/// counted in length and height unless invisible, and given its drawing box.
	/// </summary>
	private bool SetupShot(Station dat, bool reverse, ref int len, ref int min, ref int max) {
	    Station start = (Station)actDir[dat.from];
	    if (start == null && reverse) start = (Station)actDir[dat.to];
	    if (start == null) start = (Station)tplDir[dat.from];
	    if (start == null && reverse) start = (Station)tplDir[dat.to];
	    if (start == null) return false;
	    // Attached at its to end: the shot now names its from station and its vector is negated;
	    // dd keeps the sign EvalData gave it from the flip state.
	    if (dat.to == start.num) {
		dat.num = dat.from;
		dat.dx = -dat.dx;
		dat.dy = -dat.dy;
		dat.dh = -dat.dh;
	    }
	    // A projected shot takes its side-view length from the nearest earlier shot that is
	    // neither projected nor zero-length. That length is the horizontal length, signed by that
	    // shot's flip, times the cosine of the azimuth difference; the long product and the shift
	    // by 30 treat the cosine as fixed point with 30 fraction bits.
	    if (dat.projected) {
		Station s = start;
		while (s.projected || s.dist == 0) s = s.start;
		int d = Math.Abs(dat.dd);
		if (s.flipped) d = -d;
		dat.dd = (int)((long)d * Angle.Cos(dat.FwAzimuth - s.FwAzimuth) >> 30);
	    }
	    // y and h grow southward and downward, so north and upward components are subtracted; d is
	    // the running position along the extended side view.
	    dat.x = start.x + dat.dx;
	    dat.y = start.y - dat.dy;
	    dat.h = start.h - dat.dh;
	    dat.d = start.d + dat.dd;
	    dat.next = actual;
	    actual = dat;
	    // The first station placed under an ID keeps the table entry; later shots to the same ID
	    // do not replace it.
	    if (!actDir.Contains(dat.num)) actDir.Add(dat.num, dat);
	    if (!dat.invisible) {
		len += dat.dist;
		if (dat.h < min) min = dat.h;
		if (dat.h > max) max = dat.h;
	    }
	    dat.start = start;
	    // A continuing shot from the neighbouring ID fixes the way on from start, so
	    // cross-sections already hanging on start are projected again between the incoming and
	    // outgoing azimuths.
	    if (start.num.NextTo(dat.num) && !dat.projected) {
		Station s = start;
		if (s.projected)
		    while (s.projected || s.dist == 0) s = s.start;
		Station cross = start.cross;
		while (cross != null) {
		    cross.d = start.d + Projection.SideProjection(s.FwAzimuth,
			dat.FwAzimuth, cross.dd, cross.azimuth, s.flipped, dat.flipped);
		    cross = cross.next;
		}
	    }
	    dat.SetBox();
	    return true;
	}

	/// <summary>
	/// Attaches a cross-section row to its from station, appending it at the end of that station's
	/// cross list in row order. It returns false only while from is unplaced; zero-length rows
	/// count as done but are neither linked nor positioned.
	/// </summary>
	private bool SetupXsect(Station dat) {
	    Station start = (Station)actDir[dat.from];
	    if (start == null) start = (Station)tplDir[dat.from];
	    if (start == null) return false;
	    if (dat.dist == 0) return true;  // ignore stupid cross-sections!
	    Station last = start.cross;
	    if (last != null) {
		while (last.next != null) last = last.next;
		last.next = dat;
	    } else {
		start.cross = dat;
	    }
	    dat.next = null;
	    Station s = start;
	    if (s.projected)
		while (s.projected || s.dist == 0) s = s.start;
	    // With no outgoing azimuth known yet, the side-view offset uses only the defining shot;
	    // SetupShot recomputes it once a shot continues from start.
	    int dd = Projection.SideProjection(s.FwAzimuth,Angle.UNDEF,dat.dd,dat.azimuth,s.flipped,false);
	    dat.num = dat.from;
	    dat.x = start.x + dat.dx;
	    dat.y = start.y - dat.dy;
	    dat.h = start.h - dat.dh;
	    dat.d = start.d + dd;
	    dat.start = start;
	    dat.SetBox();
	    // Grows the station's drawing boxes so visibility tests on the station also cover its
	    // cross-sections.
	    if (dat.to == ID.UNDEF) {
		start.olBox = Rectangle.Union(start.olBox, dat.olBox);
		start.svBox = Rectangle.Union(start.svBox, dat.svBox);
	    }
	    return true;
	}

	/// <summary>
	/// Evaluates rows startIdx to endIdx-1 into actual and returns the visible length and height
	/// range, left at 0, MaxValue and MinValue if nothing visible is placed. The first pass
	/// converts each row and places what it can. Shots without a placed start are retried until a
	/// pass makes no progress, first allowing attachment by to only for neighbouring IDs and then
	/// always. Cross-sections are retried last.
	/// </summary>
	private void EvalData(int startIdx, int endIdx, out int len, out int min, out int max) {
	    len = 0;
	    min = Int32.MaxValue;
	    max = Int32.MinValue;
	    Station leftOver = null;
	    Station leftXs = null;
	    int idx = startIdx;
	    while (idx < endIdx) {
		Station dat = (Station)database[idx];
		// Link fields from an earlier evaluation are cleared, since stations are relinked from
		// scratch.
		dat.idx = idx;
		dat.num = ID.UNDEF;
		dat.cross = null;
		dat.next = null;
		dat.start = null;
		if (dat.from == ID.UNDEF) { idx++; continue; }  // empty row
		dat.num = dat.to;

		// Splits the length by inclination into vertical dh and horizontal dd, then dd by azimuth
		// into east dx and north dy.
		Angle.ToRect(dat.dist, dat.incl, out dat.dh, out dat.dd);
		Angle.ToRect(dat.dd, dat.RealAzimuth(), out dat.dx, out dat.dy);
		if (dat.to != ID.UNDEF) {  // plan-shot ...
		    int n = 1;  // ... possibly backsighted
		    // Following rows with the same ends are summed in; a row with swapped ends is a
		    // backsight whose dh, dx and dy are subtracted while its horizontal length adds.
		    // Example: forward dx 100 and backsight dx -98 give (100 + 98) / 2 = 99.
		    while (idx < endIdx - 1) {
			Station dat2 = (Station)database[idx+1];
			int dh, _dd, dx, dy;
			if (dat2.from == dat.from && dat2.to == dat.to) {
			    Angle.ToRect(dat2.dist, dat2.incl, out dh, out _dd);
			    Angle.ToRect(_dd, dat2.RealAzimuth(), out dx, out dy);
			    dat.dh += dh; dat.dd += _dd; dat.dx += dx; dat.dy += dy;
			} else if (dat2.from == dat.to && dat2.to == dat.from) {
			    Angle.ToRect(dat2.dist, dat2.incl, out dh, out _dd);
			    Angle.ToRect(_dd, dat2.RealAzimuth(), out dx, out dy);
			    dat.dh -= dh; dat.dd += _dd; dat.dx -= dx; dat.dy -= dy;
			} else break;
		        idx++;  n++;
			dat2.num = dat.num;  // follow-up cross-sections
			dat2.next = null;
			dat2.cross = null;
			dat2.start = null;
		    }
		    if (n > 1) {
			dat.dd /= n; dat.dh /= n; dat.dx /= n; dat.dy /= n;
		    }
		    // A flipped shot runs backwards in the extended side view.
		    if (dat.flipped) dat.dd = -dat.dd;
		    // In this pass a shot may attach at its to end only when its from equals to.Next().
		    if (!SetupShot(dat,dat.from==dat.to.Next(),ref len,ref min,ref max)) {
			dat.next = leftOver; leftOver = dat;
		    }
		} else {  // cross-section
		    if (!SetupXsect(dat)) {
			dat.next = leftXs; leftXs = dat;
		    }
		}
		idx++;
	    }
	    // Each pass retries every waiting shot, since each success can make others placeable; the
	    // loop ends after a pass places none.
	    bool progress = true;
	    while (progress) {
		Station notDone = null;
		progress = false;
		while (leftOver != null) {
		    Station s = leftOver;
		    leftOver = leftOver.next;
		    if (SetupShot(s,s.from.NextTo(s.to),ref len,ref min,ref max)) {
			progress = true;
		    } else {
			s.next = notDone; notDone = s;
		    }
		}
		leftOver = notDone;
	    }
	    // Remaining shots may now attach at either end, whatever their IDs.
	    progress = true;
	    while (progress) {
		Station notDone = null;
		progress = false;
		while (leftOver != null) {
		    Station s = leftOver;
		    leftOver = leftOver.next;
		    if (SetupShot(s,true,ref len,ref min,ref max)) {
			progress = true;
		    } else {
			s.next = notDone; notDone = s;
		    }
		}
		leftOver = notDone;
	    }
	    // Cross-sections whose station is still unplaced are tried once more and otherwise left
	    // out of the lists.
	    while (leftXs != null) {
		Station s = leftXs;
		leftXs = leftXs.next;
		SetupXsect(s);
	    }
	}

	/// <summary>
	/// Starts a fresh actual list and actDir and places the fixed points of rows startIdx to
	/// endIdx-1 relative to refBase, which is kept only if it comes from an earlier row. With no
	/// fixed point and no template, a dummy reference at the origin is made for the station found
	/// by GetRefId(0), so the network still has a start.
	/// </summary>
	private void EvalRef(int startIdx, int endIdx) {
	    actual = null;
	    actDir.Clear();
	    if (refBase != null && refBase.idx >= startIdx) refBase = null;
	    for (int idx = startIdx; idx < endIdx; idx++) {
		Reference dat = (Reference)references[idx];
		dat.idx = idx;
		if (dat.num == ID.UNDEF) continue;  // empty row
		dat.d = 0;
		if (refBase == null) {
		    refBase = dat;
		    dat.x = dat.y = dat.h = 0;
		} else {
		    // East minus base east gives x; y and h are reversed so they grow southward and
		    // downward, matching SetupShot.
		    dat.x = (int)(dat.loc.e - refBase.loc.e);
		    dat.y = (int)(refBase.loc.n - dat.loc.n);
		    dat.h = refBase.loc.alt-dat.loc.alt;
		}
		dat.next = actual;
		actual = dat;
		if (!actDir.Contains(dat.num)) actDir.Add(dat.num, dat);
	    }
	    if (actual == null && template == null && database.Count > 0) {
		// if there are no fixed points, we use first station from surveying
		ID num = GetRefId(0);
		if (num != ID.UNDEF) {
		    Reference dat = new Reference(num,new MetricLocation());
		    dat.idx = -1; // marks this as 'dummy'
		    dat.next = actual;
		    actual = dat;
		    actDir.Add(dat.num, dat);
		}
	    }
	}

	/// <summary>
	/// Evaluates only what is marked invalid, template first, because active shots can attach to
	/// template stations through tplDir. For the template, actDir and tplDir are swapped so EvalRef
	/// and EvalData fill tplDir, then the original table comes back empty. Trip.Evaluate runs
	/// between EvalRef and EvalData with the current refBase.
	/// </summary>
	internal void Update() {
	    if (!templateValid) {  /* template with stations */
		Hashtable orgDir = actDir;
		actDir = tplDir;
		Cursor.Current = Cursors.WaitCursor;
		EvalRef(0,refBoundary);
		Trip.Evaluate(refBase);
		EvalData(0,dataBoundary, out tLength, out tMinH, out tMaxH);
		Cursor.Current = null;
		template = actual;
		actual = null;
		tplDir = actDir;
		actDir = orgDir;
		actDir.Clear();
		templateValid = true;
	    }

	    if (!valid) {  /* additional stations to be shown...*/
		Cursor.Current = Cursors.WaitCursor;
		EvalRef(refBoundary,references.Count);
		Trip.Evaluate(refBase);
		EvalData(dataBoundary, database.Count, out aLength, out aMinH, out aMaxH);
		Cursor.Current = null;
		valid = true;
	    }
	}

	/// <summary>
	/// Marks only the active part; the template is evaluated again only after SetBoundary.
	/// </summary>
	internal void Invalidate() {
	    valid = false;
	}

	/// <summary>
	/// Empties both lists, all evaluation results and the undo history; min and max return to the
	/// sentinels EvalData starts from.
	/// </summary>
	internal void Reset() {
	    database.Clear();
	    dataBoundary = 0;
	    references.Clear();
	    refBoundary = 0;
	    aLength = tLength = 0;
	    aMinH = tMinH = Int32.MaxValue;
	    aMaxH = tMaxH = Int32.MinValue;
	    template = null;
	    actual = null;
	    templateValid = true;
	    actDir.Clear();
	    tplDir.Clear();
	    valid = true;
	    undo.Reset();
	}

	/// <summary>
	/// Turns every current row into template and starts an empty active part. It throws while
	/// either evaluated list exists; the pending invalid state passes to templateValid, so the new
	/// template is evaluated on the next Update.
	/// </summary>
	internal void SetBoundary() {
	    if (actual!=null || template!=null) throw new Exception();
	    dataBoundary = database.Count;
	    refBoundary = references.Count;
	    templateValid = valid;
	    valid = true;
	    Trip.SetBoundary();
	}

	/// <summary>
	/// Active stations take precedence over template ones with the same ID.
	/// </summary>
	internal Station SearchById(ID id) {
	    Update();
	    Station s = (Station)actDir[id];
	    if (s == null) s = (Station)tplDir[id];
	    return s;
	}

	/// <summary>
	/// Stations with negative idx, the dummy reference from EvalRef, are left out, while template
	/// stations are all included when asked for. Counting first sizes the array exactly before it
	/// is filled and sorted.
	/// </summary>
	public Station[] GetStations(bool inclTemplate) {
	    Update();
	    int count = 0;
	    for (Station s = actual; s != null; s = s.next)
		if (s.idx>=0) count++;
	    if (inclTemplate) {
		for (Station s = template; s != null; s = s.next)
		    count++;
	    }
	    Station[] stations = new Station[count];
	    int i = 0;
	    for (Station s = actual; s != null; s = s.next)
		if (s.idx >= 0) stations[i++] = s;
	    if (inclTemplate) {
		for (Station s = template; s != null; s = s.next)
		    stations[i++] = s;
	    }
	    Array.Sort(stations);
	    return stations;
	}

	/// <summary>
	/// Collects the distinct SeriesString values of from and to of every row, template rows
	/// included, in SortedList key order.
	/// </summary>
	public string[] GetSeries() {
	    SortedList list = new SortedList();
	    // different Surveys have different station tables...
	    // but active Survey is down to date!
	    for (int i = 0; i < database.Count; i++) {
		Station s = (Station)database[i];
		string str = s.from.SeriesString();
		if (!list.Contains(str)) list.Add(str, null);
		str = s.to.SeriesString();
		if (!list.Contains(str)) list.Add(str, null);
	    }
	    string[] series = new string[list.Count];
	    for (int i = 0; i < list.Count; i++) series[i] = (string)list.GetKey(i);
	    return series;
	}

	private ID GetRefId(int first) {
	    Station s;
	    // Starting at Count wraps to the first row. The search returns the from of the first
	    // non-empty row, or the last row's from if all are empty; with no rows it is UNDEF.
	    if (database.Count == 0) return ID.UNDEF;
	    if (first == database.Count) first = 0;
	    s = (Station)database[first];
	    while (s.from==ID.UNDEF && first<database.Count-1)
		s = (Station)database[++first];
	    return s.from;
	}

	/// <summary>
	/// Gives the position of the from station of the row GetRefId finds from dataBoundary, or all
	/// zeros if there is no such ID or it is not placed.
	/// </summary>
	internal void GetRef(out int x, out int y, out int h, out int d) {
	    x = y = h = d = 0;
	    Update();
	    ID num = GetRefId(dataBoundary);
	    if (num != ID.UNDEF) {
		Station s = SearchById(num);
		if (s != null) {
		    x = s.x;  y = s.y;  h = s.h;  d = s.d;
		}
	    }
	}

	internal int Length {
	    get { return tLength + aLength; }
	}

	internal int Height {
	    // Difference between the highest and lowest h over template and active stations.
	    get { return Math.Max(tMaxH, aMaxH) - Math.Min(tMinH, aMinH); }
	}

	internal string StationInfo(Station s) {
	    // returns a string with ID and coordinates for the screen window title
	    string str = s.num.ToString();
	    if (refBase != null) {
		// Inverts the mapping of EvalRef and GetLocation: east adds x, north subtracts y and
		// altitude subtracts h.
		str += ":  " + Reference.grid.ToString(new MetricLocation(
		    refBase.loc.e + s.x, refBase.loc.n - s.y, refBase.loc.alt - s.h));
	    }
	    return str;
	}

	/// <summary>
	/// Maps a location into survey coordinates relative to refBase, which must be set.
	/// </summary>
	internal void GetLocation(MetricLocation loc, out int x, out int y, out int h) {
	    x = (int)(loc.e - refBase.loc.e);
	    y = (int)(refBase.loc.n - loc.n);
	    h = refBase.loc.alt - loc.alt;
	}

	/// <summary>
	/// Paints stations whose plan box meets the clip, template ones first when all is set so active
	/// ones draw over them. It returns how many stations were painted, cross-sections not counted.
	/// The clip is widened by 2 pixels on each side before it is mapped to world coordinates, and a
	/// null cross pen skips cross-sections.
	/// </summary>
	internal int PaintOutline(Mapping m, Graphics g, Rectangle clip, bool all, bool showId,
	    Pen line, Pen cross, Pen tLine, Pen tCross)
	{
	    Update();
	    m.Prepare();
	    clip.X -= 2; clip.Y -= 2;  clip.Width += 4; clip.Height += 4;
	    int cnt = 0;
	    Rectangle outside=new Rectangle();
	    m.Screen2World(clip,ref outside);
	    Drawing.SetupPen(line);
	    Drawing.SetupPen(cross);
	    Drawing.SetupPen(tLine);
	    Drawing.SetupPen(tCross);
	    Drawing.SetupPen(MainForm.blue);
	    Drawing.SetupPen(MainForm.selected);
	    int idSkip = showId ? 2 : 1;  // idSkip<1: no id's, idSkip==1: all id's, idSkip>1: some id's only
	    if (all) {
		for (Station s = template; s != null; s = s.next) {
		    if (!s.OutlineVisible(outside)) continue;
		    s.PaintOutline(m,g,tLine,idSkip);
		    if (tCross != null) {
			for (Station cSt = s.cross; cSt != null; cSt = cSt.next)
			    cSt.PaintOutline(m,g,tCross,0);
		    }
		    cnt++;
		}
	    }
	    for (Station s = actual; s != null; s = s.next) {
		if (!s.OutlineVisible(outside)) continue;
		s.PaintOutline(m,g,line,idSkip);
		if (cross != null) {
		    for (Station cSt = s.cross; cSt != null; cSt = cSt.next)
			cSt.PaintOutline(m,g,cross,0);
		}
		cnt++;
	    }
	    return cnt;
	}

	/// <summary>
	/// Side-view counterpart of PaintOutline, for active stations only.
	/// </summary>
	internal int PaintSideview(Mapping m, Graphics g, Rectangle clip, bool showId,
	    Pen line, Pen cross)
	{
	    Update();
	    m.Prepare();
	    clip.X -= 2; clip.Y -= 2;  clip.Width += 4; clip.Height += 4;
	    int cnt = 0;
	    Rectangle outside = new Rectangle();
	    m.Screen2World(clip,ref outside);
	    Drawing.SetupPen(line);
	    Drawing.SetupPen(cross);
	    Drawing.SetupPen(MainForm.selected);
	    int idSkip = showId ? 2 : 1;  // idSkip<1: no id's, idSkip==1: all id's, idSkip>1: some id's only
	    for (Station s = actual; s != null; s = s.next) {
		if (!s.SideviewVisible(outside)) continue;
		s.PaintSideview(m,g,line,idSkip);
		if (cross != null) {
		    for (Station cSt = s.cross; cSt != null; cSt = cSt.next)
			cSt.PaintSideview(m,g,cross,0);
		}
		cnt++;
	    }
	    return cnt;
	}

	/// <summary>
	/// Writes only active rows: the trip list, then the count and rows of shots, then the count and
	/// rows of references; shots get the default trip id returned by Trip.WriteList.
	/// </summary>
	internal void Write(FileWriter w) {
	    int defId = Trip.WriteList(w);
	    // write trips and default
	    int cnt = database.Count - dataBoundary;
	    w.w.Write(cnt);
	    for (int i = 0; i < cnt; i++) {
		Station s = (Station)database[dataBoundary + i];
		s.Write(w, defId);
	    }
	    cnt = references.Count - refBoundary;
	    w.w.Write(cnt);
	    for (int i = 0; i < cnt; i++) {
		Reference r = (Reference)references[refBoundary+i];
		r.Write(w);
	    }
	}

	/// <summary>
	/// Appends a file's rows after the existing rows with list events suspended, so bound views
	/// refresh once; the finally block turns events back on even if reading fails. Files of version
	/// 3 and later carry trips and references. Older ones end with comment records, each a row
	/// index relative to dataBoundary and its text, ended by a negative index.
	/// </summary>
	internal void Read(FileReader r, bool readOnly) {
	    int defId;
	    if (r.version >= 3) {
		 defId = Trip.ReadList(r);	// read trips and default
	    } else defId = Trip.GetDefault();
	    database.RaiseListChangedEvents = false;
	    try {
		int cnt = r.r.ReadInt32();
		for (int i = 0; i < cnt; i++) {
		    Station s = new Station();
		    s.Read(r,defId);
		    s.readOnly = readOnly;
		    database.Add(s);
		}
	    } finally {
		database.RaiseListChangedEvents = true;
		database.ResetBindings(false);
	    }
	    if (r.version >= 3) {
		references.RaiseListChangedEvents = false;
		try {
		    int cnt = r.r.ReadInt32();
		    for (int i = 0; i < cnt; i++) {
			Reference re = new Reference(ID.DEFAULT,new MetricLocation());
			re.Read(r);
			re.readOnly = readOnly;
			references.Add(re);
		    }
		} finally {
		    references.RaiseListChangedEvents = true;
		    references.ResetBindings(false);
		}
	    } else {
		int i = r.r.ReadInt32();  // obsolete comments for first shots
		while (i >= 0) {
		    Station s = (Station)database[dataBoundary+i];
		    s.comment = r.r.ReadString();
		    i = r.r.ReadInt32();
		}
	    }
	    Invalidate();
	}

	/// <summary>
	/// Trips, a blank line, active references, a blank line, active shots.
	/// </summary>
	internal void WriteText(System.IO.TextWriter w) {
	    int defId = Trip.WriteText(w);
	    w.WriteLine();
	    int cnt = references.Count-refBoundary;
	    for (int i = 0; i < cnt; i++) {
		Reference r = (Reference)references[refBoundary+i];
		r.WriteText(w);
	    }
	    w.WriteLine();
	    cnt = database.Count-dataBoundary;
	    for (int i = 0; i < cnt; i++) {
		Station d = (Station)database[dataBoundary+i];
		d.WriteText(w, defId);
	    }
	}

	/// <summary>
	/// Writes active fixed points under FIX, then, for each trip index until Trip.WriteTherion
	/// returns a negative id, a DATA block of that trip's active rows.
	/// </summary>
	internal void WriteTherion(System.IO.TextWriter w) {
	    Update();
	    if (references.Count > refBoundary) {
		w.WriteLine("FIX");
		for (int i = refBoundary; i < references.Count; i++) {
		    Reference f = (Reference)references[i];
		    f.WriteThRef(w);
		}
	    }
	    for (int act = 0; true; act++) {
		// all trips
		int id = Trip.WriteTherion(w, act);
		if (id < 0) break;
		w.WriteLine("DATA");
		for (int i = dataBoundary; i < database.Count; i++) {
		    Station d = (Station)database[i];
		    // Repeated shots, forward or reversed, are merged into the first row of each group
		    // (EvalData) and written once, from that row.
		    if (First(database,i) != i) continue;
		    // A row whose ends swap those of the row just before it is that shot's backsight and
		    // is skipped too.
		    if (i > dataBoundary && d.to != ID.UNDEF && ((Station)database[i-1]).from == d.to && ((Station)database[i-1]).to == d.from) continue;
		    if (d.trip != id) continue;
		    d.WriteTherion(w);
		}
	    }
	}

	/// <summary>
	/// Lists each station ID of the actual list once, in ID order, from the evaluation made by the
	/// last Update.
	/// </summary>
	internal void WriteThSketch1(System.IO.TextWriter w, bool side) {
	    SortedList list = new SortedList();
	    for (Station s = actual; s != null; s = s.next) {
		if (!list.Contains(s.num)) list.Add(s.num, s);
	    }
	    w.WriteLine("STATIONS");
	    for (int c = 0; c < list.Count; c++) {
		((Station)list.GetByIndex(c)).WriteThStation(w, side);
	    }
	}

	/// <summary>
	/// Writes each shot of the actual list followed by its cross-sections.
	/// </summary>
	internal void WriteThSketch2(System.IO.TextWriter w, bool side) {
	    w.WriteLine("SHOTS");
	    for (Station s = actual; s != null; s = s.next) {
		s.WriteThShot(w, side);
		for (Station c = s.cross; c != null; c = c.next) {
		    c.WriteThShot(w, side);
		}
	    }
	}

	/// <summary>
	/// The ENS option bit selects shots and ENX cross-sections; cross-sections also need a cross
	/// pen.
	/// </summary>
	internal void WriteDXF(DXFWriter w, Pen line, Pen cross) {
	    Update();
	    for (Station s = actual; s != null; s = s.next) {
	    	if ((w.opt & DXFWriter.Options.ENS) != 0) {
		    s.WriteDXF(w, line);
	    	}
		if ((w.opt & DXFWriter.Options.ENX) != 0) {
		    if (cross != null) {
			for (Station c = s.cross; c != null; c = c.next) {
			    c.WriteDXF(w, cross);
			}
		    }
		}
	    }
	}

	internal void AddStation(Station s) { database.Add(s); }

	internal void AddReference(Station r) { references.Add(r); }

	internal int AddTrip(Trip t) { return Trip.AddTrip(t); }

	/// <summary>
	/// Searches active rows circularly for a from and to pair, starting at the last hit so lookups
	/// in row order stay short. Example: with dataBoundary 5, Count 9 and lastIndex 7, rows 7, 8, 5
	/// and 6 are checked; a lastIndex outside the active range restarts at dataBoundary.
	/// </summary>
	internal Station GetEntry(ID from, ID to) {
	    int actual = lastIndex;
	    if (actual < dataBoundary || actual >= database.Count)		actual = dataBoundary;
	    if (actual == database.Count) return null;	// no active rows
	    int idx = actual;
	    do {
		Station s = (Station)database[idx];
		if (s.from == from && s.to == to) {
		    lastIndex = idx;
		    return s;
		}
		idx++;
		if (idx == database.Count) idx = dataBoundary;
	    } while (idx != actual);
	    return null;
	}

	/// <summary>
	/// A negative row, such as no selection, is never writable.
	/// </summary>
	internal static bool Writable(BindingSource data, int row) {
	    return row >= 0 && !((Station)data[row]).readOnly;
	}

	internal bool ToBack(int idx) {
	    if (idx < 0) return false;
	    return ((Station)database[idx]).ToBack();
	}

	/// <summary>
	/// Index of the first of the adjacent rows repeating the same shot; a cross-section row, with
	/// to undefined, is a block of its own. Last gives the block's final row.
	/// </summary>
	internal static int First(BindingSource data, int idx) {
	    Station s = (Station)data[idx];
	    if (s.to != ID.UNDEF) {
		while (idx > 0) {
		    Station s1 = (Station)data[idx-1];
		    if (s1.from != s.from || s1.to != s.to) break;
		    s = s1;
		    idx--;
		}
	    }
	    return idx;
	}

	internal static int Last(BindingSource data, int idx) {
	    Station s = (Station)data[idx];
	    if (s.to != ID.UNDEF) {
		while (idx < data.Count-1) {
		    Station s1 = (Station)data[idx+1];
		    if (s1.from != s.from || s1.to != s.to) break;
		    s = s1;
		    idx++;
		}
	    }
	    return idx;
	}

	/// <summary>
	/// The last three rows, when present, are passed to SetupNew so the new row can start from
	/// them; this edit bypasses undo.
	/// </summary>
	internal void AppendNew(Station act) {
	    int idx = database.Count;
	    if (idx > 0) {
		Station pos = (Station)database[idx-1];
		Station branch = null;
		if (idx > 1) branch = (Station)database[idx-2];
		Station crossp = null;
		if (idx > 2) crossp = (Station)database[idx-3];
		act.SetupNew(pos, branch, crossp);
	    }
	    database.Add(act);
	    DataSet.MakeDirty();  Invalidate();
	}

	/// <summary>
	/// Toggles the flip of d and gives the following rows the same state: its cross-sections and
	/// repeats, and with all also each next shot touching the current station by from or to, which
	/// then becomes the reference. The first row matching none of these ends the run.
	/// </summary>
	internal void Flip(Station d, bool all) {
	    bool flip = !d.flipped;
	    d.flipped = flip;
	    for (int idx = d.idx+1; idx < database.Count; idx++) {
		Station s = (Station)database[idx];
		if (s.to == ID.UNDEF || (s.from == d.from && s.to == d.to)) {
		    s.flipped = flip;
		} else if (all && (s.from == d.num || s.to == d.num)) {
		    s.flipped = flip;
		    d = s;
		} else break;
	    }
	    DataSet.MakeDirty();  Invalidate();
	}

	/// <summary>
	/// Like Flip, without following connected shots.
	/// </summary>
	internal void Project(Station d) {
	    bool proj = !d.projected;
	    d.projected = proj;
	    for (int idx = d.idx+1; idx < database.Count; idx++) {
		Station s = (Station)database[idx];
		if (s.to == ID.UNDEF || (s.from == d.from && s.to == d.to)) {
		    s.projected = proj;
		} else break;
	    }
	    DataSet.MakeDirty();  Invalidate();
	}

	// ------------------------------------------------------------------ undo

	// --------------------------------------------- 

	private class InsDelOp: Undoable {
	    BindingSource data;
	    int row;
	    /// <summary>
	    /// Holds the row while it is out of the list and is null while it is in it.
	    /// </summary>
	    object s;

	    internal InsDelOp(BindingSource data, int row, object s) {
		obj = data; this.data = data; this.row = row; this.s = s;
	    }

	    /// <summary>
	    /// Each call reverses the previous one: inserting clears s so the next call removes the
	    /// row, and removing stores it for reinsertion. A row at or past the end is appended, and
	    /// row becomes the index Add returned.
	    /// </summary>
	    internal override bool Do() {
		if (s != null) {
		    if (row >= data.Count) row = data.Add(s);
		    else data.Insert(row,s);
		    s = null;
		} else {
		    s = data[row];
		    data.RemoveAt(row);
		}
		return true;
	    }
	}

	internal void Append(BindingSource data, Station s) {
	    // Int32.MaxValue makes InsDelOp append.
	    undo.DoOp(new InsDelOp(data, Int32.MaxValue, s));
	}

	internal void Insert(BindingSource data, Station s, int row) {
	    undo.DoOp(new InsDelOp(data, row, s));
	}

	internal void Delete(BindingSource data, int row) {
	    undo.DoOp(new InsDelOp(data, row, null));
	}

	// --------------------------------------------- 

	private class ChangeOp: Undoable {
	    BindingSource data;
	    int row;
	    int col;
	    string text;

	    internal ChangeOp(BindingSource data, int row, int col, string text) {
		obj = data; this.data = data; this.row = row; this.col = col; this.text = text;
	    }

	    /// <summary>
	    /// Swaps the cell text with the stored text on each call. Nothing is recorded if the text
	    /// is unchanged or the station refuses it (Station.error, cleared first).
	    /// </summary>
	    internal override bool Do() {
	      Station.error = false;
	      Station dat = (Station)data[row];
	      string oldText = dat.Get(col);
	      if (oldText != text) {
		dat.Set(col, text);
		if (!Station.error) {
		    data.ResetItem(row);
		    this.text = oldText;
		    return true;
		}
	      }
	      return false;
	    }
	}

	internal void Change(BindingSource data, int row, int col, string text) {
	    if (Writable(data,row)) undo.DoOp(new ChangeOp(data,row,col,text));
	}

	// --------------------------------------------- 

	private class IncOp: Undoable {
	    BindingSource data;
	    int row;
	    int col;
	    int inc;

	    internal IncOp(BindingSource data, int row, int col, int inc) {
		obj = data; this.data = data; this.row = row; this.col = col; this.inc = inc;
	    }

	    /// <summary>
	    /// Adjusts from for column 0 or to for column 1 and negates inc so the next call reverses
	    /// it; other columns change nothing and return false.
	    /// </summary>
	    internal override bool Do() {
		Station dat = (Station)data[row];
		if (col==0) dat.from.Adjust(inc);
		else if (col==1) dat.to.Adjust(inc);
		else return false;
		data.ResetItem(row);
		inc = -inc;
		return true;
	    }
	}

	internal void Increment(int row, int col, int inc) {
	    if (Writable(database,row)) undo.DoOp(new IncOp(database,row,col,inc));
	}

	// --------------------------------------------- 

	private class BranchOp: Undoable {
	    BindingSource data;
	    int idx1, idx2;
	    /// <summary>
	    /// restore turns true after the first call; from and to then hold the IDs to put back next
	    /// time.
	    /// </summary>
	    bool restore;
	    ID from, to;	// old branch id's
	    Station last;

	    internal BranchOp(BindingSource data, int idx1, int idx2, Station last) {
		obj = data;
		this.data = data;  this.idx1 = idx1;  this.idx2 = idx2;  this.last = last;
	    }

	    /// <summary>
	    /// The first call turns the block's first row into a branch through TurnToBranch(last);
	    /// later calls swap in the stored IDs. Either way, rows idx1+1 to idx2 get the first row's
	    /// new IDs.
	    /// </summary>
	    internal override bool Do() {
		Station dat = (Station)data[idx1];
		ID tFrom = from; from = dat.from;
		ID tTo = to; to = dat.to;
		if (restore) {
		    dat.from = tFrom; dat.to = tTo;
		} else {
		    restore = true;
		    if (!dat.TurnToBranch(last)) return false;
		}
		data.ResetItem(idx1);
		for (int idx = idx1+1; idx <= idx2; idx++) {
		    Station s = (Station)data[idx];
		    s.from = dat.from; s.to = dat.to;
		    data.ResetItem(idx);
		}
		return true;
	    }

	    /// <summary>
	    /// Returns the branched row when the stored to is undefined and idx lies next to it,
	    /// otherwise null.
	    /// </summary>
	    internal Station Hint(int idx) {
		if (to != ID.UNDEF || Math.Abs(idx1-idx) != 1) return null;
		return (Station)data[idx1];
	    }
	}

	/// <summary>
	/// Works on the whole block of repeated rows, preferring the station hinted by a preceding
	/// branch operation; template rows are left alone.
	/// </summary>
	internal void TurnToBranch(int idx) {
	    if (idx < dataBoundary) return;
	    int first = First(database, idx);
	    int last = Last(database, idx);
	    Station prefer = null;
	    Undoable op = undo.LastOp();
	    if (op is BranchOp) prefer = ((BranchOp)op).Hint(first);
	    undo.DoOp(new BranchOp(database, first, last, prefer));
	}

	// --------------------------------------------- 

	private class RenumOp: Undoable {
	    BindingSource data;
	    int idx;
	    bool restore;
	    ID from, to;	// old branch id's

	    internal RenumOp(BindingSource data, int idx) {
		obj = data; this.data = data; this.idx = idx;
	    }

	    /// <summary>
	    /// The first call renumbers row idx from the row above. It takes that row's IDs if the from
	    /// values differ, both ends lie the same ID distance apart and Angle.NearTo accepts the
	    /// pair; otherwise Renumber continues from the station above and fails if no number is
	    /// left. Later calls put back the stored IDs. The change then ripples down: rows repeating
	    /// the old IDs of the row above take its new IDs, others are renumbered, until Renumber
	    /// refuses.
	    /// </summary>
	    internal override bool Do() {
		Station dat = (Station)data[idx];
		ID oldFrom = dat.from, oldTo = dat.to;
		ID oldNum = dat.ActualId();
		ID tFrom = from; from = dat.from;
		ID tTo = to; to = dat.to;
		if (restore) {
		    dat.from = tFrom; dat.to = tTo;
		} else {
		    restore = true;
		    // Reads the row above, so idx must be at least 1.
		    Station pre = (Station)data[idx-1];
		    if (dat.from!=pre.from && ID.Dist(dat.from,pre.from)==ID.Dist(dat.to,pre.to)
			&& Angle.NearTo(dat,pre))
		    {
			dat.from = pre.from; dat.to = pre.to;
		    } else {
			if (!dat.Renumber(ID.UNDEF,pre.ActualId()))
			    return false;  // no number left
		    }
		}
		for (int i = this.idx+1; i < data.Count; i++) {
		    Station pre = dat;
		    dat = (Station)data[i];
		    ID b1 = dat.from, b2 = dat.to;
		    ID num = dat.ActualId();
		    if (b1 == oldFrom && b2 == oldTo) {
			dat.from = pre.from; dat.to = pre.to;
		    } else {
			if (!dat.Renumber(oldNum,pre.ActualId()))
			    break;
		    }
		    oldFrom = b1;  oldTo = b2;  oldNum = num;
		}
		data.ResetBindings(false);
		return true;
	    }
	}

	/// <summary>
	/// Template rows are never renumbered.
	/// </summary>
	internal void Renumber(int idx) {
	    if (idx < dataBoundary) return;
	    undo.DoOp(new RenumOp(database, idx));
	}

	// --------------------------------------------- 

	private class ChgTripOp: Undoable {
	    Trip trip;
	    DateTime date;
	    bool auto;
	    Angle decl;
	    string comment;

	    internal ChgTripOp(Trip trip, DateTime date, bool auto, Angle decl, string comment) {
		obj = trip;
		this.trip = trip;
		this.date = date;
		this.auto = auto;
		this.decl = decl;
		this.comment = comment;
	    }

	    /// <summary>
	    /// Applies the stored settings and, only if Trip.Change reports a change, keeps the
	    /// previous ones for the next call.
	    /// </summary>
	    internal override bool Do() {
		DateTime tDate = trip.Date;
		bool tAuto = trip.AutoDecl;
		Angle tDecl = trip.DeclCorr;
		string tComment = trip.Comment;

		if (trip.Change(date, auto, decl, comment)) {
		    date = tDate;
		    decl = tDecl;
		    auto = tAuto;
		    comment = tComment;
		    return true;
		}

		return false;
	    }
	}

	internal void ChangeTrip(Trip trip, DateTime date, bool auto, Angle decl, string comment) {
	    undo.DoOp(new ChgTripOp(trip, date, auto, decl, comment));
	}

    }  // class Survey

}
