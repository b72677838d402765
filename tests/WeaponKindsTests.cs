/*
 * Tests for WeaponKinds. They check how an item type, a skill and a prefab name together give a
 * Kind. They also check per-kind values for head direction and two effect-start fractions.
 */
using DeepNorthStaffVisuals;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;
using SkillType = Skills.SkillType;

public class WeaponKindsTests
{
  [Fact]
  public void KindsFollowTypeAndSkill()
  {
    // The prefab name alone can change the result: "TankardOdin" gives None where "Tankard_Odin"
    // gives Mace.
    Assert.Equal(Kind.None, WeaponKinds.KindOf(ItemType.OneHandedWeapon, SkillType.Clubs, "TankardOdin"));
    Assert.Equal(Kind.Mace, WeaponKinds.KindOf(ItemType.OneHandedWeapon, SkillType.Clubs, "Tankard_Odin"));
    Assert.Equal(Kind.None, WeaponKinds.KindOf(ItemType.None, SkillType.Swords, "SwordIron"));
    // only TwoHandedWeapon counts as two-handed
    Assert.Equal(Kind.Greatsword, WeaponKinds.KindOf(ItemType.TwoHandedWeapon, SkillType.Swords, "x"));
    // TwoHandedWeaponLeft with the Swords skill still counts as a one-handed Sword.
    Assert.Equal(Kind.Sword, WeaponKinds.KindOf(ItemType.TwoHandedWeaponLeft, SkillType.Swords, "x"));
    Assert.Equal(Kind.Battleaxe, WeaponKinds.KindOf(ItemType.TwoHandedWeapon, SkillType.Axes, "x"));
    Assert.Equal(Kind.Bow, WeaponKinds.KindOf(ItemType.Bow, SkillType.Bows, "x"));
    // A magic skill gives Staff whether the item is one- or two-handed.
    Assert.Equal(Kind.Staff, WeaponKinds.KindOf(ItemType.TwoHandedWeapon, SkillType.ElementalMagic, "x"));
    Assert.Equal(Kind.Staff, WeaponKinds.KindOf(ItemType.OneHandedWeapon, SkillType.BloodMagic, "x"));
    Assert.Equal(Kind.None, WeaponKinds.KindOf(ItemType.OneHandedWeapon, SkillType.None, "x"));
  }

  [Fact]
  public void HeadSignAndEffectStarts()
  {
    // The spear alone gets -1 here. Atgeir and even None get 1.
    Assert.Equal(-1, WeaponKinds.HeadSign(Kind.Spear));
    Assert.Equal(1, WeaponKinds.HeadSign(Kind.Atgeir));
    Assert.Equal(1, WeaponKinds.HeadSign(Kind.None));
    // EffectStart and GameEffectStart give different values for the same kind, 0.4 versus 0.55 for
    // an atgeir, while a bow's EffectStart is 0.
    Assert.Equal(0.4, WeaponKinds.EffectStart(Kind.Atgeir));
    Assert.Equal(0.55, WeaponKinds.GameEffectStart(Kind.Atgeir));
    Assert.Equal(0.66, WeaponKinds.GameEffectStart(Kind.Spear));
    Assert.Equal(0.0, WeaponKinds.EffectStart(Kind.Bow));
  }
}
