namespace DeepNorthStaffVisuals;

using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

/* The "change look" key hint, made by copying the game's block row. */
[HarmonyPatch]
internal static class HintPatches
{
  /* The hint carries a name of its own so it can never stand in for the
     game's rows. */
  internal const string RowName = "DeepNorthStaffVisuals_hint";

  /* The hint's label. */
  internal const string Label = "Change look";

  /* The hints getting the row, and the row there. */
  private static KeyHints s_hints;
  /// <summary>
  /// The copied row under s_hints; null until built or after the bar changes.
  /// </summary>
  private static GameObject s_row;
  /// <summary>
  /// Once set, hints stay off for the session.
  /// </summary>
  private static bool s_off;

  /* Runs whenever the game refreshes its key hints; the row is built once
     and only shown or hidden from then on. */
  [HarmonyPatch(typeof(KeyHints), "UpdateHints")]
  [HarmonyPostfix]
  private static void UpdateHints(KeyHints __instance)
  {
    // After any failure the postfix does nothing more, so a broken hint isn't retried every
    // refresh.
    if (s_off)
      return;
    try
    {
      // The hint must never break the game's own hint update, so every failure is caught.
      Refresh(__instance);
    }
    catch (Exception e)
    {
      TurnOff($"The 'Change look' key hint failed; no hint from now on: {e}");
    }
  }

  /// <summary>
  /// Kept out of the postfix so a missing game type fails inside the try.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  private static void Refresh(KeyHints hints)
  {
    /* A fresh bar means a fresh copy, whatever became of the old one. */
    if (hints != s_hints)
    {
      // Forget the old row reference; Unity may already have destroyed it along with the old bar.
      s_hints = hints;
      s_row = null;
    }
    /* The row shows with the combat hints, and only while something can
       change its look. */
    var combat = hints.m_combatHints;
    // HasLookable(true) is what decides whether anything can change its look right now.
    bool show = combat != null && combat.activeSelf && Dresser.HasLookable(true);
    if (s_row == null)
    {
      // The row is built lazily, only the first time it needs to show.
      if (!show) return;
      // combat is non-null here, because show was true.
      s_row = BuildRow(combat.transform);
      if (s_row == null)
      {
        // A missing Block row turns hints off for good instead of retrying each refresh.
        TurnOff("The key hint's Block row wasn't found (a game update?): no '" +
                Label + "' hint");
        return;
      }
    }
    // Toggle only on a change, to avoid a SetActive on every refresh.
    if (s_row.activeSelf != show)
      s_row.SetActive(show);
  }

  /* A copy of the block row, under the same parent. */
  private static GameObject BuildRow(Transform combat)
  {
    // A path into the game's hint layout; its absence means the row isn't built.
    var block = combat.Find("Keyboard/Block");
    if (block == null)
      return null;
    // worldPositionStays false keeps the copied row's local layout under the same parent.
    var row = UnityEngine.Object.Instantiate(block.gameObject,
      block.parent, false);
    row.name = RowName;
    var label = row.transform.Find("Text");
    var key   = row.transform.Find("key_bkg/Key");
    var labelText = label != null ? label.GetComponent<TMPro.TMP_Text>() : null;
    var keyText   = key   != null ? key  .GetComponent<TMPro.TMP_Text>() : null;
    /* A row of another shape: drop the copy. */
    if (labelText == null || keyText == null)
    {
      // Destroy, not just skip, so a half-usable copy doesn't stay visible in the bar.
      UnityEngine.Object.Destroy(row);
      return null;
    }
    labelText.text = Label;
    keyText.text = Plugin.KeyName;
    return row;
  }

  /// <summary>
  /// Hides any row already built so a stale hint doesn't stay on screen.
  /// </summary>
  private static void TurnOff(string message)
  {
    s_off = true;
    Plugin.Log.LogWarning(message);
    if (s_row != null)
      s_row.SetActive(false);
  }
}
