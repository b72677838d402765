using System;
using System.Collections.Generic;
using UnityEngine;

namespace DeepNorthStaffVisuals
{
  // What the game offers: the weapons that can take a look, the donors of the effects, and
  // the frames of their models, read from the game's prefabs and cached.
  internal static class EffectKit
  {
    // name of the object that holds a weapon's copied effects
    public const string Container = "DeepNorthStaffVisuals_look";

    // children never read as a weapon's own effects, mesh or donor parts
    private static readonly HashSet<string> s_skip =
        new HashSet<string> { "UpgraderGlow", "equiped", Container };

    private static readonly Dictionary<string, Kind> s_kinds = new Dictionary<string, Kind>();
    private static readonly Dictionary<string, Donor> s_donors = new Dictionary<string, Donor>();
    private static readonly Dictionary<string, bool> s_available = new Dictionary<string, bool>();

    // forgets everything read from the prefabs
    public static void Clear()
    {
      // Cached values depend on the prefabs, so they must be cleared whenever the ObjectDB
      // changes.
      s_kinds.Clear(); s_donors.Clear(); s_available.Clear();
    }

    public static Kind LookKind(GameObject prefab)
    {
      if (prefab == null) return Kind.None;
      // The cache is keyed by prefab name. A null kind is cached too, so rejected prefabs are
      // checked only once.
      if (s_kinds.TryGetValue(prefab.name, out var cached)) return cached;
      var kind = ReadLookKind(prefab);
      s_kinds[prefab.name] = kind;
      return kind;
    }

    // A weapon can take a look when it is allowed, has a kind, holds its model under "attach"
    // without effects of its own, and that model has a measurable mesh.
    private static Kind ReadLookKind(GameObject prefab)
    {
      var drop = prefab.GetComponent<ItemDrop>();
      if (drop == null || !WeaponKinds.CanTakeLook(prefab.name)) return Kind.None;
      var shared = drop.m_itemData.m_shared;
      var kind = WeaponKinds.KindOf(shared.m_itemType, shared.m_skillType, prefab.name);
      if (kind == Kind.None) return Kind.None;
      var top = HeldModel(prefab.transform);
      // Only a model under "attach" qualifies. One under "attach_skin" is found but rejected.
      if (top == null || top.name != "attach") return Kind.None;
      if (HasOwnEffects(top)) return Kind.None;
      if (!ModelFrameOf(top, kind, out _, out _)) return Kind.None;
      return kind;
    }

    private static Transform HeldModel(Transform prefab)
    {
      foreach (Transform child in prefab)
        if (child.name == "attach" || child.name == "attach_skin") return child;
      return null;
    }

    // whether the hierarchy, outside the skipped children, holds a particle system or light
    private static bool HasOwnEffects(Transform t)
    {
      // The weapon's own effects would clash with copied ones, so such weapons are left out.
      if (t.GetComponent<ParticleSystem>() != null || t.GetComponent<Light>() != null)
        return true;
      foreach (Transform child in t)
        if (!s_skip.Contains(child.name) && HasOwnEffects(child)) return true;
      return false;
    }

    // A model's frame: its dominant mesh's axes and spans and the corners of all its meshes'
    // bounds. main is the dominant mesh; false when the model has no mesh to measure.
    public static bool ModelFrameOf(
        Transform model, Kind kind, out ModelFrame frame, out MeshFilter main)
    {
      frame = null;
      main = null;
      var points = new List<V3>();
      V3[] columns = null;
      double[] lengths = null;
      double measure = -1.0;
      var worldToModel = model.worldToLocalMatrix;
      foreach (var filter in model.GetComponentsInChildren<MeshFilter>(true))
      {
        if (filter.sharedMesh == null || IsSkipped(filter.transform, model)) continue;
        var toModel = worldToModel * filter.transform.localToWorldMatrix;
        var bounds = filter.sharedMesh.bounds;
        // The corner bits 1, 2 and 4 choose -/+ extents on x, y and z. Corner 5, for example, is
        // (+x, -y, +z).
        for (var corner = 0; corner < 8; corner++)
        {
          var position = bounds.center + Vector3.Scale(bounds.extents, new Vector3(
              (corner & 1) == 0 ? -1 : 1, (corner & 2) == 0 ? -1 : 1, (corner & 4) == 0 ? -1 : 1));
          var point = toModel.MultiplyPoint3x4(position);
          points.Add(new V3(point.x, point.y, point.z));
        }
        // the mesh's own axes, stretch included, seen from the model
        var axes = new V3[3];
        var spans = new double[3];
        for (var axis = 0; axis < 3; axis++)
        {
          var column = (Vector3)toModel.GetColumn(axis);
          axes[axis] = new V3(column.x, column.y, column.z);
          // The span is the bounds' full length on that axis times the transform's stretch.
          // Extents of 0.5 under a scale of 3 give a span of 3.
          spans[axis] = 2f * bounds.extents[axis] * column.magnitude;
        }
        var dominance = Math.Max(spans[0], Math.Max(spans[1], spans[2]));
        // The mesh with the longest single span becomes main, and its axes set the frame. The
        // corners still come from every mesh.
        if (dominance > measure) { measure = dominance; columns = axes; lengths = spans; main = filter; }
      }
      if (columns == null) return false;
      frame = new ModelFrame(columns, lengths, WeaponKinds.HeadSign(kind), points);
      return true;
    }

    // Whether particles can be emitted from the mesh: it is readable, or an UpgraderGlow
    // emitter of the model already uses it.
    public static bool CanEmitFrom(Transform model, MeshFilter main)
    {
      // Non-readable meshes cannot feed mesh emission unless the game already uses them that way.
      var mesh = main != null ? main.sharedMesh : null;
      if (mesh == null) return false;
      if (mesh.isReadable) return true;
      var glow = model.Find("UpgraderGlow");
      if (glow == null) return false;
      foreach (var fx in glow.GetComponentsInChildren<ParticleSystem>(true))
        if (fx.shape.mesh == mesh) return true;
      return false;
    }

    private static bool IsSkipped(Transform t, Transform model)
    {
      while (t != null && t != model) { if (s_skip.Contains(t.name)) return true; t = t.parent; }
      return false;
    }

    // Donor candidates in preference order; the first that exists and measures wins.
    public static Donor DonorFor(string look, Kind kind)
    {
      foreach (var weapon in Looks.DonorsFor(look, kind))
      {
        var donor = GetDonor(weapon);
        if (donor != null) return donor;
      }
      return null;
    }

    // a look without any donor weapon is logged once and left out of the cycle
    public static bool IsAvailable(string look)
    {
      if (s_available.TryGetValue(look, out var available)) return available;
      // Kind.None asks for the candidates of every kind, so a look is available when any weapon
      // kind has a donor.
      available = DonorFor(look, Kind.None) != null;
      if (!available)
        Plugin.WarnOnce("look:" + look,
            "The look " + look + " has no donor weapon in this game version: skipped");
      s_available[look] = available;
      return available;
    }

    private static Donor GetDonor(string name)
    {
      if (s_donors.TryGetValue(name, out var donor)) return donor;
      donor = ReadDonor(name);
      if (donor == null)
        Plugin.WarnOnce("donor:" + name,
            "Donor weapon " + name + " or its effects weren't found (a game update?): skipped");
      // Null is cached as well, so a missing donor is read and warned about only once.
      s_donors[name] = donor;
      return donor;
    }

    private static Donor ReadDonor(string name)
    {
      var prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
      var drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
      var model = prefab != null ? prefab.transform.Find("attach") : null;
      if (drop == null || model == null) return null;
      var shared = drop.m_itemData.m_shared;
      var kind = WeaponKinds.KindOf(shared.m_itemType, shared.m_skillType, name);
      // measured like the weapons themselves
      if (!ModelFrameOf(model, kind, out var frame, out var main)) return null;
      var parts = new List<Transform>();
      FindParts(model, parts);
      if (parts.Count == 0) return null;
      return new Donor { Name = name, Kind = kind, Model = model, Frame = frame, Parts = parts };
    }

    // The effect parts of a hierarchy: children holding particle systems or lights but no
    // meshes; children that also hold meshes are searched further.
    private static void FindParts(Transform t, List<Transform> parts)
    {
      foreach (Transform child in t)
      {
        if (s_skip.Contains(child.name)) continue;
        // Lights count as parts, as well as particle systems.
        var any = child.GetComponentsInChildren<ParticleSystem>(true).Length
            + child.GetComponentsInChildren<Light>(true).Length;
        if (any == 0) continue;
        // Effects that share a subtree with a mesh are searched deeper, so the donor's own
        // geometry is never copied.
        if (child.GetComponentsInChildren<MeshFilter>(true).Length != 0) FindParts(child, parts);
        else parts.Add(child);
      }
    }

    internal sealed class Donor
    {
      public string Name;
      public Kind Kind;
      public Transform Model;
      public ModelFrame Frame;
      public List<Transform> Parts;
    }
  }
}
