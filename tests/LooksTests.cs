/*
 * Tests for the Looks helpers. They cover stepping a weapon's look through the list and storing it
 * as a note in a string dictionary. They also check numeric codes that map back to looks, donor
 * prefab lists ordered by look and weapon kind, emitter-name matching and tooltip text. Looks not
 * in the list, null input and zero codes all come out as Plain or as nothing.
 */
using System.Collections.Generic;
using DeepNorthStaffVisuals;
using Xunit;

public class LooksTests
{
  [Fact]
  public void KeyStepsThroughAvailableLooksAndBackToPlain()
  {
    var notes = new Dictionary<string, string> { ["other"] = "kept" };
    var seen = new List<string>();
    // With Bleeding and Primal rejected by the filter, six steps from an empty note visit the five
    // other looks in order and then wrap round to Plain.
    for (var i = 0; i < 6; i++) seen.Add(Looks.StepNote(notes, look => look != "Bleeding" && look != "Primal"));
    Assert.Equal(new[] { "Frostfire", "Thunderblood", "Storming", "Dyrnwyn", "Frostner", "Plain" }, seen);
    // Returning to Plain removes the look's note, but unrelated entries survive untouched.
    Assert.Equal(new Dictionary<string, string> { ["other"] = "kept" }, notes);
    // An unknown current look restarts the cycle at the first look. When the filter rejects every
    // look, Plain stays Plain.
    Assert.Equal("Frostfire", Looks.Next("no such look", _ => true));
    Assert.Equal(Looks.Plain, Looks.Next(Looks.Plain, _ => false));
  }

  [Fact]
  public void NotesAreSetAndRead()
  {
    var notes = new Dictionary<string, string>();
    Looks.SetNote(notes, "Storming");
    Assert.Equal("Storming", notes[Looks.NoteKey]);
    Assert.Equal("Storming", Looks.FromNote(notes));
    // Plain and unknown looks leave no note
    Looks.SetNote(notes, Looks.Plain);
    Assert.Empty(notes);
    Looks.SetNote(notes, "Glowing");
    Assert.Empty(notes);
    // FromNote ignores a stored name that is not a known look.
    Assert.Equal(Looks.Plain, Looks.FromNote(new Dictionary<string, string> { [Looks.NoteKey] = "Glowing" }));
    Assert.Equal(Looks.Plain, Looks.FromNote(null));
  }

  [Fact]
  public void CodesGoBackToTheirLooks()
  {
    foreach (var look in Looks.Order)
    {
      // Every listed look needs a nonzero code, because 0 is what Plain and unknown looks encode
      // to.
      Assert.NotEqual(0, Looks.Code(look));
      Assert.Equal(look, Looks.FromCode(Looks.Code(look)));
    }
    Assert.Equal(0, Looks.Code(Looks.Plain));
    Assert.Equal(0, Looks.Code("Glowing"));
    Assert.Equal(Looks.Plain, Looks.FromCode(0));
    // A code with no matching look decodes to Plain.
    Assert.Equal(Looks.Plain, Looks.FromCode(12345));
  }

  [Fact]
  public void DonorsComeInOrderWithoutRepeats()
  {
    // a staff: no donor of its own kind, then its fallbacks atgeir and spear, then the sweep
    Assert.Equal(new[] { "SpearSplitner_Lightning", "SwordNiedhoggLightning", "THSwordSlayerLightning",
        "MaceEldnerLightning", "BowAshlandsStorm", "CrossbowRipperLightning" }, Looks.DonorsFor("Storming", Kind.Staff));
    // For an axe, the Frostfire donors start with the axe prefab, then the battleaxe and mace
    // ones, for eleven in all.
    Assert.Equal(new[] { "AxeGold_FrostFire", "BattleaxeGold_FrostFire", "MaceGold_FrostFire" },
        Looks.DonorsFor("Frostfire", Kind.Axe).GetRange(0, 3));
    Assert.Equal(11, Looks.DonorsFor("Frostfire", Kind.Axe).Count);
    Assert.Equal(new[] { "MaceSilver" }, Looks.DonorsFor("Frostner", Kind.Staff));
    Assert.Empty(Looks.DonorsFor("Glowing", Kind.Sword));
    Assert.Empty(Looks.DonorsFor(null, Kind.Sword));
  }

  [Fact]
  public void EmitterNamesMatchWithASuffixInBrackets()
  {
    // Matching is exact and case-sensitive. A suffix is allowed only when a space comes before the
    // bracket, so "flames(Clone)" and " (flames)" fail.
    Assert.True(Looks.FollowsWeapon("flames"));
    Assert.True(Looks.FollowsWeapon("flames (Clone)"));
    Assert.True(Looks.FollowsWeapon("vfx_BloodHit 1 (2)"));
    Assert.False(Looks.FollowsWeapon("flames(Clone)"));
    Assert.False(Looks.FollowsWeapon("Flames"));
    Assert.False(Looks.FollowsWeapon(" (flames)"));
    Assert.False(Looks.FollowsWeapon(null));
    Assert.True(Looks.SpreadsAlongWeapon("Swirls (1)"));
    Assert.False(Looks.SpreadsAlongWeapon("flames"));
  }

  [Fact]
  public void TooltipLineNamesTheLook()
  {
    // The line starts with a newline and wraps the look name in an orange color tag. Plain yields
    // an empty string.
    Assert.Equal("\nLook: <color=orange>Dyrnwyn</color>", Looks.TooltipLine("Dyrnwyn"));
    Assert.Equal("", Looks.TooltipLine(Looks.Plain));
  }
}
