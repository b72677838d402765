// Stand-in for the game's content: its item prefabs, built in code with plain boxes for meshes
// and placed under an inactive holder, so that they stay prefabs that never run. The two staffs
// can take a look, the sword can't, and five weapons serve as donors of looks' effects; the
// looks Bleeding and Primal have no donor here.
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;
using ShapeType = UnityEngine.ParticleSystemShapeType;
using SkillType = Skills.SkillType;

/// <summary>
/// Load builds every item prefab under one inactive holder, whose ObjectDB becomes
/// ObjectDB.instance; each later call replaces that instance. Each prefab's ItemDrop data points
/// back at the prefab and is indexed by the stable hash of its name. Each prefab also gets an
/// "attach" child, which VisEquipment copies as the shown model. That child holds boxes that stand
/// in for meshes, along with particle systems and lights that serve as effects.
/// </summary>
public static class GameContent
{
  // Builds the item prefabs into a new ObjectDB.instance.
  public static void Load()
  {
    var holder = new GameObject("ObjectDB");
    holder.SetActive(false);
    var db = ObjectDB.instance = holder.AddComponent<ObjectDB>();

    var orb = Item(db, "StaffOrbofAhri", "Elemental staff", ItemType.TwoHandedWeapon, SkillType.ElementalMagic);
    Box(orb, "shaft", new Vector3(0, 0.8f, 0), new Vector3(0.05f, 0.8f, 0.05f)).localScale = new Vector3(1, 2, 1);
    Box(orb, "orb", new Vector3(0, 1.7f, 0), new Vector3(0.2f, 0.2f, 0.2f));

    var blood = Item(db, "StaffThunderBlood", "Blood staff", ItemType.TwoHandedWeapon, SkillType.BloodMagic);
    Box(blood, "shaft", new Vector3(0, 0.7f, 0), new Vector3(1.6f, 0.06f, 0.06f), readable: false)
        .localRotation = Quaternion.Euler(0, 0, 90);

    var sword = Item(db, "SwordIron", "Iron sword", ItemType.OneHandedWeapon, SkillType.Swords);
    Box(sword, "blade", new Vector3(0, 0.55f, 0), new Vector3(0.05f, 0.9f, 0.01f));

    var atgeir = Item(db, "AtgeirGold_FrostFire", "Frostfire atgeir", ItemType.TwoHandedWeapon, SkillType.Polearms);
    Box(atgeir, "shaft", new Vector3(0, 1, 0), new Vector3(0.05f, 2, 0.05f));
    var head = Box(atgeir, "head", new Vector3(0, 2.2f, 0), new Vector3(0.1f, 0.4f, 0.02f));
    Fx(head, "flames", new Vector3(0, 0.2f, 0), 40, ShapeType.Sphere);
    var swirls = Fx(atgeir, "Swirls", new Vector3(0, 1.6f, 0), 20, ShapeType.Cone);
    var shape = swirls.shape;
    shape.rotation = new Vector3(-60, 0, 0);
    var motion = swirls.velocityOverLifetime;
    motion.enabled = true;
    motion.z = 0.5f;
    motion.radial = 0.2f;
    var main = swirls.main;
    main.startSpeed = 0.3f;
    main.startLifetime = 1;
    Light(atgeir, "light", new Vector3(0, 2.2f, 0));

    var spear = Item(db, "SpearGold_BloodLightning", "Thunderblood spear", ItemType.OneHandedWeapon, SkillType.Spears);
    Box(spear, "shaft", new Vector3(0, 0, -0.5f), new Vector3(0.04f, 0.04f, 2));
    Fx(spear, "Sparcs", new Vector3(0, 0, -1.5f), 25, ShapeType.Sphere);
    var lightning = Fx(spear, "Lightning", new Vector3(0, 0, -0.8f), 15, ShapeType.Cone);
    lightning.transform.localRotation = Quaternion.Euler(0, 180, 0);
    main = lightning.main;
    main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 1.5f);
    main.startSpeed = 0.2f;
    Burst(lightning, 3);

    var splitner = Item(db, "SpearSplitner_Lightning", "Storm spear", ItemType.OneHandedWeapon, SkillType.Spears);
    Box(splitner, "shaft", new Vector3(0, 0, -0.6f), new Vector3(0.05f, 0.05f, 2.2f));
    Fx(splitner, "Lightning", new Vector3(0, 0, -1), 12, ShapeType.Sphere);
    Fx(splitner, "Sparcs", new Vector3(0, 0, -1.7f), 20, ShapeType.Sphere);

    var dyrnwyn = Item(db, "SwordDyrnwyn", "Dyrnwyn", ItemType.OneHandedWeapon, SkillType.Swords);
    Box(dyrnwyn, "blade", new Vector3(0, 0.6f, 0), new Vector3(0.06f, 1, 0.02f));
    Box(dyrnwyn, "grip", Vector3.zero, new Vector3(0.03f, 0.2f, 0.03f));
    shape = Fx(dyrnwyn, "flames", new Vector3(0, 0.6f, 0), 50, ShapeType.Box).shape;
    shape.scale = new Vector3(0.05f, 1, 0.02f);
    Burst(Fx(dyrnwyn, "embers", new Vector3(0, 1, 0), 8, ShapeType.Sphere), 5);
    Light(dyrnwyn, "glow", new Vector3(0, 0.8f, 0));

    var mace = Item(db, "MaceSilver", "Frostner", ItemType.OneHandedWeapon, SkillType.Clubs);
    Box(mace, "handle", new Vector3(0, 0.4f, 0), new Vector3(0.04f, 0.8f, 0.04f));
    Box(mace, "head", new Vector3(0, 0.9f, 0), new Vector3(0.2f, 0.2f, 0.2f));
    Fx(mace, "soft cloud", new Vector3(0, 0.9f, 0), 10, ShapeType.Sphere);
    Fx(mace, "snow", new Vector3(0, 1, 0), 6, ShapeType.Box);
  }

  // an item prefab with an ItemDrop; returns its "attach" child, where the model goes
  private static Transform Item(ObjectDB db, string name, string shownName, ItemType type, SkillType skill)
  {
    var prefab = new GameObject(name);
    prefab.transform.SetParent(db.transform, false);
    var data = prefab.AddComponent<ItemDrop>().m_itemData;
    data.m_dropPrefab = prefab;
    data.m_shared = new ItemDrop.ItemData.SharedData { m_name = shownName, m_itemType = type, m_skillType = skill };
    db.AddItem(prefab);
    return Child(prefab.transform, "attach", Vector3.zero);
  }

  private static Transform Child(Transform parent, string name, Vector3 position)
  {
    var child = new GameObject(name).transform;
    child.SetParent(parent, false);
    child.localPosition = position;
    return child;
  }

  // a box mesh of the given size around its object's origin
  private static Transform Box(Transform parent, string name, Vector3 position, Vector3 size, bool readable = true)
  {
    var box = Child(parent, name, position);
    box.gameObject.AddComponent<MeshFilter>().sharedMesh =
        new Mesh { bounds = new Bounds(Vector3.zero, size), isReadable = readable };
    box.gameObject.AddComponent<MeshRenderer>();
    return box;
  }

  private static ParticleSystem Fx(Transform parent, string name, Vector3 position, float rate, ShapeType type)
  {
    var system = Child(parent, name, position).gameObject.AddComponent<ParticleSystem>();
    var emission = system.emission;
    emission.rateOverTimeMultiplier = rate;
    var shape = system.shape;
    shape.shapeType = type;
    return system;
  }

  private static void Burst(ParticleSystem system, short count)
  {
    var emission = system.emission;
    emission.burstCount = 1;
    emission.SetBurst(0, new ParticleSystem.Burst(0, count));
  }

  private static void Light(Transform parent, string name, Vector3 position) =>
      Child(parent, name, position).gameObject.AddComponent<Light>();
}
