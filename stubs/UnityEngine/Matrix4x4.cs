// Part of the plain stand-in for the Unity engine: Matrix4x4 (column vectors, m[row, column]).
using System;
using System.Globalization;

namespace UnityEngine
{
	public partial struct Matrix4x4
	{
		public float m00, m01, m02, m03;
		public float m10, m11, m12, m13;
		public float m20, m21, m22, m23;
		public float m30, m31, m32, m33;

		public float this[int row, int column]
		{
			get
			{
				switch (row * 4 + column)
				{
					case 0: return m00;
					case 1: return m01;
					case 2: return m02;
					case 3: return m03;
					case 4: return m10;
					case 5: return m11;
					case 6: return m12;
					case 7: return m13;
					case 8: return m20;
					case 9: return m21;
					case 10: return m22;
					case 11: return m23;
					case 12: return m30;
					case 13: return m31;
					case 14: return m32;
					case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set
			{
				switch (row * 4 + column)
				{
					case 0: m00 = value; break;
					case 1: m01 = value; break;
					case 2: m02 = value; break;
					case 3: m03 = value; break;
					case 4: m10 = value; break;
					case 5: m11 = value; break;
					case 6: m12 = value; break;
					case 7: m13 = value; break;
					case 8: m20 = value; break;
					case 9: m21 = value; break;
					case 10: m22 = value; break;
					case 11: m23 = value; break;
					case 12: m30 = value; break;
					case 13: m31 = value; break;
					case 14: m32 = value; break;
					case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 m = new Matrix4x4();
				m.m00 = m.m11 = m.m22 = m.m33 = 1f;
				return m;
			}
		}

		// Translation * Rotation * Scale.
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 cx = q * new Vector3(s.x, 0f, 0f);
			Vector3 cy = q * new Vector3(0f, s.y, 0f);
			Vector3 cz = q * new Vector3(0f, 0f, s.z);
			Matrix4x4 m = new Matrix4x4();
			m.m00 = cx.x; m.m01 = cy.x; m.m02 = cz.x; m.m03 = pos.x;
			m.m10 = cx.y; m.m11 = cy.y; m.m12 = cz.y; m.m13 = pos.y;
			m.m20 = cx.z; m.m21 = cy.z; m.m22 = cz.z; m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		// OpenGL-style projection as Unity's: view space looks down -z, clip z in [-w, w]; fov is vertical, in degrees.
		public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
		{
			float f = 1f / (float)Math.Tan(fov * (Math.PI / 360.0));
			Matrix4x4 m = new Matrix4x4();
			m.m00 = f / aspect;
			m.m11 = f;
			m.m22 = (zFar + zNear) / (zNear - zFar);
			m.m23 = 2f * zFar * zNear / (zNear - zFar);
			m.m32 = -1f;
			return m;
		}

		public Matrix4x4 transpose
		{
			get
			{
				Matrix4x4 t = new Matrix4x4();
				for (int r = 0; r < 4; r++)
					for (int c = 0; c < 4; c++)
						t[r, c] = this[c, r];
				return t;
			}
		}

		// Adjugate divided by the determinant; zero matrix when singular.
		public Matrix4x4 inverse
		{
			get
			{
				double s0 = (double)m00 * m11 - (double)m10 * m01;
				double s1 = (double)m00 * m12 - (double)m10 * m02;
				double s2 = (double)m00 * m13 - (double)m10 * m03;
				double s3 = (double)m01 * m12 - (double)m11 * m02;
				double s4 = (double)m01 * m13 - (double)m11 * m03;
				double s5 = (double)m02 * m13 - (double)m12 * m03;
				double c5 = (double)m22 * m33 - (double)m32 * m23;
				double c4 = (double)m21 * m33 - (double)m31 * m23;
				double c3 = (double)m21 * m32 - (double)m31 * m22;
				double c2 = (double)m20 * m33 - (double)m30 * m23;
				double c1 = (double)m20 * m32 - (double)m30 * m22;
				double c0 = (double)m20 * m31 - (double)m30 * m21;
				double det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
				Matrix4x4 r = new Matrix4x4();
				if (Math.Abs(det) < 1e-30)
					return r;
				double k = 1.0 / det;
				r.m00 = (float)((m11 * c5 - m12 * c4 + m13 * c3) * k);
				r.m01 = (float)((-m01 * c5 + m02 * c4 - m03 * c3) * k);
				r.m02 = (float)((m31 * s5 - m32 * s4 + m33 * s3) * k);
				r.m03 = (float)((-m21 * s5 + m22 * s4 - m23 * s3) * k);
				r.m10 = (float)((-m10 * c5 + m12 * c2 - m13 * c1) * k);
				r.m11 = (float)((m00 * c5 - m02 * c2 + m03 * c1) * k);
				r.m12 = (float)((-m30 * s5 + m32 * s2 - m33 * s1) * k);
				r.m13 = (float)((m20 * s5 - m22 * s2 + m23 * s1) * k);
				r.m20 = (float)((m10 * c4 - m11 * c2 + m13 * c0) * k);
				r.m21 = (float)((-m00 * c4 + m01 * c2 - m03 * c0) * k);
				r.m22 = (float)((m30 * s4 - m31 * s2 + m33 * s0) * k);
				r.m23 = (float)((-m20 * s4 + m21 * s2 - m23 * s0) * k);
				r.m30 = (float)((-m10 * c3 + m11 * c1 - m12 * c0) * k);
				r.m31 = (float)((m00 * c3 - m01 * c1 + m02 * c0) * k);
				r.m32 = (float)((-m30 * s3 + m31 * s1 - m32 * s0) * k);
				r.m33 = (float)((m20 * s3 - m21 * s1 + m22 * s0) * k);
				return r;
			}
		}

		// Full projective transform, divided by w.
		public Vector3 MultiplyPoint(Vector3 p)
		{
			float x = m00 * p.x + m01 * p.y + m02 * p.z + m03;
			float y = m10 * p.x + m11 * p.y + m12 * p.z + m13;
			float z = m20 * p.x + m21 * p.y + m22 * p.z + m23;
			float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
			w = 1f / w;
			return new Vector3(x * w, y * w, z * w);
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			return new Vector3(
				m00 * p.x + m01 * p.y + m02 * p.z + m03,
				m10 * p.x + m11 * p.y + m12 * p.z + m13,
				m20 * p.x + m21 * p.y + m22 * p.z + m23);
		}

		public Vector3 MultiplyVector(Vector3 v)
		{
			return new Vector3(
				m00 * v.x + m01 * v.y + m02 * v.z,
				m10 * v.x + m11 * v.y + m12 * v.z,
				m20 * v.x + m21 * v.y + m22 * v.z);
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 r = new Matrix4x4();
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
			return r;
		}

		public static bool operator ==(Matrix4x4 a, Matrix4x4 b)
		{
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					if (a[i, j] != b[i, j])
						return false;
			return true;
		}

		public static bool operator !=(Matrix4x4 a, Matrix4x4 b) => !(a == b);

		public override bool Equals(object other)
		{
			return other is Matrix4x4 && this == (Matrix4x4)other;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(HashCode.Combine(m00, m01, m02, m03, m10, m11, m12, m13), HashCode.Combine(m20, m21, m22, m23, m30, m31, m32, m33));
		}

		public override string ToString()
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			string s = "";
			for (int i = 0; i < 4; i++)
				s += this[i, 0].ToString("F5", c) + "\t" + this[i, 1].ToString("F5", c) + "\t" + this[i, 2].ToString("F5", c) + "\t" + this[i, 3].ToString("F5", c) + "\n";
			return s;
		}
	}
}
