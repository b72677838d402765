using System.Collections.Generic;
using UnityEngine;

namespace DeepNorthStaffVisuals
{
  // Builds the look: clones a donor's effects onto this weapon, re-anchored, scaled and re-aimed
  // as the fit says.
  internal static class Copier
  {
    // surface: the weapon's mesh renderer to emit from (or null); emitters that follow the
    // weapon are moved onto it, the others are stretched to the weapon's proportions.
    public static void Copy(Transform part, Transform donorModel, Transform container, Fit fit,
        MeshRenderer surface, double rateBoost, double ringRate, double ringLife)
    {
      // The copy keeps its local transform under the container here; its position and rotation are
      // set again below, part by part.
      var copy = Object.Instantiate(part.gameObject, container, false).transform;

      var toDonor = donorModel.worldToLocalMatrix;
      var fromDonor = Quaternion.Inverse(donorModel.rotation);
      // the donor's forward and up axes, turned as the fit rotates them
      var weaponAim = Quaternion.LookRotation(
          ToUnity(fit.Rotate(new V3(0, 0, 1))), ToUnity(fit.Rotate(new V3(0, 1, 0))));
      // This is the part's transform in the donor model's frame. The length of each column is the
      // part's scale on that axis, so a part scaled (2,1,1) under the donor gets a local scale of
      // (2,1,1).
      var relative = toDonor * part.localToWorldMatrix;
      copy.localScale = new Vector3(relative.GetColumn(0).magnitude,
          relative.GetColumn(1).magnitude, relative.GetColumn(2).magnitude);

      var donorParts = part.GetComponentsInChildren<Transform>(true);
      var copyParts = copy.GetComponentsInChildren<Transform>(true);
      // This relies on the clone listing its transforms in the same order as the donor part. The
      // bound on both lengths stops an index from running past either array.
      for (var i = 0; i < donorParts.Length && i < copyParts.Length; i++)
      {
        // Each position is taken into the donor model's frame, mapped through the fit into the
        // weapon's frame, and then placed in the world through the container.
        var donorPoint = toDonor.MultiplyPoint3x4(donorParts[i].position);
        copyParts[i].position = container.TransformPoint(
            ToUnity(fit.Point(new V3(donorPoint.x, donorPoint.y, donorPoint.z))));
        // The donor rotation has the donor model's rotation removed, then it is turned by the
        // fitted aim and by the container. A part that lines up with the donor's forward axis ends
        // up along the fitted forward axis.
        copyParts[i].rotation = container.rotation * weaponAim * (fromDonor * donorParts[i].rotation);
      }

      // Emitters that follow the weapon emit from its surface, the others are stretched.
      // Emitters that spread along the weapon keep the donor's rate, scaled by ringRate, live
      // ringLife times as long and are then laid out as rings; all others get rateBoost.
      var rings = new List<ParticleSystem>();
      var donorFx = part.GetComponentsInChildren<ParticleSystem>(true);
      var copyFx = copy.GetComponentsInChildren<ParticleSystem>(true);
      // Particle systems are paired by index, in the same order as the transforms.
      for (var i = 0; i < donorFx.Length && i < copyFx.Length; i++)
      {
        var name = donorFx[i].gameObject.name;
        if (surface != null && Looks.FollowsWeapon(name)) Trace(copyFx[i], surface, fit);
        else Stretch(copyFx[i], fromDonor * donorFx[i].transform.rotation, fit);
        var emission = copyFx[i].emission;
        if (Looks.SpreadsAlongWeapon(name))
        {
          // Spread emitters go back to the donor's own rate, because Trace or Stretch has just
          // changed it. Only ringRate applies to them, never rateBoost.
          emission.rateOverTimeMultiplier = donorFx[i].emission.rateOverTimeMultiplier;
          Scale(copyFx[i], ringRate);
          var main = copyFx[i].main;
          main.startLifetime = Times(main.startLifetime, ringLife);
          rings.Add(copyFx[i]);
        }
        else emission.rateOverTimeMultiplier *= (float)rateBoost;
      }
      // Rings are laid out after the loop. Spread clones the ring, and cloning during the loop
      // would put new systems out of step with the paired arrays.
      foreach (var ring in rings) Spread(ring, container, fit);
    }

    // Places one copy of the ring at each fraction along the weapon's length; a leaning cone
    // gets a second copy turned half way round the length axis, each at half the rate.
    private static void Spread(ParticleSystem ring, Transform container, Fit fit)
    {
      var copyT = ring.transform;
      // Axis 0 of the target frame is taken as the weapon's length.
      var along = fit.Target.Unit(0).ToUnity();
      var anchor = container.InverseTransformPoint(copyT.position);
      var measure = fit.Target.Size(0);
      // This is where the emitter already sits, as a fraction of the length. Offsets below are
      // measured from it, so the original copy moves by (fraction - at) * measure.
      var at = fit.Target.Fraction(anchor.FromUnity(), 0);
      var spun = copyT.rotation;
      var tilted = Leans(ring, container, fit);
      // Halving the rate before any clone is made means both copies of a leaning ring inherit the
      // half rate, so the pair emits about as much as one ring would.
      if (tilted) Scale(ring, 0.5);
      var turned = Quaternion.AngleAxis(180f, container.TransformDirection(along)) * spun;
      // The first fraction reuses the original emitter, and each later fraction gets a clone. If
      // the list is empty, the ring stays where Copy put it.
      var fractions = Fit.RingFractions(measure, Drift(ring), 0.4, 0.08, 0.95);
      for (var i = 0; i < fractions.Count; i++)
      {
        var place = container.TransformPoint(anchor + along * (float)((fractions[i] - at) * measure));
        Place(i == 0 ? copyT : Object.Instantiate(copyT.gameObject, copyT.parent, false).transform,
            place, spun);
        // Clones come from copyT after it has been moved, and Place then sets their position and
        // rotation again, so the order of these steps does not matter.
        if (tilted) Place(Object.Instantiate(copyT.gameObject, copyT.parent, false).transform, place, turned);
      }
    }

    private static void Place(Transform copy, Vector3 position, Quaternion rotation)
    {
      copy.position = position;
      copy.rotation = rotation;
    }

    // only a cone leans: its emission axis, seen from the container, is judged by the fit
    private static bool Leans(ParticleSystem ring, Transform container, Fit fit) =>
        IsCone(ring) && fit.Leans(container.InverseTransformDirection(ring.transform.rotation
            * Quaternion.Euler(ring.shape.rotation) * Vector3.forward).FromUnity());

    /// <summary>
    /// Bursts are scaled through their probability, not their count. Because of this a factor above
    /// 1 may go past the burst's probability range.
    /// </summary>
    private static void Scale(ParticleSystem system, double factor)
    {
      var emission = system.emission;
      emission.rateOverTimeMultiplier *= (float)factor;
      for (var b = 0; b < emission.burstCount; b++)
      {
        var burst = emission.GetBurst(b);
        burst.probability *= (float)factor;
        emission.SetBurst(b, burst);
      }
    }

    private static bool IsCone(ParticleSystem system)
    {
      var type = system.shape.shapeType;
      return type == ParticleSystemShapeType.Cone || type == ParticleSystemShapeType.ConeVolume;
    }

    /// <summary>
    /// This is the ring's average travel. It uses the mean start speed, the z and radial velocities
    /// only while velocity over lifetime is enabled, and the mean lifetime.
    /// </summary>
    private static double Drift(ParticleSystem ring)
    {
      var motion = ring.velocityOverLifetime;
      return Fit.Drift(IsCone(ring), Mean(ring.main.startSpeed),
          motion.enabled ? Mean(motion.z) : 0, motion.enabled ? Mean(motion.radial) : 0,
          Mean(ring.main.startLifetime));
    }

    private static ParticleSystem.MinMaxCurve Times(ParticleSystem.MinMaxCurve curve, double factor)
    {
      var multiplier = (float)factor;
      switch (curve.mode)
      {
        case ParticleSystemCurveMode.Constant: curve.constant *= multiplier; break;
        case ParticleSystemCurveMode.TwoConstants:
          curve.constantMin *= multiplier; curve.constantMax *= multiplier; break;
        // Curve modes are scaled through the overall multiplier, so the shape of the curve stays
        // the same.
        default: curve.curveMultiplier *= multiplier; break;
      }
      return curve;
    }

    private static float Mean(ParticleSystem.MinMaxCurve curve)
    {
      switch (curve.mode)
      {
        case ParticleSystemCurveMode.Constant: return curve.constant;
        case ParticleSystemCurveMode.TwoConstants: return (curve.constantMin + curve.constantMax) / 2;
        // For curves, the multiplier stands in for the mean. The curve's own shape is left out.
        default: return curve.curveMultiplier;
      }
    }

    // Follow effects: emit from the weapon's own mesh renderer, in world space.
    private static void Trace(ParticleSystem system, MeshRenderer surface, Fit fit)
    {
      var shape = system.shape;
      // Shape position, rotation and scale are reset, because they were set for the donor's
      // emitter and would throw the mesh emission off.
      shape.shapeType = ParticleSystemShapeType.MeshRenderer;
      shape.meshRenderer = surface;
      shape.meshShapeType = ParticleSystemMeshShapeType.Edge;
      shape.useMeshColors = false;
      shape.position = Vector3.zero;
      shape.rotation = Vector3.zero;
      shape.scale = Vector3.one;
      var emission = system.emission;
      emission.rateOverTimeMultiplier *= (float)fit.TraceRateFactor;
      var main = system.main;
      // World space makes particles stay behind as the weapon moves, instead of being carried
      // along with it.
      main.simulationSpace = ParticleSystemSimulationSpace.World;
    }

    // the shape's scale follows its effective rotation, its offset the emitter's own rotation
    private static void Stretch(ParticleSystem system, Quaternion donorRotation, Fit fit)
    {
      var shape = system.shape;
      // The scale is applied after the shape's own rotation, so each scale axis is stretched as
      // much as the fit stretches the direction it points in.
      var turned = donorRotation * Quaternion.Euler(shape.rotation);
      shape.scale = Vector3.Scale(shape.scale, Along(turned, fit));
      shape.position = Vector3.Scale(shape.position, Along(donorRotation, fit));
      var emission = system.emission;
      emission.rateOverTimeMultiplier *= (float)fit.RateFactor;
    }

    private static Vector3 Along(Quaternion rotation, Fit fit) =>
        new Vector3((float)fit.EmitterStretch((rotation * Vector3.right).FromUnity()),
            (float)fit.EmitterStretch((rotation * Vector3.up).FromUnity()),
            (float)fit.EmitterStretch((rotation * Vector3.forward).FromUnity()));

    private static Vector3 ToUnity(this V3 v) => new Vector3((float)v.X, (float)v.Y, (float)v.Z);
    private static V3 FromUnity(this Vector3 v) => new V3(v.x, v.y, v.z);
  }
}
