// Plain stand-in for the Unity engine's Matrix4x4: only the members the mod calls, with simple working bodies.
using System;

namespace UnityEngine
{
	public partial struct Matrix4x4
	{
		// Row-major storage: m[row * 4 + column].
		float[] cells;

		float[] M => cells ?? (cells = new float[16]);

		public static Matrix4x4 zero => new Matrix4x4 { cells = new float[16] };

		public static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 m = zero;
				m.cells[0] = m.cells[5] = m.cells[10] = m.cells[15] = 1f;
				return m;
			}
		}

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 r = q * Vector3.right * s.x, u = q * Vector3.up * s.y, f = q * Vector3.forward * s.z;
			Matrix4x4 m = identity;
			float[] c = m.cells;
			c[0] = r.x; c[4] = r.y; c[8] = r.z;
			c[1] = u.x; c[5] = u.y; c[9] = u.z;
			c[2] = f.x; c[6] = f.y; c[10] = f.z;
			c[3] = pos.x; c[7] = pos.y; c[11] = pos.z;
			return m;
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 m = zero;
			float[] x = a.M, y = b.M;
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					m.cells[r * 4 + c] = x[r * 4] * y[c] + x[r * 4 + 1] * y[4 + c] + x[r * 4 + 2] * y[8 + c] + x[r * 4 + 3] * y[12 + c];
			return m;
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			float[] c = M;
			return new Vector3(
				c[0] * p.x + c[1] * p.y + c[2] * p.z + c[3],
				c[4] * p.x + c[5] * p.y + c[6] * p.z + c[7],
				c[8] * p.x + c[9] * p.y + c[10] * p.z + c[11]);
		}

		public Vector3 MultiplyVector(Vector3 v)
		{
			float[] c = M;
			return new Vector3(
				c[0] * v.x + c[1] * v.y + c[2] * v.z,
				c[4] * v.x + c[5] * v.y + c[6] * v.z,
				c[8] * v.x + c[9] * v.y + c[10] * v.z);
		}


		// General inverse by Gauss-Jordan elimination; a singular matrix gives zero.
		public Matrix4x4 inverse
		{
			get
			{
				double[,] a = new double[4, 8];
				for (int r = 0; r < 4; r++)
				{
					for (int c = 0; c < 4; c++) a[r, c] = M[r * 4 + c];
					a[r, 4 + r] = 1;
				}
				for (int col = 0; col < 4; col++)
				{
					int pivot = col;
					for (int r = col + 1; r < 4; r++)
						if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col])) pivot = r;
					if (Math.Abs(a[pivot, col]) < 1e-12) return zero;
					for (int c = 0; c < 8; c++) { double t = a[col, c]; a[col, c] = a[pivot, c]; a[pivot, c] = t; }
					double p = a[col, col];
					for (int c = 0; c < 8; c++) a[col, c] /= p;
					for (int r = 0; r < 4; r++)
					{
						if (r == col || a[r, col] == 0) continue;
						double f = a[r, col];
						for (int c = 0; c < 8; c++) a[r, c] -= f * a[col, c];
					}
				}
				Matrix4x4 m = zero;
				for (int r = 0; r < 4; r++)
					for (int c = 0; c < 4; c++) m.cells[r * 4 + c] = (float)a[r, 4 + c];
				return m;
			}
		}
	}
}
