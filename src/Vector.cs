using System;

namespace PocketTopo {
	/// <summary>3-vector of floats</summary>
	struct Vector {
		public float x, y, z;

		public static Vector zero = new Vector(0, 0, 0);

		public Vector(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>Vector addition</summary>
		static public Vector operator +(Vector a, Vector b) {
			return new Vector(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		/// <summary>Vector difference</summary>
		static public Vector operator -(Vector a, Vector b) {
			return new Vector(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		/// <summary>Multiplication by a scalar</summary>
		static public Vector operator *(Vector a, float b) {
			return new Vector(a.x * b, a.y * b, a.z * b);
		}

		/// <summary>Dot product</summary>
		static public float operator *(Vector a, Vector b) {
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		/// <summary>Cross product</summary>
		static public Vector operator %(Vector a, Vector b) {
			return new Vector(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		/// <summary>Outer product: the rows are b scaled by the components of a</summary>
		static public Matrix operator &(Vector a, Vector b) {
			return new Matrix(b * a.x, b * a.y, b * a.z);
		}

		/// <summary>Length of the vector</summary>
		static public float Abs(Vector a) {
			return (float)Math.Sqrt(a * a);
		}

		/// <summary>The vector scaled to length 1</summary>
		static public Vector Normalized(Vector a) {
			return a * (1 / Abs(a));
		}

		/// <summary>Largest difference between two vectors' components</summary>
		static public float MaxDiff(Vector a, Vector b) {
			return Math.Max(Math.Abs(a.x - b.x), Math.Max(Math.Abs(a.y - b.y), Math.Abs(a.z - b.z)));
		}

		/// <summary>The vector turned right-handed about the x axis</summary>
		public Vector TurnX(float a) {
			float s = (float)Math.Sin(a), c = (float)Math.Cos(a);
			return new Vector(x, c * y - s * z, s * y + c * z);
		}

		/// <summary>The vector turned right-handed about the y axis</summary>
		public Vector TurnY(float a) {
			float s = (float)Math.Sin(a), c = (float)Math.Cos(a);
			return new Vector(c * x + s * z, y, c * z - s * x);
		}

		/// <summary>The vector turned right-handed about the z axis</summary>
		public Vector TurnZ(float a) {
			float s = (float)Math.Sin(a), c = (float)Math.Cos(a);
			return new Vector(c * x - s * y, s * x + c * y, z);
		}

		public override string ToString() {
			return "(" + x + "," + y + "," + z + ")";
		}
	}
}
