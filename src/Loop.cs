using System;

namespace PocketTopo {
    class Loop {
		const int IT_LIMIT = 10;
		Station st1, st2;
		Station end1, end2;
		int wSum;
		internal Loop next;

		internal Loop(Station e1, Station e2) { end1 = e1; end2 = e2; }

		/** Get the common ancestor of the start and end station of the open loop and the total path dist 
		 * @param all also follow the branches through stations flagged readOnly when true */
		internal void Setup(bool all) {
			// follow the branches up till they meet or both reach a root
			Station es = end1, ee = end2;
			for (; ; ) {
				bool moved = false;
				if (!(es is Reference || !all && es.readOnly)) {
					if ((es.flags & Station.Flags.Close) != 0) { st1 = st2 = es; break; } //branches meet
					es.flags |= Station.Flags.Close;
					es = es.start;
					moved = true;
				}
				if (!(ee is Reference || !all && ee.readOnly)) {
					if ((ee.flags & Station.Flags.Close) != 0) { st1 = st2 = ee; break; } //branches meet
					ee.flags |= Station.Flags.Close;
					ee = ee.start;
					moved = true;
				}
				if (!moved) { st1 = es; st2 = ee; break; } //both branches at a root
			}

			wSum = 0;
			for (es = end1; es != st1; es = es.start) {
				wSum += es.dist;
				es.flags &= ~Station.Flags.Close;
			}
			for (ee = end2; ee != st2; ee = ee.start) {
				wSum += ee.dist;
				ee.flags &= ~Station.Flags.Close;
			}
			// The meeting station and the stations above it that one branch passed are still
			// flagged Close. This walk clears them from st1 up, so later Setup calls start with no
			// flags set.
			for (; (es.flags & Station.Flags.Close) != 0; es = es.start) es.flags &= ~Station.Flags.Close;
		}

		private int Close() {
			// get the error, remove dist fraction of error from the branch then add it to the target, repeat till good enough
			if (wSum == 0) return 0;

			long Es = 0;
			long Ss = 0;
			long Zs = 0;
			for (Station endS = end1; endS != st1; endS = endS.start) {
				Es += endS.ex;
				Ss += endS.ey;
				Zs += endS.eh;
			}
			for (Station endS = end2; endS != st2; endS = endS.start) {
				Es -= endS.ex;
				Ss -= endS.ey;
				Zs -= endS.eh;
			}
			// Station errors are fixed point with 30 fraction bits. The coordinate gap is shifted
			// to the same scale before it is added to the summed branch errors.
			Es += (long)(end1.x - end2.x) << 30;
			Ss += (long)(end1.y - end2.y) << 30;
			Zs += (long)(end1.h - end2.h) << 30;

			// This gives the error per unit of leg length. Each station then takes dist times it,
			// so a leg of dist 3 in a loop with wSum 12 absorbs 3/12 of the error.
			long e = Es / wSum;
			long s = Ss / wSum;
			long z = Zs / wSum;
			for (Station endS = end1; endS != st1; endS = endS.start) {
				endS.ex -= e * endS.dist;
				endS.ey -= s * endS.dist;
				endS.eh -= z * endS.dist;
			}
			for (Station endS = end2; endS != st2; endS = endS.start) {
				endS.ex += e * endS.dist;
				endS.ey += s * endS.dist;
				endS.eh += z * endS.dist;
			}

			// Shifting right by 30 returns the largest axis error in whole coordinate units.
			return (int)((Math.Max(Math.Max(Math.Abs(Es), Math.Abs(Ss)), Math.Abs(Zs))) >> 30);
		}

		internal static void CloseLoops(Loop loops1, Loop loops2, bool all) {
			for (Loop loop = loops1; loop != null; loop = loop.next) loop.Setup(all);
			for (Loop loop = loops2; loop != null; loop = loop.next) loop.Setup(all);
			int it;
			// Every loop is corrected again until the worst loop error is at most IT_LIMIT.
			do {
				it = 0;
				for (Loop loop = loops1; loop != null; loop = loop.next) {
					int d = loop.Close();
					if (d > it) it = d;
				}
				for (Loop loop = loops2; loop != null; loop = loop.next) {
					int d = loop.Close();
					if (d > it) it = d;
				}
			} while (it > IT_LIMIT);
		}
    }
}
