/*
 * Checks, through small worked cases, how Fit carries points, stretches and rates from one
 * ModelFrame to another, and how a ModelFrame picks, signs and measures its axes. Most cases build
 * their frames with Rod or Frame, compare results to six decimals, and have numbers small enough
 * to trace by hand.
 */
using System;
using DeepNorthStaffVisuals;
using Xunit;

public class DonorTests
{
  private static V3 V(double x, double y, double z) => new V3(x, y, z);

  // a rod along y from 0 to its length, 0.1 thick
  private static ModelFrame Rod(double length) => new ModelFrame(new Box(V(-0.05, 0, -0.05), V(0.05, length, 0.05)), 1);

  /// <summary>
  /// xUnit's precision argument rounds both values to six decimal places before comparing, so float
  /// noise in each component is ignored.
  /// </summary>
  private static void Near(V3 expected, V3 actual)
  {
    Assert.Equal(expected.X, actual.X, 6);
    Assert.Equal(expected.Y, actual.Y, 6);
    Assert.Equal(expected.Z, actual.Z, 6);
  }

  /// <summary>
  /// The second axis has the largest size, 3, so it is the one the tests expect as Unit(0); the
  /// other two tie at 1.
  /// </summary>
  private static ModelFrame Frame(V3 main, int headSign) =>
      new ModelFrame(new[] { V(1, 0, 0), main, V(0, 0, -1) }, new[] { 1.0, 3.0, 1.0 }, headSign, new[] { V(0, 0, 0) });

  [Fact]
  public void FrameTakesMainAndSideAxesAndTurnsTheHead()
  {
    var frame = Frame(V(0, 1, 0), 1);
    Near(V(0, 1, 0), frame.Unit(0));
    // ties go to the lower index; the side axis turns to its largest component positive
    Near(V(1, 0, 0), frame.Unit(1));
    Near(V(0, 0, -1), frame.Unit(2));
    // A head sign of -1 turns the same main axis to point down.
    Assert.Equal(-1, Frame(V(0, 1, 0), -1).Unit(0).Y, 6);
    // A main axis given pointing down still comes out up with head sign 1, so the given
    // direction's sign does not carry through.
    Near(V(0, 1, 0), Frame(V(0, -1, 0), 1).Unit(0));
    // the z component sets the sign once it is 0.1 or more, whatever the largest says
    Assert.True(Frame(V(0, 1, -0.2), 1).Unit(0).Z > 0);
    // At -0.05 the z part is under the 0.1 threshold, so y, the largest part, decides and stays
    // positive.
    Assert.True(Frame(V(0, 1, -0.05), 1).Unit(0).Y > 0);
    var sideDown = new ModelFrame(new[] { V(-1, 0, 0), V(0, 1, 0), V(0, 0, 1) }, new[] { 2.0, 3.0, 1.0 }, 1, new[] { V(0, 0, 0) });
    // Here the side axis is the one sized 2, given as -x, and it comes out as +x.
    Near(V(1, 0, 0), sideDown.Unit(1));
  }

  [Fact]
  public void FractionsRunAlongAnAxisAndSitMidwayOnAFlatOne()
  {
    var frame = Rod(2);
    Assert.Equal(2, frame.Size(0), 6);
    // On the 2-long rod, y 0.5 is 0.5 / 2 = 0.25 of the length, and fraction 0.75 maps back to y
    // 1.5.
    Assert.Equal(0.25, frame.Fraction(V(0, 0.5, 0), 0), 6);
    Assert.Equal(1.5, frame.Coordinate(0, 0.75), 6);
    var flat = new ModelFrame(new Box(V(0, 0, 0), V(0.2, 2, 0)), 1);
    // The flat box has no depth on z, so any z, here 7, gives the middle, 0.5.
    Assert.Equal(0.5, flat.Fraction(V(0, 1, 7), 2));
  }

  [Fact]
  public void StretchIsClampedAndTheFixGoesOnTop()
  {
    // Along y the ratio of lengths is 2 / 1 = 2; a ratio of 10 is held to 4, and one of 0.1 is
    // raised to 0.25.
    Assert.Equal(2, new Fit(Rod(1), Rod(2), 0, 0, null).EmitterStretch(V(0, 1, 0)), 6);
    Assert.Equal(4, new Fit(Rod(1), Rod(10), 0, 0, null).EmitterStretch(V(0, 1, 0)), 6);
    Assert.Equal(0.25, new Fit(Rod(1), Rod(0.1), 0, 0, null).EmitterStretch(V(0, 3, 0)), 6);
    // 4 times 1.5 gives 6, so the fix multiplies the already clamped stretch.
    Assert.Equal(6, new Fit(Rod(1), Rod(10), 0, 0, new Fix { Stretch = 1.5 }).EmitterStretch(V(0, 1, 0)), 6);
    // across the length: the ratio of the frames' widths, held to 0.5 to 2
    var wide = new ModelFrame(new Box(V(-0.15, 0, -0.05), V(0.15, 1, 0.05)), 1);
    // The wide box is 0.3 across against the rod's 0.1, a ratio of 3 held to 2.
    Assert.Equal(2, new Fit(Rod(1), wide, 0, 0, null).EmitterStretch(V(1, 0, 0)), 6);
    Assert.Equal(1, new Fit(Rod(1), Rod(2), 0, 0, null).EmitterStretch(V(0, 0, 0)));
  }

  [Fact]
  public void LengthMapsBelowAndAboveTheStarts()
  {
    // Read as fractions, the starts sit at y 0.2 on the source and y 0.8 on the target: 0.1 is
    // halfway to the source start and maps to 0.4, and 0.6 is halfway from start to top, giving
    // 0.8 + 0.5 × 1.2 = 1.4.
    var fit = new Fit(Rod(1), Rod(2), 0.2, 0.4, null);
    Near(V(0, 0.4, 0), fit.Point(V(0, 0.1, 0)));
    Near(V(0, 1.4, 0), fit.Point(V(0, 0.6, 0)));
    Near(V(0.05, 2, 0), fit.Point(V(0.05, 1, 0)));
    // the fix shifts after the mapping, in fractions of the target
    Near(V(0, 1.6, 0), new Fit(Rod(1), Rod(2), 0.2, 0.4, new Fix { Along = 0.1 }).Point(V(0, 0.6, 0)));
  }

  [Fact]
  public void RingsSpreadEvenlyLeavingRoomForTheDrift()
  {
    // From 0.08 to 0.95 is 0.87, split into four steps of 0.2175; a length of 0.1 leaves one ring
    // at the midpoint, 0.515.
    Assert.Equal(new[] { 0.08, 0.2975, 0.515, 0.7325, 0.95 }, Fit.RingFractions(2).ConvertAll(f => Math.Round(f, 6)));
    Assert.Equal(new[] { 0.515 }, Fit.RingFractions(0.1).ConvertAll(f => Math.Round(f, 6)));
    // A second argument of 1 ends the rings at 0.5 in steps of 0.21, and 5 leaves only the first
    // ring.
    Assert.Equal(new[] { 0.08, 0.29, 0.5 }, Fit.RingFractions(2, 1).ConvertAll(f => Math.Round(f, 6)));
    Assert.Equal(new[] { 0.08 }, Fit.RingFractions(2, 5));
    Assert.Equal(1.0, Fit.Drift(true, -0.3, 0.5, 0.2, 1), 6);
    Assert.Equal(0.7, Fit.Drift(false, 0.3, -0.5, 0.2, 1), 6);
  }

  [Fact]
  public void AnAimLeansPastOneDegree()
  {
    var fit = new Fit(Rod(1), Rod(2), 0, 0, null);
    // A unit vector tilted the given number of degrees from straight down toward +x.
    V3 Aim(double degrees) => V(Math.Sin(degrees * Math.PI / 180), -Math.Cos(degrees * Math.PI / 180), 0);
    Assert.False(fit.Leans(Aim(0.9)));
    Assert.True(fit.Leans(Aim(1.1)));
    Assert.False(fit.Leans(V(0, 0, 0)));
  }

  [Fact]
  public void TraceRateFollowsTheCoveredLength()
  {
    // 2.4 over the 1.5 covered past a 0.25 start on the 2-long rod is 1.6; 10 / 1.5 is held to 2,
    // and a start of 1 covers nothing and gives 1.
    Assert.Equal(1.6, new Fit(Rod(2), Rod(2.4), 0.25, 0, null).TraceRateFactor, 6);
    Assert.Equal(2, new Fit(Rod(2), Rod(10), 0.25, 0, null).TraceRateFactor, 6);
    Assert.Equal(1, new Fit(Rod(2), Rod(10), 1, 0, null).TraceRateFactor, 6);
    // The lengths' ratio, 0.5 / 2, is 0.25, yet the factor comes out 0.5.
    Assert.Equal(0.5, new Fit(Rod(2), Rod(0.5), 0, 0, null).RateFactor, 6);
  }
}
