/*
 * Drives the Example program end to end as a child process and checks its printed output and
 * config file. RunIn sends the actions as lines on standard input, waits for the program to exit
 * and requires code 0. Steps then splits the output at each "> " prompt, so index i holds what
 * action i printed, and Block and Messages pick out a model's indented effect lines and the center
 * messages.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DeepNorthStaffVisuals;
using Xunit;

// Each job as a player meets it: the example run with actions on its standard input, in a folder
// of its own, so that each run loads the plugin afresh with its own config file.
public class JobTests
{
  /// <summary>
  /// The config file lies under BepInEx/config in the run's folder, named by the plugin's Guid.
  /// </summary>
  private static string ConfigPath(string folder) =>
      Path.Combine(folder, "BepInEx", "config", Plugin.Guid + ".cfg");

  private static string Run(params string[] actions)
  {
    var folder = Directory.CreateTempSubdirectory().FullName;
    // The finally block removes the folder even when RunIn's exit-code assertion fails.
    try { return RunIn(folder, "", actions); }
    finally { Directory.Delete(folder, true); }
  }

  private static string RunIn(string folder, string arguments, params string[] actions)
  {
    var example = Path.Combine(AppContext.BaseDirectory, "Example.dll");
    // The dll path is quoted so that spaces in it survive; arguments such as -batchmode follow it.
    var start = new ProcessStartInfo("dotnet", $"\"{example}\" {arguments}")
    {
      WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true,
    };
    using var process = Process.Start(start);
    // The trailing newline lets the last action be read, and closing the input tells the program
    // no more actions come.
    process.StandardInput.Write(string.Join("\n", actions) + "\n");
    process.StandardInput.Close();
    // Reading all output before WaitForExit keeps the child from blocking on a full output pipe.
    var output = process.StandardOutput.ReadToEnd();
    process.WaitForExit();
    Assert.Equal(0, process.ExitCode);
    return output;
  }

  // what each action printed, in order
  private static string[] Steps(string output) => output.Split("\n> ")[1..];

  // the effect lines printed under a model's label
  private static string Block(string step, string label)
  {
    var lines = step.Split('\n');
    // Only a line that is exactly the label plus a colon matches, and the block stops at the first
    // line not indented by two spaces, so a model with no effects gives "".
    var at = Array.IndexOf(lines, label + ":");
    Assert.True(at >= 0, $"no model \"{label}\" in:\n{step}");
    return string.Join("\n", lines.Skip(at + 1).TakeWhile(line => line.StartsWith("  ")));
  }

  /// <summary>
  /// line[17..] drops the 17 characters of "[Center message] ".
  /// </summary>
  private static string[] Messages(string output) =>
      output.Split('\n').Where(line => line.StartsWith("[Center message] ")).Select(line => line[17..]).ToArray();

  [Fact]
  public void LoadsOnAClientWithItsKeyInTheConfig()
  {
    var folder = Directory.CreateTempSubdirectory().FullName;
    // The first run, with no config yet, writes the file with the default key L.
    var output = RunIn(folder, "", "equip StaffOrbofAhri");
    Assert.Contains($"[Info   :{Plugin.Name}] {Plugin.Name} loaded (v{Plugin.PluginVersion})\n", output);
    Assert.Contains("hint: Change look [L]", output);
    Assert.Contains("Change look key = L\n", File.ReadAllText(ConfigPath(folder)));

    File.WriteAllText(ConfigPath(folder), "[General]\nChange look key = K + LeftShift\n");
    // Steps 1 and 2 press K and L alone and show no message; only K held with LeftShift, step 3,
    // changes the look.
    var steps = Steps(RunIn(folder, "", "equip StaffOrbofAhri", "press K", "press L", "press LeftShift K"));
    Assert.Contains("hint: Change look [K + LeftShift]", steps[0]);
    Assert.Empty(Messages(steps[1] + steps[2]));
    Assert.Equal(new[] { "Frostfire" }, Messages(steps[3]));

    File.WriteAllText(ConfigPath(folder), "[General]\nChange look key = Shift K\n");
    // The value "Shift K" cannot be read, so a warning is logged and L works again.
    output = RunIn(folder, "", "equip StaffOrbofAhri", "press L");
    Assert.Contains("[Warning:   BepInEx] Could not read the value \"Shift K\"", output);
    Assert.Equal(new[] { "Frostfire" }, Messages(output));
    Directory.Delete(folder, true);
  }

  [Fact]
  public void InstallsNothingOnADedicatedServer()
  {
    var folder = Directory.CreateTempSubdirectory().FullName;
    // With -batchmode, Application.isBatchMode is true, and the run must leave no config file
    // behind.
    var output = RunIn(folder, "-batchmode", "equip StaffOrbofAhri", "press L");
    Assert.Contains($"{Plugin.Name} loaded (v{Plugin.PluginVersion}): dedicated server, nothing to do", output);
    Assert.DoesNotContain("Change look", output);
    Assert.Empty(Messages(output));
    Assert.False(File.Exists(ConfigPath(folder)));
    Directory.Delete(folder, true);
  }

  [Fact]
  public void KeyStepsTheLookButNotWhileTheChatIsOpen()
  {
    // The press between the two chat actions gives no message: six messages come from the six
    // later presses, the last returning to Plain.
    var output = Run(new[] { "equip StaffOrbofAhri", "chat", "press L", "chat" }.Concat(Enumerable.Repeat("press L", 6)).ToArray());
    Assert.Equal(new[] { "Frostfire", "Thunderblood", "Storming", "Dyrnwyn", "Frostner", "Plain" }, Messages(output));
    Assert.Contains("The look Bleeding has no donor weapon in this game version: skipped", output);
  }

  [Fact]
  public void HeldAndBackModelsWearTheLookAndANewLookReplacesTheOld()
  {
    // Step 0 is the equip, steps 1 and 2 the presses, step 3 the sheathe; before any press the
    // hand holds no effect lines.
    var steps = Steps(Run("equip StaffOrbofAhri", "press L", "press L", "sheathe"));
    Assert.Equal("", Block(steps[0], "player HandRight"));
    // the donor's flames stand at its tip, and so at the staff's
    Assert.StartsWith("  flames(Clone) (0.000, 1.800, 0.000) rate 66.667\n", Block(steps[1], "player HandRight"));
    var thunderblood = Block(steps[2], "player HandRight");
    Assert.DoesNotContain("flames", thunderblood);
    Assert.Equal(6, thunderblood.Split('\n').Length);
    // The sheathed staff on the back must carry the same lines as it did in the hand.
    Assert.Equal(thunderblood, Block(steps[3], "player BackRight"));
  }

  [Fact]
  public void AnotherClientSeesTheLook()
  {
    // Step 1, the press, is where both the player's and the other client's hand are listed.
    var step = Steps(Run("equip StaffThunderBlood", "press L"))[1];
    Assert.Contains("flames(Clone) (0.000, 1.500, 0.000) rate 26.667", Block(step, "other client HandRight"));
    Assert.Equal(Block(step, "player HandRight"), Block(step, "other client HandRight"));
  }

  [Fact]
  public void ArmorStandShowsTheLook()
  {
    // Step 3 is the armor stand, and the staff there no longer shows in the player's hand.
    var step = Steps(Run("equip StaffOrbofAhri", "press L", "press L", "armorstand"))[3];
    Assert.StartsWith("  Sparcs(Clone) (0.000, 1.800, 0.000) rate 50.000\n", Block(step, "armor stand HandRight"));
    Assert.DoesNotContain("player HandRight", step);
  }

  [Fact]
  public void ItemStandShowsTheLook()
  {
    // Four presses from StaffThunderBlood end on Dyrnwyn, and step 5, the item stand, shows its
    // effect.
    var output = Run("equip StaffThunderBlood", "press L", "press L", "press L", "press L", "itemstand");
    Assert.Equal("Dyrnwyn", Messages(output).Last());
    Assert.StartsWith("  flames(Clone) (0.000, 1.120, 0.000)", Block(Steps(output)[5], "item stand"));
  }

  [Fact]
  public void DroppedStaffKeepsTheLook()
  {
    // Step 2, the drop, lists the dropped staff with the look chosen at step 1.
    var step = Steps(Run("equip StaffThunderBlood", "press L", "drop"))[2];
    Assert.StartsWith("  flames(Clone) (0.000, 1.500, 0.000) rate 26.667\n", Block(step, "dropped"));
  }

  [Fact]
  public void TooltipEndsWithTheLook()
  {
    // Steps 1 and 3 are the tooltips before and after a look is chosen.
    var steps = Steps(Run("equip StaffOrbofAhri", "tooltip", "press L", "tooltip"));
    Assert.DoesNotContain("Look:", steps[1]);
    Assert.Contains("Elemental staff\nQuality: 1\nLook: <color=orange>Frostfire</color>\n", steps[3]);
  }

  [Fact]
  public void HintRowShowsWhileAStaffIsInHand()
  {
    // The Block hint shows for any weapon in hand; Change look shows only with the staff.
    var steps = Steps(Run("equip StaffOrbofAhri", "sheathe", "equip SwordIron"));
    Assert.Contains("hint: Block [Mouse 2]\nhint: Change look [L]\n", steps[0]);
    Assert.DoesNotContain("hint:", steps[1]);
    Assert.Contains("hint: Block [Mouse 2]\n", steps[2]);
    Assert.DoesNotContain("Change look", steps[2]);
  }

  [Fact]
  public void NewSceneDressesItsModelsAgain()
  {
    // Step 2, the new world, shows no player hand, and the look comes back only after equipping
    // and pressing again.
    var steps = Steps(Run("equip StaffOrbofAhri", "press L", "world", "equip StaffOrbofAhri", "press L"));
    Assert.DoesNotContain("player HandRight", steps[2]);
    Assert.StartsWith("  flames(Clone) (0.000, 1.800, 0.000)", Block(steps[4], "player HandRight"));
  }
}
