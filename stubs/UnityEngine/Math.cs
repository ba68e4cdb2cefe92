// Stand-in for the game engine's vector and rotation maths; rotations are done by System.Numerics.
using System;
using N = System.Numerics;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;
		public static readonly Vector3 forward = new Vector3(0, 0, 1);
		public static readonly Vector3 up = new Vector3(0, 1, 0);

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return a + -b; }
		public static Vector3 operator -(Vector3 a) { return a * -1; }
		/// <summary>
		/// Unity also accepts a number times a vector and has vector division; this stub defines
		/// only vector times number.
		/// </summary>
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

		public static float Distance(Vector3 a, Vector3 b) {
			Vector3 d = a - b;
			return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
			return a + (b - a) * Math.Max(0f, Math.Min(1f, t));
		}
	}

	public struct Quaternion {
		private N.Quaternion q;

		private Quaternion(N.Quaternion q) {
			this.q = q;
		}

		// Degrees; turns about z, then x, then y.
		public static Quaternion Euler(float x, float y, float z) {
			float rad = (float)Math.PI / 180;
			return new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * rad, x * rad, z * rad));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) { return new Quaternion(a.q * b.q); }

		public static Vector3 operator *(Quaternion a, Vector3 v) {
			N.Vector3 r = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), a.q);
			return new Vector3(r.X, r.Y, r.Z);
		}

		// Degrees of the turn from a to b; exactly 0 when they are equal.
		public static float Angle(Quaternion a, Quaternion b) {
			N.Quaternion d = N.Quaternion.Conjugate(a.q) * b.q;
			// Unity reports 0 degrees for rotations whose dot product lies within a tiny tolerance
			// of 1; this stub returns their small nonzero angle.
			return (float)(Math.Atan2(new N.Vector3(d.X, d.Y, d.Z).Length(), Math.Abs(d.W)) * 360 / Math.PI);
		}

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta) {
			float angle = Angle(from, to);
			return angle <= maxDegreesDelta ? to : new Quaternion(N.Quaternion.Slerp(from.q, to.q, maxDegreesDelta / angle));
		}
	}
}
