// Stand-in for Valheim's ItemDrop (ItemData, SharedData), Inventory and PieceTable, written from
// DemigodPanel's callers; items are plain data, nothing is dropped into a world.
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        // The game's numbering.
        public enum ItemType
        {
            None = 0, Consumable = 2, OneHandedWeapon = 3, Bow = 4, Shield = 5, Helmet = 6, Chest = 7, Legs = 11,
            Trophy = 13, TwoHandedWeapon = 14, Torch = 15, Misc = 16, Shoulder = 17, Utility = 18, Tool = 19,
            TwoHandedWeaponLeft = 22
        }

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public float m_armor;
            public float m_movementModifier;
            public Skills.SkillType m_skillType;
            public HitData.DamageTypes m_damages;
            public List<HitData.DamageModPair> m_damageModifiers = new List<HitData.DamageModPair>();
            public int m_setSize;
            public StatusEffect m_setStatusEffect;
            public StatusEffect m_consumeStatusEffect;
            public PieceTable m_buildPieces;
        }

        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public GameObject m_dropPrefab;
        public SharedData m_shared = new SharedData();   // one per item kind, shared by every copy

        public ItemData Clone() => (ItemData)MemberwiseClone();

        public Sprite GetIcon() =>
            m_shared.m_icons != null && m_shared.m_icons.Length > 0 ? m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)] : null;

        public bool IsEquipable()
        {
            switch (m_shared.m_itemType)
            {
                case ItemType.OneHandedWeapon: case ItemType.Bow: case ItemType.Shield: case ItemType.Helmet:
                case ItemType.Chest: case ItemType.Legs: case ItemType.TwoHandedWeapon: case ItemType.Torch:
                case ItemType.Shoulder: case ItemType.Utility: case ItemType.Tool: case ItemType.TwoHandedWeaponLeft:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>The item's tooltip body: description, then its numbers.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool appending = false)
        {
            // Unlike the game's tooltip, this one ignores crafting, worldLevel and appending. It
            // also lists far less than the game does: no durability and no crafter name.
            SharedData s = item.m_shared;
            Localization loc = Localization.instance;
            var sb = new StringBuilder(256);
            if (s.m_description.Length > 0) sb.Append(loc != null ? loc.Localize(s.m_description) : s.m_description).Append("\n\n");
            if (s.m_maxQuality > 1) sb.Append("Quality: ").Append(qualityLevel).Append('\n');
            sb.Append("Weight: ").Append((s.m_weight * (stackOverride >= 0 ? stackOverride : item.m_stack)).ToString("0.0", CultureInfo.InvariantCulture)).Append('\n');
            float damage = s.m_damages.GetTotalBlockableDamage();
            if (damage > 0f) sb.Append("Damage: ").Append(damage.ToString("0", CultureInfo.InvariantCulture)).Append('\n');
            if (s.m_armor > 0f) sb.Append("Armor: ").Append(s.m_armor.ToString("0", CultureInfo.InvariantCulture)).Append('\n');
            if (s.m_movementModifier != 0f)
                sb.Append("Movement speed: ").Append((s.m_movementModifier * 100f).ToString("+0;-0", CultureInfo.InvariantCulture)).Append("%\n");
            if (s.m_setStatusEffect != null) sb.Append("Set (").Append(s.m_setSize).Append("): ").Append(s.m_setStatusEffect.name).Append('\n');
            return sb.ToString();
        }
    }
}

public class PieceTable : MonoBehaviour { }

public class Inventory
{
    public int m_width, m_height;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    /// <summary>
    /// The name is dropped here, whereas the game's Inventory keeps it.
    /// </summary>
    public Inventory(string name, int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    /// <summary>
    /// The prefab by that name (from ObjectDB) as a new stack, or topped up onto a stack of it with room;
    /// the stack that holds it, null when the prefab is unknown or no slot is free.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool pickedUp = false, bool silent = false)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null) return null;
        // This stub ignores crafterID, crafterName, pickedUp and silent, so no crafter is stored
        // on the item; the game's Inventory records the crafter on the item it adds.
        foreach (ItemDrop.ItemData have in m_inventory)
            if (have.m_dropPrefab == prefab && have.m_quality == quality && have.m_stack + stack <= have.m_shared.m_maxStackSize)
            {
                have.m_stack += stack;
                return have;
            }
        if (m_inventory.Count >= m_width * m_height) return null;
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_stack = Mathf.Min(stack, item.m_shared.m_maxStackSize);
        item.m_quality = quality;
        item.m_variant = variant;
        item.m_dropPrefab = prefab;
        m_inventory.Add(item);
        return item;
    }

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }
}
