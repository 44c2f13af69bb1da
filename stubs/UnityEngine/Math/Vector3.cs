// Stand-in for UnityEngine.Vector3 (engine): 3D vector, left-handed, Y up.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Vector3 : IEquatable<Vector3>
	{
		public const float kEpsilon = 0.00001f;
		public const float kEpsilonNormalSqrt = 1e-15f;

		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3(float x, float y)
		{
			this.x = x;
			this.y = y;
			z = 0f;
		}

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
					default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
				}
			}
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public Vector3 normalized { get { return Normalize(this); } }

		public void Set(float newX, float newY, float newZ)
		{
			x = newX;
			y = newY;
			z = newZ;
		}

		public void Normalize()
		{
			this = Normalize(this);
		}

		public static Vector3 Normalize(Vector3 value)
		{
			float mag = value.magnitude;
			return mag > kEpsilon ? value / mag : zero;
		}

		public void Scale(Vector3 scale)
		{
			x *= scale.x;
			y *= scale.y;
			z *= scale.z;
		}

		public static Vector3 Scale(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		// Unsigned angle in degrees.
		public static float Angle(Vector3 from, Vector3 to)
		{
			float denominator = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
			if (denominator < kEpsilonNormalSqrt)
			{
				return 0f;
			}
			float dot = Mathf.Clamp(Dot(from, to) / denominator, -1f, 1f);
			return (float)Math.Acos(dot) * Mathf.Rad2Deg;
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return LerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t)
		{
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
		{
			return SlerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		// Spherical interpolation of direction, linear interpolation of length.
		public static Vector3 SlerpUnclamped(Vector3 a, Vector3 b, float t)
		{
			float magA = a.magnitude;
			float magB = b.magnitude;
			if (magA < kEpsilon || magB < kEpsilon)
			{
				return LerpUnclamped(a, b, t);
			}
			Vector3 dirA = a / magA;
			Vector3 dirB = b / magB;
			float mag = magA + (magB - magA) * t;
			double dot = Math.Clamp(Dot(dirA, dirB), -1f, 1f);
			double theta = Math.Acos(dot);
			if (theta < 1e-5)
			{
				return LerpUnclamped(dirA, dirB, t).normalized * mag;
			}
			Vector3 axis;
			if (Math.PI - theta < 1e-5)
			{
				// Opposite directions: turn around any perpendicular axis.
				axis = Cross(dirA, Math.Abs(dirA.x) < 0.9f ? right : up).normalized;
			}
			else
			{
				axis = Cross(dirA, dirB).normalized;
			}
			Vector3 dir = Quaternion.AngleAxis((float)(theta * t) * Mathf.Rad2Deg, axis) * dirA;
			return dir * mag;
		}

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			Vector3 delta = target - current;
			float dist = delta.magnitude;
			if (dist <= maxDistanceDelta || dist == 0f)
			{
				return target;
			}
			return current + delta / dist * maxDistanceDelta;
		}

		// Rotates current towards target by at most maxRadiansDelta, and changes its length by at most maxMagnitudeDelta.
		public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
		{
			float magCur = current.magnitude;
			float magTarget = target.magnitude;
			if (magCur < kEpsilon || magTarget < kEpsilon)
			{
				return MoveTowards(current, target, maxMagnitudeDelta);
			}
			Vector3 dirCur = current / magCur;
			Vector3 dirTarget = target / magTarget;
			float angle = (float)Math.Acos(Math.Clamp(Dot(dirCur, dirTarget), -1f, 1f));
			float mag = Mathf.MoveTowards(magCur, magTarget, maxMagnitudeDelta);
			if (angle < 1e-6f)
			{
				return dirTarget * mag;
			}
			float step = Math.Min(angle, maxRadiansDelta);
			if (step < 0f)
			{
				step = Math.Max(step, angle - (float)Math.PI);
			}
			Vector3 axis = Cross(dirCur, dirTarget);
			if (axis.sqrMagnitude < 1e-12f)
			{
				axis = Cross(dirCur, Math.Abs(dirCur.x) < 0.9f ? right : up);
			}
			Vector3 dir = Quaternion.AngleAxis(step * Mathf.Rad2Deg, axis.normalized) * dirCur;
			return dir * mag;
		}

		public static Vector3 Project(Vector3 vector, Vector3 onNormal)
		{
			float sqrMag = Dot(onNormal, onNormal);
			if (sqrMag < float.Epsilon)
			{
				return zero;
			}
			return onNormal * (Dot(vector, onNormal) / sqrMag);
		}

		public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal)
		{
			return vector - Project(vector, planeNormal);
		}

		public static Vector3 Min(Vector3 a, Vector3 b)
		{
			return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
		}

		public static Vector3 Max(Vector3 a, Vector3 b)
		{
			return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

		public static bool operator ==(Vector3 lhs, Vector3 rhs)
		{
			float dx = lhs.x - rhs.x;
			float dy = lhs.y - rhs.y;
			float dz = lhs.z - rhs.z;
			return dx * dx + dy * dy + dz * dz < 9.99999944E-11f;
		}

		public static bool operator !=(Vector3 lhs, Vector3 rhs)
		{
			return !(lhs == rhs);
		}

		public bool Equals(Vector3 other)
		{
			return x == other.x && y == other.y && z == other.z;
		}

		public override bool Equals(object other)
		{
			return other is Vector3 v && Equals(v);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
		}

		public override string ToString()
		{
			return ToString("F1");
		}

		public string ToString(string format)
		{
			return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})",
				x.ToString(format, CultureInfo.InvariantCulture), y.ToString(format, CultureInfo.InvariantCulture), z.ToString(format, CultureInfo.InvariantCulture));
		}
	}
}
