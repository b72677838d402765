// The host's part and no more: loads the plugin as the loader does, builds a small world with
// the game stand-in, then runs one frame for each action read from standard input and prints
// what a player would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DeepNorthStaffVisuals;
using UnityEngine;
using UnityEngine.SceneManagement;

internal static class Program
{
  private static readonly List<GameObject> s_scene = new List<GameObject>();
  private static Player s_player;
  private static VisEquipment[] s_visuals;
  private static ItemStand s_itemStand;
  private static ArmorStand s_armorStand;
  private static KeyHints s_hints;

  private static void Main()
  {
    // the loader: an object that holds the plugin, whose Awake runs as it is added
    new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    BuildWorld();
    string line;
    while ((line = Console.ReadLine()) != null)
    {
      var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
      if (words.Length == 0) continue;
      Console.WriteLine("> " + line.Trim());
      Act(words);
      Frame();
      Show();
    }
  }

  // the scene: the game's items, the hud, the players and the stands
  private static void BuildWorld()
  {
    GameContent.Load();
    s_scene.Add(ObjectDB.instance.gameObject);
    s_scene.Add(Root("Hud").AddComponent<MessageHud>().gameObject);
    s_hints = Root("KeyHints").AddComponent<KeyHints>();
    s_player = Player.m_localPlayer = Networked<Player>("Player");
    // the local player as another client sees it: the replicated record, the same items
    var other = Networked<Player>("Player (other client)");
    other.GetComponent<ZNetView>().SetZDO(s_player.GetComponent<ZNetView>().GetZDO());
    s_itemStand = Networked<ItemStand>("ItemStand");
    s_armorStand = Networked<ArmorStand>("ArmorStand");
    s_armorStand.GetComponent<VisEquipment>().m_isArmorStand = true;
    s_visuals = new[] { s_player, other, (Component)s_armorStand }.Select(c => c.GetComponent<VisEquipment>()).ToArray();
  }

  private static GameObject Root(string name)
  {
    var root = new GameObject(name);
    s_scene.Add(root);
    return root;
  }

  // an object with a record; characters and armor stands show their items through VisEquipment
  private static T Networked<T>(string name) where T : MonoBehaviour, new()
  {
    var gameObject = Root(name);
    gameObject.AddComponent<ZNetView>();
    if (typeof(T) != typeof(ItemStand)) gameObject.AddComponent<VisEquipment>().m_isPlayer = true;
    return gameObject.AddComponent<T>();
  }

  private static void Act(string[] words)
  {
    var item = s_player.GetHeldItem();
    switch (words[0])
    {
      case "equip":
        var prefab = words.Length > 1 ? ObjectDB.instance.GetItemPrefab(words[1]) : null;
        if (prefab == null) Console.WriteLine("No item named " + string.Join(" ", words.Skip(1)));
        else s_player.EquipItem(prefab.GetComponent<ItemDrop>().m_itemData.Clone());
        break;
      case "press":
        var unknown = words.Skip(1).Where(key => !Enum.TryParse<KeyCode>(key, out _)).ToArray();
        if (unknown.Length > 0) Console.WriteLine("No key named " + string.Join(", ", unknown));
        else ZInput.SetKeysDown(words.Skip(1).Select(Enum.Parse<KeyCode>));
        break;
      case "sheathe":
        if (s_player.HandItemsHidden()) s_player.ShowHandItems();
        else s_player.HideHandItems();
        break;
      case "chat":
        Chat.s_open = !Chat.s_open;
        Console.WriteLine(Chat.s_open ? "Chat open" : "Chat closed");
        break;
      case "drop":
        if (Held(item)) ItemDrop.DropItem(item, s_player.transform.position + Vector3.forward);
        break;
      case "itemstand":
        if (Held(item) && !s_itemStand.AddItem(item)) s_player.EquipItem(item);
        break;
      case "armorstand":
        if (Held(item) && !s_armorStand.UseItem(item)) s_player.EquipItem(item);
        break;
      case "tooltip":
        if (item == null) Console.WriteLine("Nothing in hand");
        else Console.WriteLine(ItemDrop.ItemData.GetTooltip(item, 1, false, 0));
        break;
      case "world":
        // a new scene: the old one's objects go, the new one's are built, then it counts as loaded
        foreach (var root in s_scene.Concat(ItemDrop.s_instances.Select(drop => drop.gameObject)).ToArray())
          UnityEngine.Object.Destroy(root);
        s_scene.Clear();
        BuildWorld();
        SceneManager.LoadScene("world");
        break;
      default:
        Console.WriteLine($"Unknown action \"{words[0]}\": equip NAME, press KEYS, sheathe, chat, drop, " +
            "itemstand, armorstand, tooltip or world");
        break;
    }
  }

  // takes the held item out of the hands, if there is one
  private static bool Held(ItemDrop.ItemData item)
  {
    if (item == null) Console.WriteLine("Nothing in hand");
    else s_player.UnequipItem(item);
    return item != null;
  }

  private static void Frame()
  {
    Host.RunFrame();
    foreach (var visual in s_visuals) visual.CustomUpdate();
    s_itemStand.UpdateVisual();
    s_hints.UpdateHints();
    ZInput.SetKeysDown(Array.Empty<KeyCode>());
  }

  private static void Show()
  {
    if (s_hints.m_combatHints.activeSelf)
      foreach (Transform row in s_hints.m_combatHints.transform.Find("Keyboard"))
        if (row.gameObject.activeSelf) Console.WriteLine($"hint: {Text(row, "Text")} [{Text(row, "key_bkg/Key")}]");
    string[] owners = { "player", "other client", "armor stand" };
    for (var i = 0; i < s_visuals.Length; i++)
      foreach (var slot in Enum.GetValues<VisSlot>()) Model(owners[i] + " " + slot, s_visuals[i].GetModel(slot));
    Model("item stand", s_itemStand.GetVisualItem());
    foreach (var drop in ItemDrop.s_instances) Model("dropped", drop.transform.Find("attach").gameObject);
  }

  // three decimals, and no "-0.000" for what is zero at that precision
  private static string Round(float value) =>
      (Math.Round(value, 3) + 0.0).ToString("F3", CultureInfo.InvariantCulture);

  private static string Text(Transform row, string path) => row.Find(path).GetComponent<TMPro.TMP_Text>().text;

  // a model and each effect object on it: its position in the model's frame and its rate
  private static void Model(string label, GameObject model)
  {
    if (model == null) return;
    Console.WriteLine(label + ":");
    foreach (var part in model.GetComponentsInChildren<Transform>(true))
    {
      var system = part.GetComponent<ParticleSystem>();
      if (system == null && part.GetComponent<Light>() == null) continue;
      var at = model.transform.InverseTransformPoint(part.position);
      Console.WriteLine($"  {part.name} ({Round(at.x)}, {Round(at.y)}, {Round(at.z)}) " +
          (system != null ? "rate " + Round(system.emission.rateOverTimeMultiplier) : "light"));
    }
  }
}
