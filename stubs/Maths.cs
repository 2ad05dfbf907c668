// Stand-in for Unity's maths types (UnityEngine): Vector3, Quaternion, Matrix4x4, Mathf and Color,
// with Unity's conventions, handing the rotations on to System.Numerics.
using System;
using System.Globalization;
using N = System.Numerics;

namespace UnityEngine
{
  /// <summary>
  /// Unity's Vector3 defines == as equality within a distance of 1e-5; this struct has no == or !=
  /// operator, and Equals compares the fields exactly.
  /// </summary>
  public struct Vector3
  {
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public static Vector3 zero => new Vector3(0f, 0f, 0f);
    public static Vector3 one => new Vector3(1f, 1f, 1f);
    public static Vector3 up => new Vector3(0f, 1f, 0f);
    public static Vector3 right => new Vector3(1f, 0f, 0f);

    public float magnitude => MathF.Sqrt(Dot(this, this));

    // A near-zero vector normalizes to zero.
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

    public void Normalize() => this = normalized;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

    public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);

    // Degrees, 0 to 180.
    public static float Angle(Vector3 from, Vector3 to)
    {
      float denominator = from.magnitude * to.magnitude;
      return denominator < 1e-15f ? 0f : MathF.Acos(Math.Clamp(Dot(from, to) / denominator, -1f, 1f)) * Mathf.Rad2Deg;
    }

    // The sign comes from the cross product against the axis.
    public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis) => Angle(from, to) * (Dot(axis, Cross(from, to)) < 0f ? -1f : 1f);

    internal N.Vector3 ToNumerics() => new N.Vector3(x, y, z);

    internal static Vector3 From(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
  }

  public struct Quaternion
  {
    internal N.Quaternion q;

    public static Quaternion identity => new Quaternion { q = N.Quaternion.Identity };

    // Rotates about Z, then X, then Y.
    public static Quaternion Euler(float x, float y, float z) => new Quaternion { q = N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad) };

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { q = a.q * b.q };

    public static Vector3 operator *(Quaternion rotation, Vector3 point) => Vector3.From(N.Vector3.Transform(point.ToNumerics(), rotation.q));
  }

  public struct Matrix4x4
  {
    N.Matrix4x4 m;

    public static Matrix4x4 identity => new Matrix4x4 { m = N.Matrix4x4.Identity };

    public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale) => new Matrix4x4
    {
      m = N.Matrix4x4.CreateScale(scale.ToNumerics()) * N.Matrix4x4.CreateFromQuaternion(rotation.q) * N.Matrix4x4.CreateTranslation(position.ToNumerics())
    };

    /// <summary>
    /// Transforms without dividing by w, whereas Unity's MultiplyPoint divides; for the TRS
    /// matrices built here w stays 1, so the results agree.
    /// </summary>
    public Vector3 MultiplyPoint(Vector3 point) => Vector3.From(N.Vector3.Transform(point.ToNumerics(), m));
  }

  public static class Mathf
  {
    public const float Deg2Rad = MathF.PI / 180f;
    public const float Rad2Deg = 180f / MathF.PI;

    public static float Abs(float f) => MathF.Abs(f);

    public static float Sin(float f) => MathF.Sin(f);
  }

  public struct Color
  {
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1f)
    {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }

    public static Color red => new Color(1f, 0f, 0f);
    public static Color white => new Color(1f, 1f, 1f);

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
  }
}
