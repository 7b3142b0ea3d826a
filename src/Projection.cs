/*
 * Computes the signed sideways offset of a shot with length len and direction a for the side view,
 * from the left/right reference angles at its two stations. Because of the right shift by 30,
 * Angle.Cos values count in units of 2^-30. If only one reference angle is defined, that one is
 * used; if neither is, the offset is 0.
 */
using System;

namespace PocketTopo {
	class Projection {
		// Assuming in at least at one of the stations (at1 or at2)
		// left/right reference angle is specified
		// Angles are clock-wise
		internal static int SideProjection(Angle a1, Angle a2, int len, Angle a, bool flip1, bool flip2) {
			int prj;
			if (a1 == Angle.UNDEF) {
				if (a2 == Angle.UNDEF) {
					prj = 0;
				} else {
					prj = (int)(((long)len * Angle.Cos(a - a2)) >> 30);
					if (flip2) prj = -prj;
				}
			} else if (a2 == Angle.UNDEF) {
				prj = (int)(((long)len * Angle.Cos(a - a1)) >> 30);
				if (flip1) prj = -prj;
			} else {
				// diff is the absolute gap between the two reference angles, taken as a signed
				// 16-bit value.
				int diff = (short)(a2 - a1);
				diff = Math.Abs(diff);
				int a1m = (short)(a - a1 + Angle.A180DEG);
				int a2m = (short)(a - a2);
				if (flip1 != flip2) {
					if (Math.Abs(a1m) < Math.Abs(a2m)) {
						prj = (int)(((long)len * Angle.Cos(a - a1)) >> 30);
						if (flip1) prj = -prj;
					} else {
						prj = (int)(((long)len * Angle.Cos(a - a2)) >> 30);
						if (flip2) prj = -prj;
					}
				} else if (diff > 0x6000) {
					if (Math.Abs(a1m) < Math.Abs(a2m)) {
						prj = (int)(((long)len * Angle.Cos(a - a1)) >> 30);
						if (prj > 0) prj = 0;
					} else {
						prj = (int)(((long)len * Angle.Cos(a - a2)) >> 30);
						if (prj < 0) prj = 0;
					}
					if (flip1) prj = -prj;
				} else {
					// Otherwise the offset follows a cosine near the middle and bends toward the
					// nearer reference beyond dev.
					int am = a2m;
					if (Math.Abs(a1m) < Math.Abs(a2m)) {
						len = -len;
						am = -a1m;
					}
					if ((short)(a2 - a1) < 0) am = -am;
					int mid = Angle.A90DEG - (diff >> 1);
					int dev = mid >> 1;
					if (Math.Abs(am) <= dev) {
						prj = (int)(((long)len * Angle.Cos(am)) >> 30);
					} else if (am >= 0) {
						prj = (int)((((long)len * Angle.Cos(dev)) / Angle.Sin(mid - dev) * Angle.Sin(mid - am)) >> 30);
					} else {
						prj = (int)((((long)len * Angle.Cos(dev)) / Angle.Sin(mid + dev) * Angle.Sin(mid - am)) >> 30);
					}
					if (flip1) prj = -prj;
				}
			}
			return prj;
		}
	}
}
