namespace DeepNorthStaffVisuals;

using System;
using System.Collections.Generic;
using System.Linq;

/* The looks, the donors each look takes its effects from, and the order the
   key cycles through. */
internal static class Looks
{
  /* The last look: nothing at all, the staff's own effects. */
  public const string Plain = "Plain";

  /* The name a staff's look note is saved under. */
  public const string NoteKey = "DeepNorthStaffVisuals_look";

  /* The donor names of a Deep North variant, by kind. */
  private static Dictionary<Kind, string> DeepNorth(string variant) => new()
  {
    [Kind.Sword] = "SwordGold_" + variant, [Kind.Greatsword] = "THSwordGold_" + variant,
    [Kind.Knife] = "KnifeGold_" + variant, [Kind.Axe] = "AxeGold_" + variant,
    [Kind.Battleaxe] = "BattleaxeGold_" + variant, [Kind.Mace] = "MaceGold_" + variant,
    [Kind.Sledge] = "SledgeGold_" + variant, [Kind.Spear] = "SpearGold_" + variant,
    [Kind.Atgeir] = "AtgeirGold_" + variant, [Kind.Bow] = "BowGold_" + variant,
    [Kind.Crossbow] = "CrossbowGold_" + variant,
  };

  /// <summary>
  /// Only six kinds have donors; other kinds reach these through fallbacks or the final sweep.
  /// </summary>
  private static Dictionary<Kind, string> Ashlands(
    string sword, string greatsword, string mace, string spear, string bow, string crossbow) => new()
  {
    [Kind.Sword] = sword, [Kind.Greatsword] = greatsword, [Kind.Mace] = mace,
    [Kind.Spear] = spear, [Kind.Bow] = bow, [Kind.Crossbow] = crossbow,
  };

  /* The donor prefabs for each look, by kind. */
  private static readonly Dictionary<string, Dictionary<Kind, string>> s_donors = new()
  {
    ["Frostfire"] = DeepNorth("FrostFire"),
    ["Thunderblood"] = DeepNorth("BloodLightning"),
    ["Bleeding"] = Ashlands("SwordNiedhoggBlood", "THSwordSlayerBlood",
      "MaceEldnerBlood", "SpearSplitner_Blood", "BowAshlandsBlood", "CrossbowRipperBlood"),
    ["Storming"] = Ashlands("SwordNiedhoggLightning", "THSwordSlayerLightning",
      "MaceEldnerLightning", "SpearSplitner_Lightning", "BowAshlandsStorm", "CrossbowRipperLightning"),
    ["Primal"] = Ashlands("SwordNiedhoggNature", "THSwordSlayerNature",
      "MaceEldnerNature", "SpearSplitner_Nature", "BowAshlandsRoot", "CrossbowRipperNature"),
    /* Dyrnwyn (sword) */
    ["Dyrnwyn"] = new() { [Kind.Sword] = "SwordDyrnwyn" },
    /* Frostner (silver mace) */
    ["Frostner"] = new() { [Kind.Mace] = "MaceSilver" },
  };

  /* Kinds to try next when a look has no donor of a weapon's own kind. */
  private static readonly Dictionary<Kind, Kind[]> s_fallbacks = new()
  {
    [Kind.Sword] = new[] { Kind.Greatsword, Kind.Knife },
    [Kind.Greatsword] = new[] { Kind.Sword },
    [Kind.Knife] = new[] { Kind.Sword },
    [Kind.Axe] = new[] { Kind.Battleaxe, Kind.Mace },
    [Kind.Battleaxe] = new[] { Kind.Axe, Kind.Sledge, Kind.Mace },
    [Kind.Mace] = new[] { Kind.Sledge },
    [Kind.Sledge] = new[] { Kind.Mace },
    [Kind.Spear] = new[] { Kind.Atgeir },
    [Kind.Atgeir] = new[] { Kind.Spear },
    [Kind.Staff] = new[] { Kind.Atgeir, Kind.Spear },
    [Kind.Bow] = new[] { Kind.Crossbow },
    [Kind.Crossbow] = new[] { Kind.Bow },
  };

  /* Emitter names that follow the weapon. */
  private static readonly string[] s_followers =
  [
    "flames", "fx_Torch_Basic", "Burny vfx",
    "Clouds", "Spores", "Spores_World", "soft cloud",
    "vfx_BloodHit 1", "blood drip", "Sparcs", "Splats",
  ];

  /* Emitter names that spread along the weapon. */
  private static readonly string[] s_spreaders = ["Swirls", "Lightning"];

  /* The donor prefabs a fitting has to look at for a look and a weapon, in
     order: the weapon's own kind first, then its fallbacks, then the
     remaining kinds in declaration order. */
  public static List<string> DonorsFor(string look, Kind kind)
  {
    var names = new List<string>();
    // An unknown or null look yields an empty list, never null.
    if (look == null || !s_donors.TryGetValue(look, out var donors))
      return names;
    AddDonor(kind);
    if (s_fallbacks.TryGetValue(kind, out var fallbacks))
      foreach (var k in fallbacks)
        AddDonor(k);
    // The sweep covers every kind, so any donor the look has is reached eventually.
    foreach (Kind k in Enum.GetValues(typeof(Kind)))
      AddDonor(k);
    return names;

    // The Contains check drops duplicate names reached through several kinds.
    void AddDonor(Kind k)
    {
      if (donors.TryGetValue(k, out var n) && !names.Contains(n))
        names.Add(n);
    }
  }

  /* Whether an emitter follows the weapon (by its name, with or without a
     clone suffix). */
  public static bool FollowsWeapon(string emitterName)
  {
    // Exact, case-sensitive name match after stripping the suffix.
    return Array.IndexOf(s_followers, BaseName(emitterName)) >= 0;
  }

  /* An emitter that spreads along the whole weapon instead (the emitter's own
     name on top of the same Clone suffix handling). */
  public static bool SpreadsAlongWeapon(string emitterName)
  {
    // The same matching as FollowsWeapon, against the spreader names.
    return Array.IndexOf(s_spreaders, BaseName(emitterName)) >= 0;
  }

  /* The name behind an emitter's GameObject name (strips a trailing
     " (...)" such as Unity's " (Clone)": "flames (Clone)" -> "flames"). */
  private static string BaseName(string emitterName)
  {
    // Null or empty names match no list.
    if (string.IsNullOrEmpty(emitterName))
      return "";
    // open > 0 keeps a name that starts with " (" intact.
    var open = emitterName.LastIndexOf(" (", StringComparison.Ordinal);
    return open > 0 && emitterName.EndsWith(")", StringComparison.Ordinal)
         ? emitterName.Substring(0, open) : emitterName;
  }

  /* How much denser a look's emission runs than its donors'. */
  public static double RateBoost(string look)
    => look == "Bleeding" ? 2.5 : 1.0;

  /* The emission factor for a look's rings. */
  public static double RingRate(string look)
    => look == "Thunderblood" ? 0.6 : 1.0;

  /* The lifetime factor for a look's rings. */
  public static double RingLife(string look)
    => look == "Thunderblood" ? 0.6 : 1.0;

  /* A code of 0 can't be offered as a look. */
  public static int Code(string look)
  {
    // Unknown looks, Plain included, give 0; saved codes depend on GetStableHashCode matching
    // across sessions.
    return Array.IndexOf(Order, look) < 0 ? 0 : look.GetStableHashCode();
  }

  /// <summary>
  /// The inverse of Code; 0 and unknown codes both give Plain.
  /// </summary>
  public static string FromCode(int code)
  {
    if (code == 0)
      return Plain;
    foreach (var look in Order)
      if (look.GetStableHashCode() == code)
        return look;
    // Unknown codes fall back to Plain.
    return Plain; // a look from a looks set this mod doesn't have anymore
  }

  /// <summary>
  /// A missing note, a null dictionary or a value not in Order all read as Plain.
  /// </summary>
  public static string FromNote(IDictionary<string, string> notes)
    => notes is not null && notes.TryGetValue(NoteKey, out var look) &&
       Array.IndexOf(Order, look) >= 0 ? look : Plain;

  /// <summary>
  /// Plain or any unknown look removes the note rather than storing it, so a plain staff carries no
  /// note.
  /// </summary>
  public static void SetNote(IDictionary<string, string> notes, string look)
  {
    if (Array.IndexOf(Order, look) < 0)
      notes.Remove(NoteKey);
    else
      notes[NoteKey] = look;
  }

  /* Looks for the key to land on (anything else is skipped):
     Frostfire -> Thunderblood -> Bleeding -> Storming -> Primal -> Dyrnwyn ->
     Frostner. */
  public static readonly string[] Order =
  [
    "Frostfire", "Thunderblood", "Bleeding", "Storming", "Primal",
    "Dyrnwyn", "Frostner",
  ];

  /* Advances a note the way the key does, without touching anything else
     in it. */
  public static string StepNote(IDictionary<string, string> notes,
    Func<string, bool> isAvailable)
  {
    // From Plain (index -1) the search starts at Order[0]; after the last available look it
    // returns Plain.
    var look = Next(FromNote(notes), isAvailable);
    SetNote(notes, look);
    return look;
  }

  /* The line a staff's tooltip ends with (empty without a look). */
  public static string TooltipLine(string look)
  {
    // Plain gives an empty string so nothing is appended to the tooltip.
    return Array.IndexOf(Order, look) < 0
         ? "" : "\nLook: <color=orange>" + look + "</color>";
  }

  /* The next look after the current one (anything else is skipped). */
  public static string Next(string current, Func<string, bool> isAvailable)
  {
    // An unknown current look starts at the first entry, the same as Plain.
    for (int i = Array.IndexOf(Order, current) + 1; i < Order.Length; i++)
      if (isAvailable(Order[i]))
        return Order[i];
    return Plain;
  }
}
