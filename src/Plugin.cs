namespace DeepNorthStaffVisuals;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Guid keys the config file and Harmony id, so changing it loses saved settings.
/// </summary>
[BepInPlugin(Guid, Name, PluginVersion)]
public sealed class Plugin : BaseUnityPlugin
{
  /// <summary>
  /// Shown in the load log only.
  /// </summary>
  public const string PluginVersion = "1.0.1";

  public const string Guid = "lanbevan.deepnorthstaffvisuals";
  public const string Name = "DeepNorthStaffVisuals";

  internal static ManualLogSource Log;

  /* Failures already logged: each kind is logged once per session. */
  private static readonly HashSet<string> s_logged = [];

  /// <summary>
  /// Kept separate from Update so a missing game type fails inside Update's try.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  private static void CheckKey()
  {
    // Input is read only while the game itself accepts player input (menus, chat, etc. block it).
    var player = Player.m_localPlayer;
    if (player == null || !KeyPressed() || !s_takeInput(player))
      return;
    Dresser.OnKey();
  }

  private void Awake()
  {
    // Set first: every later path logs through it.
    Log = Logger;
    /* A dedicated server runs no cosmetics at all: nothing would load
       anyway. */
    if (Application.isBatchMode)
    {
      // Returns before binding config or patching, so s_running stays false and Update does
      // nothing.
      Log.LogInfo($"{Name} loaded (v{PluginVersion}): dedicated server, " +
                  "nothing to do");
      return;
    }

    // The default is L with no modifiers.
    s_key = Config.Bind("General", "Change look key", new KeyboardShortcut(KeyCode.L),
      "Changes the look of your equipped staff (also while it's on your back).");

    /* A game update may drop the method: then the looks stay off. */
    try
    {
      // TakeInput is private, so it is bound by reflection once rather than looked up each frame.
      s_takeInput = AccessTools.MethodDelegate<Func<Player, bool>>(
        AccessTools.Method(typeof(Player), "TakeInput"));
    }
    catch (Exception e)
    {
      Log.LogError("Looks are off: the game's input check wasn't found " +
                   $"(a game update?): {e}");
      return;
    }

    var harmony = new Harmony(Guid);
    // Order matters: without the equipment hook nothing else is installed, and s_running stays
    // false.
    if (!TryPatch(harmony, typeof(Dresser), "equipment hook"))
    {
      Log.LogError("Looks are off: without the equipment hook nothing " +
                   "can be shown");
      return;
    }
    if (!TryPatch(harmony, typeof(HintPatches), "key hint hook"))
      Log.LogWarning("No 'Change look' key hint (the key still works)");
    if (!TryPatch(harmony, typeof(StandPatches), "item stand hook"))
      Log.LogWarning("No looks on item stands (the rest works)");
    if (!TryPatch(harmony, typeof(GroundPatches), "dropped item hook"))
      Log.LogWarning("No looks on dropped staffs (the rest works)");
    if (!TryPatch(harmony, typeof(TooltipPatches), "tooltip hook"))
      Log.LogWarning("No look line in tooltips (the rest works)");
    // Hooked only after patching succeeds; OnDestroy unhooks it.
    SceneManager.sceneLoaded += OnSceneLoaded;
    // Update checks this flag, so keys do nothing on any early return above.
    s_running = true;
    Log.LogInfo($"{Name} loaded (v{PluginVersion})");
  }

  private void OnDestroy()
  {
    // Unsubscribing a handler that was never added is harmless.
    SceneManager.sceneLoaded -= OnSceneLoaded;
  }

  private static bool KeyPressed()
  {
    var shortcut = s_key.Value;
    // The main key must go down this frame; modifiers only need to be held.
    if (shortcut.MainKey == KeyCode.None || !ZInput.GetKeyDown(shortcut.MainKey))
      return false;
    foreach (var modifier in shortcut.Modifiers)
      if (!ZInput.GetKey(modifier))
        return false;
    return true;
  }

  /* A patch class that can't install is a switched-off feature, not a
     broken mod: whatever was already running stays. */
  private static bool TryPatch(Harmony harmony, Type patches, string what)
  {
    try
    {
      // A class processor on one type installs only that class's patches.
      harmony.CreateClassProcessor(patches).Patch();
      return true;
    }
    catch (Exception e)
    {
      Log.LogError($"Could not install the {what}: {e}");
      return false;
    }
  }

  private void Update()
  {
    if (!s_running)
      return;
    try
    {
      CheckKey();
    }
    catch (Exception e)
    {
      // One error log per session however often the key fails.
      ErrorOnce("key", $"Changing the look failed: {e}");
    }
  }

  /* A new scene: drop everything cached about the old one's objects. */
  private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
  {
    // Cached object references belong to the old scene and are invalid now.
    Dresser.Reset();
    StandPatches.Reset();
    EffectKit.Clear();
  }

  internal static void ErrorOnce(string kind, string message)
  {
    // Prefixed per level so an error and a warning of the same kind each log once.
    if (s_logged.Add("error:" + kind))
      Log.LogError(message);
  }

  internal static void WarnOnce(string kind, string message)
  {
    if (s_logged.Add("warn:" + kind))
      Log.LogWarning(message);
  }

  private static ConfigEntry<KeyboardShortcut> s_key;

  /* The game's own input check, resolved once at startup. */
  private static Func<Player, bool> s_takeInput;

  /* Set once everything needed is in place. */
  private static bool s_running;

  /* For the hint row: the key the player set the change key to. */
  internal static string KeyName => s_key.Value.ToString();
}
