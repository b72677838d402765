namespace DeepNorthStaffVisuals;

using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

/* Item stands keep the look in their own ZDO; the shown item gets it
   whenever the stand refreshes what it shows. */
[HarmonyPatch]
internal static class StandPatches
{
  /// <summary>
  /// Game fields are private and read by name; a rename makes Prepare throw, and the class stays
  /// unpatched.
  /// </summary>
  private static AccessTools.FieldRef<ItemStand, GameObject> s_model;
  private static AccessTools.FieldRef<ItemStand, int> s_modelHash;
  private static AccessTools.FieldRef<ItemStand, ZNetView> s_nview;

  private static bool Prepare()
  {
    // Prepare returning true lets Harmony install the patches; a missing field throws before that.
    s_model = AccessTools.FieldRefAccess<ItemStand, GameObject>("m_visualItem");
    s_modelHash = AccessTools.FieldRefAccess<ItemStand, int>("m_visualHash");
    s_nview = AccessTools.FieldRefAccess<ItemStand, ZNetView>("m_nview");
    return true;
  }

  /* Forgets the cached looks. */
  internal static void Reset()
    => s_looks = new();

  /* Watches the stand after every refresh of what it holds. */
  [HarmonyPatch(typeof(ItemStand), "SetVisualItem")]
  [HarmonyPostfix]
  private static void SetVisualItem(ItemStand __instance) => Check(__instance);

  /* And after every visual update. */
  [HarmonyPatch(typeof(ItemStand), "UpdateVisual")]
  [HarmonyPostfix]
  private static void UpdateVisual(ItemStand __instance) => Check(__instance);

  private static void Check(ItemStand stand)
  {
    try
    {
      Wear(stand);
    }
    catch (System.Exception e)
    {
      Plugin.ErrorOnce("stand", "Couldn't show the look on an item stand " +
                       $"(the staff stays plain): {e}");
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private static void Wear(ItemStand stand)
  {
    // The object the stand currently displays; null when empty.
    var visual = s_model(stand);
    var nview = s_nview(stand);
    var zdo = nview != null ? nview.GetZDO() : null;
    // A null ObjectDB means item prefabs can't be resolved yet.
    if (visual == null || zdo == null || ObjectDB.instance == null)
      return;

    /* The shown item's prefab, by the hash the stand keeps. */
    var prefab = ObjectDB.instance.GetItemPrefab(s_modelHash(stand));
    // Only items with a look kind get one; other items on stands are left alone.
    if (EffectKit.LookKind(prefab) == Kind.None)
      return;

    /* A cached look, refreshed whenever the ZDO's data revision moves, so
       the note isn't read again on every hook. */
    var cached = s_looks.GetOrCreateValue(stand);
    // DataRevision changes on any ZDO write, so a new look note shows up on the next hook.
    if (!cached.Read || cached.Revision != zdo.DataRevision)
    {
      // -1 is passed through to NotesOf as it stands.
      cached.Look = Looks.FromNote(Dresser.NotesOf(zdo, -1));
      cached.Read = true;
      cached.Revision = zdo.DataRevision;
    }
    // Runs on every hook even with a cached look; Wear must be repeatable.
    Dresser.Wear(visual, prefab, cached.Look);
  }

  /// <summary>
  /// Per-stand cache; Read separates "never read" from revision 0.
  /// </summary>
  private sealed class StandLook
  {
    public bool Read;
    public uint Revision;
    public string Look;
  }

  /// <summary>
  /// Weakly keyed, so destroyed stands don't keep entries; Reset drops everything on a scene load.
  /// </summary>
  private static ConditionalWeakTable<ItemStand, StandLook> s_looks = new();
}
