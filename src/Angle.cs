namespace PocketTopo {

using System;

/**
 * This struct contains an angle in a fixed point format.
 * The following relations hold:
 *
 *  180 degrees = 32768 (=-32768)
 *   90 degrees = 16384
 *  -90 degrees = -16384
 *  360 degrees =  65536 = 0
 */


	public struct Angle {
		/// <summary>
		/// Marks an angle that is not set. It lies outside the 16-bit range every method reads, so
		/// it never collides with a real angle.
		/// </summary>
		public const int UNDEF = -0x80000000;	// ANGLE_UNDEF
		public const int A90DEG  = 0x4000;	// angle 90deg
		public const int A180DEG = 0x8000;	// angle 180deg
		public const int A270DEG = 0xc000;	// angle 270deg
		public const int A360DEG = 0x10000;	// angle 360deg

		/// <summary>
		/// Sine and cosine values are scaled by N = 2^30, so 1.0 is stored as 1073741824.
		/// </summary>
		internal const int S = 30; // shift constant for fixpoint angle format
		internal const int N = 1 << S;

		internal int value;

		/// <summary>
		/// Holds one quadrant only, from 0 to 90 degrees inclusive. Sin, Cos and ToRect fold every
		/// other angle onto it by symmetry.
		/// </summary>
		static readonly int [] sinTab = new int [A90DEG + 1]; // used to calculate cosine and sine fast

		/**
		 * Constructor from fixed point value.
		 * @param value the angle as fixed point value.
		 */
		public Angle(int value) { this.value = value; }

		/**
		 * Constructor from floating point value in radians.
		 * @param value the angle as floating point number in radians.
		 */
		public Angle(double value) {
			// The cast to short wraps the result into one turn, so pi and -pi both come out as
			// -32768.
			this.value = (short) Math.Round(value * (double)A180DEG / Math.PI);
		}

		public Angle(double value, int unit) {
			// unit gives the size of a full turn. For example (90, 360) gives 16384 and (100, 400)
			// gives 16384 too.
			this.value = (short) Math.Round(value * (double)A360DEG / (double)unit);
		}

		public static implicit operator Angle (int value){
			return new Angle(value);
		}
		public static implicit operator int (Angle a) {
			return a.value;
		}

		/**
		 * Class method. Convert fixed point to floating point (radians)
		 * @return radians
		 */
		public double ToRad()     { return (short)value * Math.PI/A180DEG; }
		/**
		 * Class method. Convert fixed point to floating point (unit)
		 * @return value scaled to unit 'unit'
		 */
		public double ToUnit(int unit)     { return (short)value * ((double)unit / A360DEG); }

		/// <summary>
		/// Reads the angle as 0 to 65535, so -90 degrees in unit 360 gives 270.0 and not -90.0.
		/// </summary>
		public double ToUnsigned(int unit)     { return (ushort)value * ((double)unit / A360DEG); }

		/** Class returning the sine value of an angle using the SIN lookup table.
		 *  Input is int angle format: -90 = -16384 = 0xc000, +90 = 16384 = 0x4000
		 *  Output is fixed point int, scaled by N.
		 *  @return scaled value of sine.
		 */
		internal static int Sin(Angle angle) {
			// Only the low 16 bits count, so the angle wraps at one turn.
			int value = (short)angle;
			if (value >= 0) {
				if (value < A90DEG) return sinTab[value];
				else return sinTab[A180DEG - value];
			} else {
				if (value >= -A90DEG) return -sinTab[-value];
				else return -sinTab[value + A180DEG];
			}
		}

		internal static int Cos(Angle angle) {
			int value = (short)angle;
			if (value >= 0) {
				if (value < A90DEG) return sinTab[A90DEG - value];
				else return -sinTab[value - A90DEG];
			} else {
				if (value >= -A90DEG) return sinTab[value + A90DEG];
				else return -sinTab[-A90DEG - value];
			}
		}


		/** convert (len,angle) into rectangular format (x,y).
		 * @param len length
		 * @param angle angle in fixed point format.
		 * @param x result len * sin(angle)
		 * @param y result len * cos(angle)
		 */
		internal static void ToRect(int len, Angle angle, out int x, out int y){
			int value = (short)angle;
			int sin, cos;
			if (value >= 0) {
				if (value < A90DEG) {
					sin = sinTab[value];
					cos = sinTab[A90DEG - value];
				} else {
					sin = sinTab[A180DEG - value];
					cos = -sinTab[value - A90DEG];
				}
			} else {
				if (value >= -A90DEG) {
					sin = -sinTab[-value];
					cos = sinTab[value + A90DEG];
				} else {
					sin = -sinTab[value + A180DEG];
					cos = -sinTab[-A90DEG - value];
				}
			}
			// Adding 2^29 before the shift rounds to nearest. For example len 1000 at 30 degrees
			// gives x = 500 and y = 866.
			x = (int)((len * (long)sin + (1 << (S - 1))) >> S);
			y = (int)((len * (long)cos + (1 << (S - 1))) >> S);
		}

		internal static int AngleBisector(Angle a1, Angle a2) {
			if (a1 == UNDEF) return a2;
			else if (a2 == UNDEF) return a1;
			else return a1 + ((short)(a2 - a1) >> 1);
		}

		private static bool NearTo(int diff, Angle az1, Angle az2, Angle incl1, Angle incl2) {
			// Shots whose lengths differ by more than 50 are never near, whatever their direction.
			if (Math.Abs(diff) > 50) return false;
			int x1, y1, z1, x2, y2, z2, a;
			ToRect(1000, incl1, out z1, out a);
			ToRect(a, az1, out x1, out y1);
			ToRect(1000, incl2, out z2, out a);
			ToRect(a, az2, out x2, out y2);
			x1 -= x2;
			y1 -= y2;
			z1 -= z2;
			// Both shots are scaled to length 1000, so they count as near when their tips lie
			// within 30 units of each other. That is about 1.7 degrees.
			return x1 * x1 + y1 * y1 + z1 * z1 <= 900;
		}

		internal static bool NearTo(Station a , Station b) {
			return NearTo(a.dist - b.dist, a.azimuth, b.azimuth, a.incl, b.incl);
		}

		internal static bool RevNearTo(Station a , Station b) {
			// This tests whether b is a back-sight of a: turning azimuth by 180 and negating
			// inclination reverses the shot.
			return NearTo(a.dist - b.dist, a.azimuth, b.azimuth + A180DEG, a.incl, -b.incl);
		}

		public override string ToString() {
			return value.ToString();
		}

		static Angle () {
			for (int i = 0; i <= A90DEG; i++) {
				sinTab [i] = (int) Math.Round(Math.Sin(i * Math.PI / A180DEG) * N);
			}
		}
	}
}
