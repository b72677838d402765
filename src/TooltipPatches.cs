namespace DeepNorthStaffVisuals;

using System;
using System.Runtime.CompilerServices;
using HarmonyLib;

/* The look a staff carries, shown as a line at the end of its tooltip. */
[HarmonyPatch]
internal static class TooltipPatches
{
  /// <summary>
  /// The exact parameter list picks one GetTooltip overload; a signature change makes this patch
  /// fail to install.
  /// </summary>
  [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip),
    [typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float),
     typeof(int), typeof(bool)])]
  [HarmonyPostfix]
  private static void GetTooltip(ItemDrop.ItemData item, bool crafting,
    ref string __result)
  {
    /* No look line on crafting tooltips. */
    if (crafting)
      return;
    // A failure leaves the game's tooltip untouched.
    try
    {
      // TooltipLine gives an empty string for Plain, so plain staffs get no extra line.
      __result += LookLine(item);
    }
    catch (Exception e)
    {
      Plugin.ErrorOnce("tooltip", $"Couldn't add the look to a tooltip: {e}");
    }
  }

  /* The line, kept out of the patched method. */
  [MethodImpl(MethodImplOptions.NoInlining)]
  private static string LookLine(ItemDrop.ItemData item)
    => item is null || EffectKit.LookKind(item.m_dropPrefab) == Kind.None
       ? "" : Looks.TooltipLine(Looks.FromNote(item.m_customData));
}
