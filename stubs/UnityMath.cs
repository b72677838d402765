// Stand-in for the Unity engine's math types (UnityEngine.Vector3, Vector4, Quaternion,
// Matrix4x4, Bounds): the engine runs only inside itself, so this does their math for real with
// the engine's conventions (floats, degrees, Z-then-X-then-Y Euler order, column vectors).
using System;

namespace UnityEngine
{
  public struct Vector3
  {
    public float x, y, z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 right => new Vector3(1, 0, 0);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);

    public float this[int index] => index == 0 ? x : index == 1 ? y : index == 2 ? z
        : throw new IndexOutOfRangeException("Invalid Vector3 index");

    public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

    public static Vector3 Cross(Vector3 a, Vector3 b) =>
        new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

    public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
  }

  public struct Vector4
  {
    public float x, y, z, w;

    public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z + w * w);
  }

  public struct Quaternion
  {
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    // v + 2w (q x v) + 2 q x (q x v): the vector turned by a unit quaternion
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
      var axis = new Vector3(q.x, q.y, q.z);
      var t = 2f * Vector3.Cross(axis, v);
      return v + q.w * t + Vector3.Cross(axis, t);
    }

    public static Quaternion Inverse(Quaternion q)
    {
      var norm = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
      return new Quaternion(-q.x / norm, -q.y / norm, -q.z / norm, q.w / norm);
    }

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
      var half = angle * Math.PI / 360;
      var a = axis.normalized * (float)Math.Sin(half);
      return new Quaternion(a.x, a.y, a.z, (float)Math.Cos(half));
    }

    // the engine turns about z first, then x, then y
    public static Quaternion Euler(float x, float y, float z) =>
        AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

    // the rotation whose forward is `forward` and whose up leans toward `upwards`
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
      var f = forward.normalized;
      // Unity logs a message for a zero forward before giving identity; this stub gives identity
      // silently.
      if (f.magnitude < 1e-5f) return identity;
      var r = Vector3.Cross(upwards, f).normalized;
      // an up along the forward gives no right: any perpendicular will do
      if (r.magnitude < 1e-5f) r = Vector3.Cross(Math.Abs(f.x) < 0.9f ? Vector3.right : Vector3.up, f).normalized;
      var u = Vector3.Cross(f, r);
      return FromColumns(r, u, f);
    }

    internal static Quaternion FromColumns(Vector3 c0, Vector3 c1, Vector3 c2)
    {
      float trace = c0.x + c1.y + c2.z, s;
      if (trace > 0)
      {
        s = (float)Math.Sqrt(trace + 1) * 2;
        return new Quaternion((c1.z - c2.y) / s, (c2.x - c0.z) / s, (c0.y - c1.x) / s, s / 4);
      }
      if (c0.x > c1.y && c0.x > c2.z)
      {
        s = (float)Math.Sqrt(1 + c0.x - c1.y - c2.z) * 2;
        return new Quaternion(s / 4, (c1.x + c0.y) / s, (c2.x + c0.z) / s, (c1.z - c2.y) / s);
      }
      if (c1.y > c2.z)
      {
        s = (float)Math.Sqrt(1 + c1.y - c0.x - c2.z) * 2;
        return new Quaternion((c1.x + c0.y) / s, s / 4, (c2.y + c1.z) / s, (c2.x - c0.z) / s);
      }
      s = (float)Math.Sqrt(1 + c2.z - c0.x - c1.y) * 2;
      return new Quaternion((c2.x + c0.z) / s, (c2.y + c1.z) / s, s / 4, (c0.y - c1.x) / s);
    }
  }

  // A 4x4 matrix for column vectors; m[row, column].
  public struct Matrix4x4
  {
    /// <summary>
    /// default(Matrix4x4) leaves this null, so any use of it throws, where Unity's default is the
    /// all-zero matrix.
    /// </summary>
    private readonly float[,] m_m;

    private Matrix4x4(float[,] m) { m_m = m; }

    public static Matrix4x4 identity => TRS(Vector3.zero, Quaternion.identity, Vector3.one);

    public static Matrix4x4 TRS(Vector3 position, Quaternion q, Vector3 scale)
    {
      var c0 = q * Vector3.right * scale.x;
      var c1 = q * Vector3.up * scale.y;
      var c2 = q * Vector3.forward * scale.z;
      return new Matrix4x4(new float[,]
      {
        { c0.x, c1.x, c2.x, position.x },
        { c0.y, c1.y, c2.y, position.y },
        { c0.z, c1.z, c2.z, position.z },
        { 0, 0, 0, 1 },
      });
    }

    public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
    {
      var m = new float[4, 4];
      for (var r = 0; r < 4; r++)
        for (var c = 0; c < 4; c++)
          for (var k = 0; k < 4; k++) m[r, c] += a.m_m[r, k] * b.m_m[k, c];
      return new Matrix4x4(m);
    }

    public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
        m_m[0, 0] * p.x + m_m[0, 1] * p.y + m_m[0, 2] * p.z + m_m[0, 3],
        m_m[1, 0] * p.x + m_m[1, 1] * p.y + m_m[1, 2] * p.z + m_m[1, 3],
        m_m[2, 0] * p.x + m_m[2, 1] * p.y + m_m[2, 2] * p.z + m_m[2, 3]);

    public Vector4 GetColumn(int index) =>
        new Vector4(m_m[0, index], m_m[1, index], m_m[2, index], m_m[3, index]);
  }

  public struct Bounds
  {
    public Vector3 center, extents;

    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
  }
}
