/*
 * Sorts an item into a weapon kind from its item type, skill and prefab name, then maps each kind
 * to a fixed sign and to per-kind numbers. KindOf first rejects a fixed list of prefab names. It
 * then rejects any item type other than one-handed, two-handed or left two-handed weapons and
 * bows. Finally it picks the kind from the skill, using a two-handed flag to split swords, clubs
 * and axes. GameEffectStart returns the same values as EffectStart except for Atgeir.
 */
using System;

namespace DeepNorthStaffVisuals
{
    internal enum Kind
    {
        None, Sword, Greatsword, Knife, Axe, Battleaxe, Mace, Sledge, Spear, Atgeir,
        Bow, Crossbow, Staff
    }

    internal static class WeaponKinds
    {
        private static readonly string[] s_notWeapons =
        {
            "Tankard", "TankardAnniversary", "TankardOdin", "Tankard_dvergr",
        };

        public static Kind KindOf(ItemDrop.ItemData.ItemType type, Skills.SkillType skill, string prefabName)
        {
            // The name check runs before the type check, so these prefabs give None even if their
            // type and skill would match a weapon.
            if (Array.IndexOf(s_notWeapons, prefabName) >= 0) return Kind.None;

            switch (type)
            {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                case ItemDrop.ItemData.ItemType.Bow:
                    break;

                default:
                    return Kind.None;
            }

            // Only TwoHandedWeapon counts as two-handed here; TwoHandedWeaponLeft and Bow take the
            // one-handed branch. For example, a Clubs item of type TwoHandedWeaponLeft yields
            // Mace, not Sledge.
            bool twoHanded = type == ItemDrop.ItemData.ItemType.TwoHandedWeapon;
            switch (skill)
            {
                case Skills.SkillType.Swords:        return twoHanded ? Kind.Greatsword : Kind.Sword;
                case Skills.SkillType.Knives:        return Kind.Knife;
                case Skills.SkillType.Clubs:         return twoHanded ? Kind.Sledge : Kind.Mace;
                case Skills.SkillType.Polearms:      return Kind.Atgeir;
                case Skills.SkillType.Spears:        return Kind.Spear;
                case Skills.SkillType.Axes:          return twoHanded ? Kind.Battleaxe : Kind.Axe;
                case Skills.SkillType.Bows:          return Kind.Bow;
                case Skills.SkillType.Crossbows:     return Kind.Crossbow;
                case Skills.SkillType.ElementalMagic:
                case Skills.SkillType.BloodMagic:    return Kind.Staff;
                // Any other skill yields None, even when the item type passed the check above.
                default:                             return Kind.None;
            }
        }

        private static readonly string[] s_takeLooks =
        {
            "StaffOrbofAhri", "StaffThunderBlood",
        };

        /// <summary>
        /// Matches exact, case-sensitive prefab names, so any name not in the list gives false.
        /// </summary>
        public static bool CanTakeLook(string prefabName) =>
            Array.IndexOf(s_takeLooks, prefabName) >= 0;

        /// <summary>
        /// Spear is the only kind that gives -1.
        /// </summary>
        public static int HeadSign(Kind kind) => kind == Kind.Spear ? -1 : 1;

        public static double EffectStart(Kind kind)
        {
            switch (kind)
            {
                case Kind.Sword:      return 0.210;
                case Kind.Greatsword: return 0.270;
                case Kind.Knife:      return 0.260;
                case Kind.Axe:        return 0.580;
                case Kind.Battleaxe:  return 0.740;
                case Kind.Mace:       return 0.810;
                case Kind.Sledge:     return 0.740;
                case Kind.Spear:      return 0.660;
                case Kind.Atgeir:     return 0.400;
                case Kind.Staff:      return 0.550;
                case Kind.Crossbow:   return 0.690;
                // None, Bow and any kind without a case fall back to 0.0.
                default:              return 0.0;
            }
        }

        public static double GameEffectStart(Kind kind)
        {
            switch (kind)
            {
                // Atgeir is the only override, giving 0.55 here against 0.400 from EffectStart;
                // every other kind gets the same value from both methods.
                case Kind.Atgeir: return 0.55;
                default:          return EffectStart(kind);
            }
        }
    }
}
