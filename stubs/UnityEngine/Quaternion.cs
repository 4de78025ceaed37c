// Stand-in for Unity's Quaternion: rotations (Euler angles in degrees, ZXY order as in Unity).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Rotations combine as Hamilton products: Euler multiplies the Y, X and Z half-angle rotations
	/// in that order, and eulerAngles reads them back as degrees wrapped into the range 0 to 360.
	/// </summary>
	[Serializable]
	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		public static Quaternion Euler(float ex, float ey, float ez)
		{
			float r = Mathf.Deg2Rad * 0.5f;
			float cx = (float)Math.Cos(ex * r), sx = (float)Math.Sin(ex * r), cy = (float)Math.Cos(ey * r), sy = (float)Math.Sin(ey * r), cz = (float)Math.Cos(ez * r), sz = (float)Math.Sin(ez * r);
			return AngleAxisRad(new Vector3(0, 1, 0), cy, sy) * AngleAxisRad(Vector3.right, cx, sx) * AngleAxisRad(new Vector3(0, 0, 1), cz, sz);
		}
		public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }
		static Quaternion AngleAxisRad(Vector3 a, float c, float s) { return new Quaternion(a.x * s, a.y * s, a.z * s, c); }

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			var a = axis.normalized;
			float h = angle * Mathf.Deg2Rad * 0.5f;
			return AngleAxisRad(a, (float)Math.Cos(h), (float)Math.Sin(h));
		}

		public Vector3 eulerAngles
		{
			get
			{
				float sx = 2 * (w * x - y * z);
				float ex = Math.Abs(sx) >= 1 ? (float)(Math.Sign(sx) * Math.PI / 2) : (float)Math.Asin(sx);
				float ey = (float)Math.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y));
				float ez = (float)Math.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z));
				return new Vector3(Norm(ex * Mathf.Rad2Deg), Norm(ey * Mathf.Rad2Deg), Norm(ez * Mathf.Rad2Deg));
			}
			set { this = Euler(value); }
		}
		static float Norm(float a) { a %= 360; return a < 0 ? a + 360 : a; }

		public static Quaternion Inverse(Quaternion q) { float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w; if (n == 0) n = 1; return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n); }
		public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }
		public Quaternion normalized { get { float n = (float)Math.Sqrt(Dot(this, this)); return n < 1E-6f ? identity : new Quaternion(x / n, y / n, z / n, w / n); } }

		public static Quaternion FromToRotation(Vector3 from, Vector3 to)
		{
			var f = from.normalized; var t = to.normalized;
			float d = Vector3.Dot(f, t);
			if (d < -0.999999f)
			{
				var ax = Vector3.Cross(Vector3.right, f);
				if (ax.sqrMagnitude < 1E-6f) ax = Vector3.Cross(new Vector3(0, 1, 0), f);
				return AngleAxis(180, ax);
			}
			var c = Vector3.Cross(f, t);
			return new Quaternion(c.x, c.y, c.z, 1 + d).normalized;
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z, a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			float x2 = q.x * 2, y2 = q.y * 2, z2 = q.z * 2, xx = q.x * x2, yy = q.y * y2, zz = q.z * z2, xy = q.x * y2, xz = q.x * z2, yz = q.y * z2, wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			return new Vector3((1 - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z, (xy + wz) * v.x + (1 - (xx + zz)) * v.y + (yz - wx) * v.z, (xz - wy) * v.x + (yz + wx) * v.y + (1 - (xx + yy)) * v.z);
		}
		public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }
	}
}
