namespace DeepNorthStaffVisuals;

using System.Collections.Generic;

/* Per-donor adjustments to a fit. Anything not listed runs on the fit's
   measured values alone. */
internal static class Fixes
{
  /// <summary>
  /// Looked up by "Prefab/Look" or by "Prefab" alone; empty here, so For always returns null.
  /// </summary>
  private static readonly Dictionary<string, Fix> s_fixes = [];

  /* The fix that goes with a prefab and a look: a line for the exact pair
     ("Prefab/Look") comes first, then one for the prefab alone. */
  public static Fix For(string prefab, string look)
    => s_fixes.TryGetValue(prefab + "/" + look, out var fix) ||
       s_fixes.TryGetValue(prefab, out fix) ? fix : null;
}
