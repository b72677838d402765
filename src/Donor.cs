namespace DeepNorthStaffVisuals;

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A plain double 3-vector; every operation returns a new value and nothing mutates in place.
/// </summary>
internal readonly struct V3
{
  public readonly double X, Y, Z;

  public V3(double x, double y, double z) { X = x; Y = y; Z = z; }

  /* 0 = x, 1 = y, anything else z. */
  public double this[int axis]
    => axis == 0 ? X : axis == 1 ? Y : Z;

  /// <summary>
  /// Euclidean length, e.g. (3, 4, 0) gives 5.
  /// </summary>
  public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

  public static V3 operator +(V3 a, V3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
  public static V3 operator *(double s, V3 v) => new(s * v.X, s * v.Y, s * v.Z);

  public static double Dot(V3 a, V3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

  /* The unit vector along one axis, with the given sign. */
  public static V3 Axis(int axis, int sign)
    => new(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);

  /* Perpendicular to both (right-hand rule). */
  public static V3 Cross(V3 a, V3 b)
    => new(a.Y * b.Z - a.Z * b.Y,
           a.Z * b.X - a.X * b.Z,
           a.X * b.Y - a.Y * b.X);

  /// <summary>
  /// A near-zero vector comes back unchanged rather than dividing by zero, so callers may still get
  /// a non-unit result.
  /// </summary>
  public V3 Normalized() => Length < 1e-12 ? this : (1.0 / Length) * this;

  /* The coordinate with the biggest absolute value (sign kept). */
  public double Largest()
    => Math.Abs(X) >= Math.Abs(Y) && Math.Abs(X) >= Math.Abs(Z) ? X
       : Math.Abs(Y) >= Math.Abs(Z) ? Y : Z;

  /// <summary>
  /// Up to three decimals per coordinate, trailing zeros dropped: (1, 0.5, 0.125) prints as "(1,
  /// 0.5, 0.125)".
  /// </summary>
  public override string ToString()
    => string.Format("({0:0.###}, {1:0.###}, {2:0.###})", X, Y, Z);
}

/* An axis-aligned box: its two corners and its size along each axis. */
internal readonly struct Box
{
  public readonly V3 Min, Max;

  public Box(V3 min, V3 max) { Min = min; Max = max; }

  public double Size(int axis) => Max[axis] - Min[axis];
}

/* A model's own frame: three axes and the extent of its corners along
   each of them. */
internal sealed class ModelFrame
{
  /// <summary>
  /// Below this size an axis counts as flat, and Fraction puts every point at its middle.
  /// </summary>
  private const double Tiny = 1e-6;

  public readonly V3[] Axes = new V3[3];
  public readonly double[] Min = new double[3];
  public readonly double[] Max = new double[3];

  public ModelFrame(V3[] meshAxes, double[] meshSizes, int headSign,
                    IEnumerable<V3> corners)
  {
    /* Main axis = longest mesh axis, turned the way headSign says; side
       axis = the next longest one. Exact ties go to the lower index. */
    var order = Enumerable.Range(0, 3)
      .OrderByDescending(i => meshSizes[i]).ThenBy(i => i).ToArray();
    // Lengths are taken from meshSizes; the normalized axes only supply the directions.
    var ax = meshAxes[order[0]].Normalized();
    var side = meshAxes[order[1]].Normalized();
    // The sign test uses the Z component when it is at least 0.1; otherwise it uses the largest
    // component, so a nearly horizontal axis still gets a sign.
    double part = Math.Abs(ax.Z) >= 0.1 ? ax.Z : ax.Largest();
    // Flip the main axis unless its sign already matches headSign.
    if ((part < 0.0) != (headSign < 0)) ax = -1.0 * ax;
    // The side axis is turned so its largest component is positive, which makes the frame the same
    // for either mesh orientation.
    if (side.Largest() < 0.0) side = -1.0 * side;
    Axes[0] = ax;
    Axes[1] = side;
    /* Third axis: sideways to both. */
    Axes[2] = V3.Cross(ax, side);

    // Start the extents inverted so the first corner sets both ends; with no corners, Size comes
    // out hugely negative.
    for (int k = 0; k < 3; k++)
    {
      Min[k] = double.MaxValue;
      Max[k] = double.MinValue;
    }
    /* The extent of the corners along each axis. */
    foreach (var p in corners)
      for (int k = 0; k < 3; k++)
      {
        // Projecting onto the axis assumes unit axes; a degenerate mesh axis left unnormalized
        // would scale these extents.
        double d = V3.Dot(p, Axes[k]);
        if (d < Min[k]) Min[k] = d;
        if (d > Max[k]) Max[k] = d;
      }
  }

  /* A frame built from an axis-aligned box and its eight corners. */
  public ModelFrame(Box box, int headSign)
    : this(new[] { V3.Axis(0, 1), V3.Axis(1, 1), V3.Axis(2, 1) },
           new[] { box.Size(0), box.Size(1), box.Size(2) }, headSign,
           Enumerable.Range(0, 8).Select(i => new V3(
             (i & 1) == 0 ? box.Min.X : box.Max.X,
             (i & 2) == 0 ? box.Min.Y : box.Max.Y,
             (i & 4) == 0 ? box.Min.Z : box.Max.Z))) { }

  /// <summary>
  /// Max minus Min along frame axis k.
  /// </summary>
  public double Size(int k) => Max[k] - Min[k];

  /* The frame's k-th axis. */
  public V3 Unit(int k) => Axes[k];

  /* Where a point falls along that axis, from the low end (0) to the high
     end (1). */
  public double Fraction(V3 p, int k)
  {
    // A flat axis maps every point to 0.5, its middle, instead of dividing by zero.
    double size = Size(k);
    return size < Tiny ? 0.5 : (V3.Dot(p, Axes[k]) - Min[k]) / size;
  }

  /* The inverse: the coordinate at a fraction along axis k. */
  public double Coordinate(int k, double fraction)
    => Min[k] + fraction * Size(k);
}

/* Everything needed to fit one look onto a weapon. */
internal sealed class Fit
{
  /* Bounds for the calculated stretching (the per-donor "stretch" multiplies
     on top and can exceed them). */
  public const double MinLengthStretch = 0.25, MaxLengthStretch = 4.0;
  /// <summary>
  /// Cross-axis stretch is bounded more tightly than length stretch, e.g. a 3x wider target is held
  /// to 2x.
  /// </summary>
  public const double MinSideStretch = 0.5, MaxSideStretch = 2.0;

  /* Effect rates don't depend on direction: they follow the length ratio,
     clamped. */
  public const double MinRate = 0.5, MaxRate = 2.0;

  /* How far an aim may lean off the target's axis before it counts as
     leaning (degrees). */
  public const double LeanDegrees = 1.0;

  /* The two frames, and where along each one's main axis the mapped part
     starts (as fractions). */
  public readonly ModelFrame Donor, Target;
  /// <summary>
  /// Fractions in [0, 1) along each main axis where the mapped part begins; 1 or more gives an
  /// empty mapped part.
  /// </summary>
  private readonly double m_donorStart, m_targetStart;

  /// <summary>
  /// Per-axis stretch: index 0 along the main axis, 1 and 2 across it.
  /// </summary>
  private readonly double[] m_stretch = new double[3];
  /// <summary>
  /// Only indices 0 and 1 are ever set; the third axis is never shifted.
  /// </summary>
  private readonly double[] m_shift = new double[3];

  /* Emission rate factors for this pair of frames. */
  public readonly double RateFactor, TraceRateFactor;

  /// <summary>
  /// A null fix means stretch 1 and no shift.
  /// </summary>
  public Fit(ModelFrame donor, ModelFrame target,
             double donorStart, double targetStart, Fix fix)
  {
    Donor = donor;
    Target = target;
    m_donorStart = donorStart;
    m_targetStart = targetStart;

    // The fix stretch multiplies after clamping, so stretch 1.5 on a clamped 4.0 gives 6.0.
    double tune = fix?.Stretch ?? 1.0;
    /* Along the main axis the stretch follows the business-end ratio;
       across it, the ratio of the frames' sizes. Both are clamped, then
       tuned by the fix. */
    double business = BusinessEndRatio();
    // E.g. a donor part of 1.0 over a target part of 1.6 gives a length stretch of 1.6.
    m_stretch[0] = Clamp(business, MinLengthStretch, MaxLengthStretch) * tune;
    for (int k = 1; k < 3; k++)
      m_stretch[k] = Clamp(Ratio(k), MinSideStretch, MaxSideStretch) * tune;
    // The rate uses the unclamped business ratio and the same 0.5 to 2 bounds, and the fix does
    // not tune it.
    RateFactor = Clamp(business, MinRate, MaxRate);
    /* The trace rate follows how the target's length compares with the
       donor's mapped part. */
    double donorCovered = (1 - donorStart) * donor.Size(0);
    // E.g. a donor with start 0.25 and length 2 covers 1.5; a target of length 2.4 gives a trace
    // factor of 1.6.
    TraceRateFactor = donorCovered < 1e-6 ? 1
                    : Clamp(target.Size(0) / donorCovered, MinRate, MaxRate);

    /* The fix may slide the mapped points along and across the main axis. */
    m_shift[0] = fix?.Along ?? 0;
    // Shifts are fractions of the target's axis size, added after mapping.
    m_shift[1] = fix?.Across ?? 0;
  }

  /* How much the donor's axis k has to be stretched to cover the
     target's. */
  private double Ratio(int k)
  {
    // A flat donor axis leaves that axis unstretched (ratio 1).
    double size = Donor.Size(k);
    return size < 1e-6 ? 1.0 : Target.Size(k) / size;
  }

  /* How much the donor's mapped part (from m_donorStart to its end) has to
     be stretched to cover the target's (from m_targetStart to its end). */
  private double BusinessEndRatio()
  {
    // E.g. a donor start of 0.2 on length 1.0 covers 0.8; a target start of 0.5 on length 2.0
    // covers 1.0, giving a ratio of 1.25.
    double covered = (1 - m_donorStart) * Donor.Size(0);
    return covered < 1e-6 ? 1.0
         : (1 - m_targetStart) * Target.Size(0) / covered;
  }

  /* Maps a fraction along the donor's main axis onto the target's: the part
     below the donor's start is scaled onto the part below the target's
     start, the rest onto the rest. */
  private double MapLength(double f)
  {
    // Piecewise linear: e.g. donor start 0.2 and target start 0.4 map f 0.1 to 0.2, and f 0.6 to
    // 0.4 + 0.4 * 0.6 / 0.8 = 0.7.
    if (f < m_donorStart && m_donorStart > 1e-6)
      return f * m_targetStart / m_donorStart;
    // With nothing left past the start, the fraction passes through unmapped.
    double rest = 1 - m_donorStart;
    return rest < 1e-6 ? f
         : m_targetStart + (f - m_donorStart) * (1 - m_targetStart) / rest;
  }

  /// <summary>
  /// Assumes min &lt;= max; NaN passes through unchanged.
  /// </summary>
  private static double Clamp(double v, double min, double max)
    => v < min ? min : v > max ? max : v;

  /* How far an emitter's particles can travel along the axis in their
     lifetime: the start speed when fired along the axis, the velocity
     along it and the radial spread. */
  public static double Drift(bool firedAlongAxis, double startSpeed,
                             double velocityAlongAxis, double radial,
                             double lifetime)
    => Math.Max(0, (firedAlongAxis ? Math.Abs(startSpeed) : 0)
                 + Math.Abs(velocityAlongAxis) + radial) * lifetime;

  /* Fractions along a range of the given length where rings go: evenly
     from `from` to `to`, about `spacing` apart, with the top pulled in by
     the drift (a single ring sits in the middle). */
  public static List<double> RingFractions(double length,
    double drift = 0, double spacing = 0.4, double from = 0.08, double to = 0.95)
  {
    // leave room for the drift at the top
    if (length > 1e-6)
      to = Math.Min(to, 1 - drift / length);
    // When the drift eats the whole range, the range collapses to `from`, leaving one ring.
    if (to < from)
      to = from;
    // E.g. a length of 2 from 0.08 to 0.95 with spacing 0.4: round(4.35) + 1 = 5 rings.
    int count = Math.Max(1, (int)Math.Round((to - from) * length / spacing) + 1);
    var fractions = new List<double>();
    // A single ring would divide by count - 1 = 0 in the loop, so it is placed at the midpoint
    // instead.
    if (count == 1)
    {
      fractions.Add((from + to) / 2);
      return fractions;
    }
    // Evenly spaced, with both ends included.
    for (int i = 0; i < count; i++)
      fractions.Add(from + i * (to - from) / (count - 1));
    return fractions;
  }

  /* Whether an aim direction deviates from the target's own direction by
     more than LeanDegrees. */
  public bool Leans(V3 aim)
  {
    // A zero aim has no direction and never counts as leaning.
    double len = aim.Length;
    if (len < 1e-9)
      return false;
    /* aim.normalized . the target's axis is the cosine of the deviation. */
    double cos = Math.Min(1.0, Math.Abs(V3.Dot(aim, Target.Unit(0)) / len));
    // cos(1 degree) is about 0.99985, so only a deviation over 1 degree leans.
    return cos < Math.Cos(LeanDegrees * Math.PI / 180);
  }

  /// <summary>
  /// The output is a sum of target axes only, so parts of p outside the donor's frame are lost.
  /// </summary>
  public V3 Point(V3 p)
  {
    /* Maps a point from the donor's frame into the target's, axis by axis
       (the main axis through MapLength), shifted by the fix. */
    var q = new V3(0, 0, 0);
    // Unclamped fractions extrapolate beyond the target's ends.
    for (int k = 0; k < 3; k++)
    {
      double fraction = Donor.Fraction(p, k);
      if (k == 0) fraction = MapLength(fraction);
      // The shift is added after the length mapping, so Along moves points in target fractions.
      q += Target.Coordinate(k, fraction + m_shift[k]) * Target.Unit(k);
    }
    return q;
  }

  /* A direction just changes frames: what was measured along the donor's
     axes is measured along the target's axes now. */
  public V3 Rotate(V3 d)
  {
    // Ignores stretch; with orthonormal frames the length is kept.
    var r = new V3(0, 0, 0);
    for (int k = 0; k < 3; k++)
      r += V3.Dot(d, Donor.Unit(k)) * Target.Unit(k);
    return r;
  }

  /// <summary>
  /// The factor by which direction d lengthens under the per-axis stretch; 1 for a zero vector.
  /// </summary>
  public double EmitterStretch(V3 d)
  {
    double len = d.Length;
    if (len < 1e-9)
      return 1.0;
    /* How much the direction grows under the per-axis stretch. */
    var s = new V3(0, 0, 0);
    for (int k = 0; k < 3; k++)
      s += V3.Dot(d, Donor.Unit(k)) * m_stretch[k] * Target.Unit(k);
    // E.g. d along the main axis with a length stretch of 2 returns 2.
    return s.Length / len;
  }
}
