using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace DeepNorthStaffVisuals
{
  // Puts the looks on the held and back weapon models that VisEquipment.CustomUpdate builds,
  // once per model instance and look.
  [HarmonyPatch]
  internal static class Dresser
  {
    /// <summary>
    /// This is the key under which the look code is stored in each player's networked record.
    /// </summary>
    private static readonly int s_lookKey = "DeepNorthStaffVisuals".GetStableHashCode();
    private static AccessTools.FieldRef<VisEquipment, GameObject>[] s_models;
    private static AccessTools.FieldRef<VisEquipment, int>[] s_hashes;
    private static AccessTools.FieldRef<VisEquipment, ZNetView> s_nview;
    private static AccessTools.FieldRef<Humanoid, ItemDrop.ItemData>[] s_items;

    // resolves the game's private fields once, before patching
    private static bool Prepare()
    {
      s_models = new[]
      {
        AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_rightItemInstance"),
        AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_leftItemInstance"),
        AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_rightBackItemInstance"),
        AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_leftBackItemInstance"),
      };
      s_hashes = new[]
      {
        AccessTools.FieldRefAccess<VisEquipment, int>("m_currentRightItemHash"),
        AccessTools.FieldRefAccess<VisEquipment, int>("m_currentLeftItemHash"),
        AccessTools.FieldRefAccess<VisEquipment, int>("m_currentRightBackItemHash"),
        AccessTools.FieldRefAccess<VisEquipment, int>("m_currentLeftBackItemHash"),
      };
      s_nview = AccessTools.FieldRefAccess<VisEquipment, ZNetView>("m_nview");
      s_items = new[]
      {
        AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_rightItem"),
        AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_leftItem"),
        AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_hiddenRightItem"),
        AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_hiddenLeftItem"),
      };
      return true;
    }

    // Any failure switches the looks off until the next reset, logged once.
    [HarmonyPatch(typeof(VisEquipment), "CustomUpdate")]
    [HarmonyPostfix]
    private static void CustomUpdate(VisEquipment __instance)
    {
      // Once a failure has happened, updates are skipped until Reset clears the flag.
      if (s_updateOff) return;
      try
      {
        CheckLook(__instance);
      }
      catch (Exception ex)
      {
        // This stops the same exception from being raised on every frame.
        s_updateOff = true;
        Plugin.ErrorOnce("update", "Looks stop changing until the next world (a game update?): " + ex);
      }
    }

    private static ConditionalWeakTable<GameObject, Worn> s_worn =
        new ConditionalWeakTable<GameObject, Worn>();

    // An armor stand's looks per model, read from its slots' item notes and kept until the
    // record's data revision changes.
    private class StandLooks
    {
      public ArmorStand Stand;
      public readonly string[] ByModel = new string[4];
      public bool Read;
      public uint Revision;
    }
    private static ConditionalWeakTable<VisEquipment, StandLooks> s_stands =
        new ConditionalWeakTable<VisEquipment, StandLooks>();

    // The local player publishes the look of the item on show in its record; every player's
    // models are dressed with the look read from there.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void CheckLook(VisEquipment vis)
    {
      // Both armor stands and players are handled, but only models marked as players.
      if (!vis.m_isPlayer || ObjectDB.instance == null) return;
      var netView = s_nview(vis);
      var record = netView != null ? netView.GetZDO() : null;
      if (record == null) return;
      if (vis.m_isArmorStand) { CheckArmorStand(vis, record); return; }
      if (IsLocalPlayer(vis))
      {
        // A null item, or a note with no look, gives the plain look's code. The record is written
        // only on a change, so unchanged frames send no network update.
        var look = Looks.Code(Looks.FromNote(StaffOnShow()?.m_customData));
        if (record.GetInt(s_lookKey, 0) != look) record.Set(s_lookKey, look);
      }
      // A remote player whose record has no key reads 0, the same as what the local player
      // publishes for no look.
      var saved = Looks.FromCode(record.GetInt(s_lookKey, 0));
      for (var i = 0; i < s_models.Length; i++) WearModel(vis, i, saved);
    }

    // Each model of an armor stand shows the look noted on the item in its slot.
    private static void CheckArmorStand(VisEquipment vis, ZDO record)
    {
      var stand = s_stands.GetValue(vis, v => new StandLooks {
        Stand = v.GetComponentInParent<ArmorStand>() });
      if (stand.Stand == null) return;
      // The stand's record is read again only when its data revision changes.
      if (!stand.Read || stand.Revision != record.DataRevision)
      {
        // Slots that are empty or do not map to a model default to Plain, which removes any
        // earlier copies.
        for (var i = 0; i < stand.ByModel.Length; i++) stand.ByModel[i] = Looks.Plain;
        var slots = stand.Stand.m_slots;
        for (var slot = 0; slot < slots.Count; slot++)
        {
          var model = Array.IndexOf(s_modelSlots, slots[slot].m_slot);
          // A zero item hash stands for an empty slot, and its notes are not loaded.
          if (model >= 0 && record.GetInt(("" + slot + "_item").GetStableHashCode(), 0) != 0)
            stand.ByModel[model] = Looks.FromNote(NotesOf(record, slot));
        }
        stand.Read = true;
        stand.Revision = record.DataRevision;
      }
      for (var i = 0; i < s_models.Length; i++) WearModel(vis, i, stand.ByModel[i]);
    }

    // the customData of the item held in an armor stand's slot
    internal static Dictionary<string, string> NotesOf(ZDO record, int slot)
    {
      // This is a throwaway item that exists only to decode the slot's stored customData.
      var item = new ItemDrop.ItemData();
      ItemDrop.LoadFromZDO(item, record, slot);
      return item.m_customData;
    }

    // dresses model i, if present, from its current item's prefab
    private static void WearModel(VisEquipment vis, int i, string look)
    {
      var model = s_models[i](vis);
      if (model != null) Wear(model, ObjectDB.instance.GetItemPrefab(s_hashes[i](vis)), look);
    }

    // puts the look on one model (no-op when it already wears it)
    internal static void Wear(GameObject model, GameObject prefab, string look)
    {
      // Entries are weak-keyed on the model instance. A rebuilt model counts as a new key and is
      // dressed again.
      var worn = s_worn.GetOrCreateValue(model);
      if (worn.Look == look) return;
      // The look is recorded before dressing, so a model that fails is not tried again on every
      // frame and stays plain.
      worn.Look = look;
      try
      {
        Dress(model.transform, prefab, look);
      }
      catch (Exception ex)
      {
        Plugin.ErrorOnce("dress", "Couldn't put the look on a weapon (it stays plain): " + ex);
      }
    }

    private class Worn { public string Look; }

    private static bool IsLocalPlayer(VisEquipment vis)
    {
      var player = Player.m_localPlayer;
      return player != null && vis.gameObject == player.gameObject;
    }

    // the local player's first held or hidden item that can take a look
    private static ItemDrop.ItemData StaffOnShow()
    {
      var player = Player.m_localPlayer;
      if (player == null) return null;
      foreach (var slot in s_items)
      {
        var item = slot(player);
        // The order is right, left, hidden right, hidden left, so a held weapon comes before a
        // sheathed one.
        if (item != null && EffectKit.LookKind(item.m_dropPrefab) != Kind.None) return item;
      }
      return null;
    }

    // steps the shown item's look and shows the result
    internal static void OnKey()
    {
      if (s_updateOff) return;
      var item = StaffOnShow();
      if (item == null) return;
      // Only looks that have a donor weapon are offered by the step.
      var look = Looks.StepNote(item.m_customData, EffectKit.IsAvailable);
      if (MessageHud.instance != null)
        MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, look);
    }

    internal static void Reset()
    {
      // Fresh tables make every model dress again and every stand be read again.
      s_worn = new ConditionalWeakTable<GameObject, Worn>();
      s_stands = new ConditionalWeakTable<VisEquipment, StandLooks>();
      s_updateOff = false;
    }

    private static readonly VisSlot[] s_modelSlots =
        { VisSlot.HandRight, VisSlot.HandLeft, VisSlot.BackRight, VisSlot.BackLeft };
    private static bool s_updateOff;

    // whether the local player has a model (hands only, or also the back) that can take a look
    internal static bool HasLookable(bool handsOnly)
    {
      if (s_updateOff) return false;
      var vis = LocalVisEquipment();
      if (vis == null || ObjectDB.instance == null) return false;
      // The first two entries are the hand models.
      for (var i = 0; i < (handsOnly ? 2 : s_models.Length); i++)
        if (s_models[i](vis) != null
            && EffectKit.LookKind(ObjectDB.instance.GetItemPrefab(s_hashes[i](vis))) != Kind.None)
          return true;
      return false;
    }

    private static VisEquipment LocalVisEquipment()
    {
      var player = Player.m_localPlayer;
      return player != null ? player.GetComponent<VisEquipment>() : null;
    }

    // Each weapon is dressed from its own prefab: its kind and any per-weapon fix choose the
    // donor, and the fit maps the donor's frame onto the model's.
    private static void Dress(Transform model, GameObject prefab, string look)
    {
      // a changed look replaces the earlier copies
      foreach (Transform child in model)
        if (child.name == EffectKit.Container) UnityEngine.Object.Destroy(child.gameObject);
      if (look == Looks.Plain) return;

      var kind = EffectKit.LookKind(prefab);
      if (kind == Kind.None) return;
      var fix = Fixes.For(prefab.name, look);
      // A fix's donor kind takes the place of the weapon's own kind when it names one.
      var donor = EffectKit.DonorFor(look, fix != null && fix.DonorKind != Kind.None
          ? fix.DonorKind : kind);
      if (donor == null || !EffectKit.ModelFrameOf(model, kind, out var frame, out var main)) return;
      var fit = new Fit(donor.Frame, frame, WeaponKinds.GameEffectStart(donor.Kind),
          WeaponKinds.EffectStart(kind), fix);
      var surface = main.GetComponent<MeshRenderer>();
      // With no usable surface, emitters that follow the weapon are stretched rather than traced.
      if (surface == null || !EffectKit.CanEmitFrom(model, main)) surface = null;

      var container = new GameObject(EffectKit.Container);
      // The container is inactive while parts are copied and moved, so the systems start playing
      // only once they are in place.
      container.SetActive(false);
      container.transform.SetParent(model, false);
      foreach (var part in donor.Parts)
        Copier.Copy(part, donor.Model, container.transform, fit, surface,
            Looks.RateBoost(look), Looks.RingRate(look), Looks.RingLife(look));
      container.SetActive(true);
    }
  }
}
