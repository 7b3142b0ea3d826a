using System;

namespace PocketTopo {
	/// <summary>3x3 matrix of floats</summary>
	struct Matrix {
		/// <summary>
		/// The fields are rows, since a matrix times a vector takes each row's product with the
		/// vector.
		/// </summary>
		public Vector x, y, z;

		public static Matrix zero = new Matrix(Vector.zero, Vector.zero, Vector.zero);
		public static Matrix one = new Matrix(new Vector(1, 0, 0), new Vector(0, 1, 0), new Vector(0, 0, 1));

		public Matrix(Vector x, Vector y, Vector z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>Matrix addition</summary>
		static public Matrix operator +(Matrix a, Matrix b) {
			return new Matrix(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		/// <summary>Matrix difference</summary>
		static public Matrix operator -(Matrix a, Matrix b) {
			return new Matrix(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		/// <summary>Multiplication by a scalar</summary>
		static public Matrix operator *(Matrix a, float b) {
			return new Matrix(a.x * b, a.y * b, a.z * b);
		}

		/// <summary>Multiplication by a vector</summary>
		static public Vector operator *(Matrix a, Vector b) {
			return new Vector(a.x * b, a.y * b, a.z * b);
		}

		/// <summary>Matrix multiplication</summary>
		static public Matrix operator *(Matrix a, Matrix b) {
			// The parameter is a copy, so transposing does not change the caller's matrix. Its
			// rows become columns of b.
			b.Transpose();
			return new Matrix(b * a.x, b * a.y, b * a.z);
		}

		/// <summary>Calculate the inverted matrix</summary>
		/// <param name="m">A matrix</param>
		/// <returns>The matrix inverse to the one specified</returns>
		static public Matrix Inverse(Matrix m) {
			// Works on a copy of the argument.
			m.Transpose();
			Matrix r = new Matrix(m.y % m.z, m.z % m.x, m.x % m.y);
			// When the divisor is zero, the float division gives infinity or NaN rather than
			// throwing.
			return r * (1 / (m.x * r.x));
		}

		/// <summary>Largest difference between two matrices</summary>
		static public float MaxDiff(Matrix a, Matrix b) {
			return Math.Max(Vector.MaxDiff(a.x, b.x), Math.Max(Vector.MaxDiff(a.y, b.y), Vector.MaxDiff(a.z, b.z)));
		}

		/// <summary>Transpose the matrix</summary>
		public void Transpose() {
			float t;
			// Swaps the three off-diagonal pairs in place. Calling it on a stored field changes
			// that field.
			t = x.y; x.y = y.x; y.x = t;
			t = x.z; x.z = z.x; z.x = t;
			t = y.z; y.z = z.y; z.y = t;
		}

		public override string ToString() {
			return "[" + x + "," + y + "," + z +"]";
		}
	}
}
