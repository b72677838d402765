/*
 * A postfix on ItemDrop.Start reads the dropped item's look note and dresses the drop's "attach"
 * child with it. Items whose prefab has no look kind, or whose note gives Plain, are left alone.
 */
namespace DeepNorthStaffVisuals;

using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

/* A dropped staff keeps the look its item's note carries. */
[HarmonyPatch]
internal static class GroundPatches
{
  [HarmonyPatch(typeof(ItemDrop), "Start")]
  [HarmonyPostfix]
  private static void Start(ItemDrop __instance)
  {
    try
    {
      Wear(__instance);
    }
    catch (Exception e)
    {
      // ErrorOnce keys this on "ground", so only the first failure in a session is logged.
      Plugin.ErrorOnce("ground", "Couldn't show the look on a dropped staff " +
                       $"(it stays plain): {e}");
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private static void Wear(ItemDrop drop)
  {
    var item = drop.m_itemData;
    if (item == null || EffectKit.LookKind(item.m_dropPrefab) == Kind.None)
      return;
    var look = Looks.FromNote(item.m_customData);
    if (look == Looks.Plain)
      return;

    /* The look goes on the drop's "attach" child. */
    var attach = drop.transform.Find("attach");
    // A drop without an "attach" child stays plain.
    if (attach != null)
      Dresser.Wear(attach.gameObject, item.m_dropPrefab, look);
  }
}
