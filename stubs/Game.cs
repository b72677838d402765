// Stand-in for the game that the plugin patches: its item, player, equipment, stand, record and
// hint types, in the global namespace as the game has them, with only the members that the
// plugin and the example use, doing the game's part for real. Methods the plugin patches are
// kept out of inlining so that they stay patchable.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public static class StableHash
{
  // FNV-1a over the characters: the same number for the same string in every run
  public static int GetStableHashCode(this string text)
  {
    unchecked
    {
      var hash = 2166136261u;
      foreach (var c in text) hash = (hash ^ c) * 16777619u;
      return (int)hash;
    }
  }
}

public class Skills
{
  public enum SkillType
  {
    None, Swords, Knives, Clubs, Polearms, Spears, Axes, Bows, Crossbows, ElementalMagic, BloodMagic,
  }
}

public class ObjectDB : MonoBehaviour
{
  public static ObjectDB instance;

  private readonly Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

  public void AddItem(GameObject prefab) => m_itemByHash[prefab.name.GetStableHashCode()] = prefab;

  public GameObject GetItemPrefab(int hash) => m_itemByHash.TryGetValue(hash, out var prefab) ? prefab : null;

  public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());
}

// A networked object's record: what it holds is what other clients see of it.
public class ZDO
{
  private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
  private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();

  // goes up on every write
  public uint DataRevision { get; private set; }

  public int GetInt(int hash, int defaultValue) => m_ints.TryGetValue(hash, out var value) ? value : defaultValue;

  public string GetString(int hash, string defaultValue) =>
      m_strings.TryGetValue(hash, out var value) ? value : defaultValue;

  public void Set(int hash, int value)
  {
    m_ints[hash] = value;
    DataRevision++;
  }

  public void Set(int hash, string value)
  {
    m_strings[hash] = value;
    DataRevision++;
  }
}

public class ZNetView : MonoBehaviour
{
  private ZDO m_zdo = new ZDO();

  public ZDO GetZDO() => m_zdo;

  // replication: another client's copy of an object shares the owner's record
  public void SetZDO(ZDO zdo) => m_zdo = zdo;
}

public class ItemDrop : MonoBehaviour
{
  // the drops lying in the world
  public static readonly List<ItemDrop> s_instances = new List<ItemDrop>();

  public ItemData m_itemData = new ItemData();

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void Start() => s_instances.Add(this);

  private void OnDestroy() => s_instances.Remove(this);

  // A copy of the item's prefab in the world, carrying the item.
  public static ItemDrop DropItem(ItemData item, Vector3 position)
  {
    var drop = Instantiate(item.m_dropPrefab, null, false).GetComponent<ItemDrop>();
    drop.transform.position = position;
    drop.m_itemData = item;
    return drop;
  }

  // Slot -1 is the item stored whole, as an item stand stores it; a slot number is one of
  // several, as an armor stand stores them.
  public static void SaveToZDO(ItemData item, ZDO zdo, int slot)
  {
    var prefix = slot < 0 ? "" : slot + "_";
    zdo.Set((prefix + "dataCount").GetStableHashCode(), item.m_customData.Count);
    var i = 0;
    foreach (var pair in item.m_customData)
    {
      zdo.Set((prefix + "dataKey" + i).GetStableHashCode(), pair.Key);
      zdo.Set((prefix + "dataValue" + i++).GetStableHashCode(), pair.Value);
    }
  }

  public static void LoadFromZDO(ItemData item, ZDO zdo, int slot)
  {
    var prefix = slot < 0 ? "" : slot + "_";
    item.m_customData.Clear();
    var count = zdo.GetInt((prefix + "dataCount").GetStableHashCode(), 0);
    for (var i = 0; i < count; i++)
      item.m_customData[zdo.GetString((prefix + "dataKey" + i).GetStableHashCode(), "")] =
          zdo.GetString((prefix + "dataValue" + i).GetStableHashCode(), "");
  }

  public class ItemData
  {
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public GameObject m_dropPrefab;
    public SharedData m_shared = new SharedData();

    // a new item of the same kind: the shared data stays shared, the custom data is its own
    public ItemData Clone()
    {
      var item = (ItemData)MemberwiseClone();
      item.m_customData = new Dictionary<string, string>(m_customData);
      return item;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel,
        int stackOverride = -1, bool compact = false) =>
        item.m_shared.m_name + "\nQuality: " + qualityLevel;

    public enum ItemType { None, OneHandedWeapon, Bow, TwoHandedWeapon, TwoHandedWeaponLeft }

    public class SharedData
    {
      public string m_name = "";
      public ItemType m_itemType;
      public Skills.SkillType m_skillType;
    }
  }
}

public enum VisSlot { HandRight, HandLeft, BackRight, BackLeft }

// The models of what a character or a stand shows, rebuilt from its record whenever a slot's
// item changes.
public class VisEquipment : MonoBehaviour
{
  private static readonly int[] s_slotKeys =
  {
    "rightItem".GetStableHashCode(), "leftItem".GetStableHashCode(),
    "rightBackItem".GetStableHashCode(), "leftBackItem".GetStableHashCode(),
  };

  public bool m_isPlayer;
  public bool m_isArmorStand;

  private ZNetView m_nview;
  private GameObject m_rightItemInstance, m_leftItemInstance, m_rightBackItemInstance, m_leftBackItemInstance;
  private int m_currentRightItemHash, m_currentLeftItemHash, m_currentRightBackItemHash, m_currentLeftBackItemHash;

  private void Awake() => m_nview = GetComponent<ZNetView>();

  // the item prefab to show in a slot, or null for none
  public void SetItem(VisSlot slot, GameObject prefab) =>
      m_nview.GetZDO().Set(s_slotKeys[(int)slot], prefab != null ? prefab.name.GetStableHashCode() : 0);

  public GameObject GetModel(VisSlot slot) => slot switch
  {
    VisSlot.HandRight => m_rightItemInstance,
    VisSlot.HandLeft => m_leftItemInstance,
    VisSlot.BackRight => m_rightBackItemInstance,
    _ => m_leftBackItemInstance,
  };

  [MethodImpl(MethodImplOptions.NoInlining)]
  public void CustomUpdate()
  {
    var zdo = m_nview.GetZDO();
    Rebuild(ref m_rightItemInstance, ref m_currentRightItemHash, zdo.GetInt(s_slotKeys[0], 0));
    Rebuild(ref m_leftItemInstance, ref m_currentLeftItemHash, zdo.GetInt(s_slotKeys[1], 0));
    Rebuild(ref m_rightBackItemInstance, ref m_currentRightBackItemHash, zdo.GetInt(s_slotKeys[2], 0));
    Rebuild(ref m_leftBackItemInstance, ref m_currentLeftBackItemHash, zdo.GetInt(s_slotKeys[3], 0));
  }

  private void Rebuild(ref GameObject instance, ref int current, int hash)
  {
    if (hash == current) return;
    Destroy(instance);
    current = hash;
    instance = ItemModel(ObjectDB.instance.GetItemPrefab(hash), transform);
  }

  // a copy of the prefab's "attach" child, which holds the item's model
  internal static GameObject ItemModel(GameObject prefab, Transform parent)
  {
    var attach = prefab != null ? prefab.transform.Find("attach") : null;
    return attach != null ? Instantiate(attach.gameObject, parent, false) : null;
  }
}

public class Humanoid : MonoBehaviour
{
  private ItemDrop.ItemData m_rightItem, m_leftItem, m_hiddenRightItem, m_hiddenLeftItem;

  // bows and left-handed two-handers go in the left hand, the rest in the right
  public void EquipItem(ItemDrop.ItemData item)
  {
    var type = item.m_shared.m_itemType;
    if (type == ItemDrop.ItemData.ItemType.Bow || type == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft)
      m_leftItem = item;
    else
      m_rightItem = item;
    m_hiddenRightItem = m_hiddenLeftItem = null;
    SetupVisEquipment();
  }

  public void UnequipItem(ItemDrop.ItemData item)
  {
    if (m_rightItem == item) m_rightItem = null;
    if (m_leftItem == item) m_leftItem = null;
    if (m_hiddenRightItem == item) m_hiddenRightItem = null;
    if (m_hiddenLeftItem == item) m_hiddenLeftItem = null;
    SetupVisEquipment();
  }

  public ItemDrop.ItemData GetHeldItem() => m_rightItem ?? m_leftItem;

  // hidden hand items go on the back
  public void HideHandItems()
  {
    if (GetHeldItem() == null) return;
    (m_hiddenRightItem, m_hiddenLeftItem, m_rightItem, m_leftItem) = (m_rightItem, m_leftItem, null, null);
    SetupVisEquipment();
  }

  public void ShowHandItems()
  {
    (m_rightItem, m_leftItem, m_hiddenRightItem, m_hiddenLeftItem) = (m_hiddenRightItem, m_hiddenLeftItem, null, null);
    SetupVisEquipment();
  }

  public bool HandItemsHidden() => m_hiddenRightItem != null || m_hiddenLeftItem != null;

  private void SetupVisEquipment()
  {
    var vis = GetComponent<VisEquipment>();
    vis.SetItem(VisSlot.HandRight, m_rightItem?.m_dropPrefab);
    vis.SetItem(VisSlot.HandLeft, m_leftItem?.m_dropPrefab);
    vis.SetItem(VisSlot.BackRight, m_hiddenRightItem?.m_dropPrefab);
    vis.SetItem(VisSlot.BackLeft, m_hiddenLeftItem?.m_dropPrefab);
  }
}

public static class Chat
{
  public static bool s_open;
}

public class Player : Humanoid
{
  public static Player m_localPlayer;

  // no player input while the chat is open
  private bool TakeInput() => !Chat.s_open;
}

public class ArmorStand : MonoBehaviour
{
  public List<ArmorStandSlot> m_slots = new List<ArmorStandSlot>
  {
    new ArmorStandSlot { m_slot = VisSlot.HandRight }, new ArmorStandSlot { m_slot = VisSlot.HandLeft },
    new ArmorStandSlot { m_slot = VisSlot.BackRight }, new ArmorStandSlot { m_slot = VisSlot.BackLeft },
  };

  // Puts the item into the first empty slot: its prefab hash under "<slot>_item" and its data by
  // slot in the record, and its model on the stand; false when every slot is taken.
  public bool UseItem(ItemDrop.ItemData item)
  {
    var zdo = GetComponent<ZNetView>().GetZDO();
    for (var slot = 0; slot < m_slots.Count; slot++)
    {
      var key = (slot + "_item").GetStableHashCode();
      if (zdo.GetInt(key, 0) != 0) continue;
      zdo.Set(key, item.m_dropPrefab.name.GetStableHashCode());
      ItemDrop.SaveToZDO(item, zdo, slot);
      GetComponent<VisEquipment>().SetItem(m_slots[slot].m_slot, item.m_dropPrefab);
      return true;
    }
    return false;
  }

  public class ArmorStandSlot
  {
    public VisSlot m_slot;
  }
}

// Shows the one item stored whole in its record.
public class ItemStand : MonoBehaviour
{
  private static readonly int s_itemKey = "item".GetStableHashCode();

  private ZNetView m_nview;
  private GameObject m_visualItem;
  private int m_visualHash;

  private void Awake() => m_nview = GetComponent<ZNetView>();

  // false when the stand holds an item already
  public bool AddItem(ItemDrop.ItemData item)
  {
    var zdo = m_nview.GetZDO();
    if (zdo.GetInt(s_itemKey, 0) != 0) return false;
    zdo.Set(s_itemKey, item.m_dropPrefab.name.GetStableHashCode());
    ItemDrop.SaveToZDO(item, zdo, -1);
    return true;
  }

  public GameObject GetVisualItem() => m_visualItem;

  [MethodImpl(MethodImplOptions.NoInlining)]
  public void UpdateVisual()
  {
    var hash = m_nview.GetZDO().GetInt(s_itemKey, 0);
    if (hash != m_visualHash) SetVisualItem(hash);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void SetVisualItem(int hash)
  {
    Destroy(m_visualItem);
    m_visualHash = hash;
    m_visualItem = VisEquipment.ItemModel(ObjectDB.instance.GetItemPrefab(hash), transform);
  }
}

// The hint bar; its combat hints show while the local player holds a weapon.
public class KeyHints : MonoBehaviour
{
  public GameObject m_combatHints;

  private void Awake()
  {
    m_combatHints = new GameObject("CombatHints");
    m_combatHints.transform.SetParent(transform, false);
    var keyboard = Child(m_combatHints.transform, "Keyboard");
    var block = Child(keyboard, "Block");
    Child(block, "Text").gameObject.AddComponent<TextMeshProUGUI>().text = "Block";
    Child(Child(block, "key_bkg"), "Key").gameObject.AddComponent<TextMeshProUGUI>().text = "Mouse 2";
  }

  private static Transform Child(Transform parent, string name)
  {
    var child = new GameObject(name).transform;
    child.SetParent(parent, false);
    return child;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public void UpdateHints()
  {
    var player = Player.m_localPlayer;
    m_combatHints.SetActive(player != null && player.GetHeldItem() != null);
  }
}

public class MessageHud : MonoBehaviour
{
  public static MessageHud instance;

  public enum MessageType { Center }

  private void Awake() => instance = this;

  public void ShowMessage(MessageType type, string text) => System.Console.WriteLine($"[{type} message] {text}");
}

public static class ZInput
{
  private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

  // the host's word on which keys went down this frame (and are held)
  public static void SetKeysDown(IEnumerable<KeyCode> keys)
  {
    s_down.Clear();
    s_down.UnionWith(keys);
  }

  public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);

  public static bool GetKey(KeyCode key) => s_down.Contains(key);
}
