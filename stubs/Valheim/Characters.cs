// Stand-in for Valheim's Character, Humanoid, Player and Tameable, written from DemigodPanel's callers;
// no movement, combat or animation: health, eitr, equipment, inventory, skills and status effects.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public string m_name = "";
    public float m_health = 100f;                    // the maximum
    public HitData.DamageModifiers m_damageModifiers;
    // host: the states the game would set while attacking, in a cutscene or teleporting.
    public bool m_inAttack, m_inCutscene, m_teleporting;

    private float? m_currentHealth;
    protected SEMan m_seman;

    public SEMan GetSEMan() => m_seman ??= new SEMan(this);

    public float GetHealth() => m_currentHealth ?? m_health;
    public float GetMaxHealth() => m_health;
    public float GetHealthPercentage() => m_health > 0f ? GetHealth() / m_health : 0f;
    public bool IsDead() => GetHealth() <= 0f;

    // host (and mods): sets the health; reaching 0 is death.
    public void SetHealth(float health)
    {
        bool alive = !IsDead();
        m_currentHealth = Mathf.Clamp(health, 0f, m_health);
        if (alive && IsDead()) OnDeath();
    }

    public void SetMaxHealth(float health) { m_health = health; if (m_currentHealth > health) m_currentHealth = health; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath() { }

    public bool InAttack() => m_inAttack;
    public bool InCutscene() => m_inCutscene;
    public bool IsTeleporting() => m_teleporting;

    /// <summary>Its own modifiers, then (for a humanoid) what it wears, then its status effects.</summary>
    public HitData.DamageModifiers GetDamageModifiers(WeakSpot weakspot = null)
    {
        HitData.DamageModifiers mods = m_damageModifiers;
        ApplyArmorDamageMods(ref mods);
        GetSEMan().ModifyDamageMods(ref mods);
        return mods;
    }

    protected virtual void ApplyArmorDamageMods(ref HitData.DamageModifiers mods) { }

    // Status effects run down with the frames.
    private void Update() => GetSEMan().Update(Time.deltaTime);
}

public class Humanoid : Character
{
    public ItemDrop m_unarmedWeapon;
    public ItemDrop.ItemData m_rightItem, m_leftItem, m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem;

    protected Inventory m_inventory;

    public Inventory GetInventory() => m_inventory ??= new Inventory("Inventory", 8, 4);

    /// <summary>The right hand, else a bow-like left hand, else the bare fists.</summary>
    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null) return m_rightItem;
        if (m_leftItem != null && (m_leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow
                                   || m_leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft))
            return m_leftItem;
        return m_unarmedWeapon != null ? m_unarmedWeapon.m_itemData : null;
    }

    public List<ItemDrop.ItemData> GetEquipment()
    {
        var worn = new List<ItemDrop.ItemData>();
        foreach (ItemDrop.ItemData item in new[] { m_rightItem, m_leftItem, m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem })
            if (item != null) worn.Add(item);
        return worn;
    }

    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && GetEquipment().Contains(item);

    /// <summary>Puts the item in the slot its type names; a two-handed item frees the other hand.</summary>
    public bool EquipItem(ItemDrop.ItemData item)
    {
        if (item == null || !item.IsEquipable()) return false;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                UnequipItem(m_leftItem); UnequipItem(m_rightItem); m_rightItem = item; break;
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                UnequipItem(m_leftItem); UnequipItem(m_rightItem); m_leftItem = item; break;
            case ItemDrop.ItemData.ItemType.Shield:
                UnequipItem(m_leftItem); if (TwoHanded(m_rightItem)) UnequipItem(m_rightItem); m_leftItem = item; break;
            case ItemDrop.ItemData.ItemType.Helmet: UnequipItem(m_helmetItem); m_helmetItem = item; break;
            case ItemDrop.ItemData.ItemType.Chest: UnequipItem(m_chestItem); m_chestItem = item; break;
            case ItemDrop.ItemData.ItemType.Legs: UnequipItem(m_legItem); m_legItem = item; break;
            case ItemDrop.ItemData.ItemType.Shoulder: UnequipItem(m_shoulderItem); m_shoulderItem = item; break;
            case ItemDrop.ItemData.ItemType.Utility: UnequipItem(m_utilityItem); m_utilityItem = item; break;
            default:   // one-handed weapons, torches and tools
                UnequipItem(m_rightItem);
                if (m_leftItem != null && m_leftItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield) UnequipItem(m_leftItem);
                m_rightItem = item; break;
        }
        UpdateSetEffects();
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item)
    {
        if (item == null) return;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_helmetItem == item) m_helmetItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_shoulderItem == item) m_shoulderItem = null;
        if (m_utilityItem == item) m_utilityItem = null;
        UpdateSetEffects();
    }

    private static bool TwoHanded(ItemDrop.ItemData item) =>
        item != null && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon;

    // A set's effect holds while at least m_setSize of its pieces are worn.
    private readonly List<StatusEffect> m_setEffects = new List<StatusEffect>();

    private void UpdateSetEffects()
    {
        List<ItemDrop.ItemData> worn = GetEquipment();
        foreach (ItemDrop.ItemData item in worn)
            if (item.m_shared.m_setStatusEffect != null && !m_setEffects.Contains(item.m_shared.m_setStatusEffect))
                m_setEffects.Add(item.m_shared.m_setStatusEffect);
        foreach (StatusEffect set in m_setEffects.ToArray())
        {
            int pieces = 0, size = 1;
            foreach (ItemDrop.ItemData item in worn)
                if (item.m_shared.m_setStatusEffect == set) { pieces++; size = Mathf.Max(1, item.m_shared.m_setSize); }
            bool on = GetSEMan().HaveStatusEffect(set.NameHash());
            if (pieces >= size) { if (!on) GetSEMan().AddStatusEffect(set); continue; }
            if (on) GetSEMan().RemoveStatusEffect(set.NameHash());
            m_setEffects.Remove(set);
        }
    }

    protected override void ApplyArmorDamageMods(ref HitData.DamageModifiers mods)
    {
        foreach (ItemDrop.ItemData item in GetEquipment()) mods.Apply(item.m_shared.m_damageModifiers);
    }

    /// <summary>
    /// Consumables are eaten (one leaves the inventory and its status effect starts); wearables are
    /// put on, or taken off when already worn.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (item == null) return;
        inventory ??= GetInventory();
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
        {
            if (!inventory.ContainsItem(item)) return;
            if (item.m_shared.m_consumeStatusEffect != null) GetSEMan().AddStatusEffect(item.m_shared.m_consumeStatusEffect, true);
            inventory.RemoveItem(item, 1);
        }
        else if (item.IsEquipable())
        {
            if (IsItemEquiped(item)) UnequipItem(item); else EquipItem(item);
        }
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;   // host: set to the player the game is played as

    public Skills m_skills = new Skills();
    public HashSet<string> m_trophies = new HashSet<string>();
    public float m_eitr;
    public readonly List<string> m_messages = new List<string>();   // host: what the player was told

    /// <summary>Building: a tool with build pieces in the right hand.</summary>
    public bool InPlaceMode() => m_rightItem != null && m_rightItem.m_shared.m_buildPieces != null;

    /// <summary>Whether the player acts on input: not while a mod's window blocks the game's input.</summary>
    public bool TakeInput() => !Jotunn.Managers.GUIManager.InputBlocked;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) =>
        m_messages.Add(msg);
}

public class Tameable : MonoBehaviour
{
    public ZNetView m_nview;
}

public class WeakSpot : MonoBehaviour { }
