// Stand-in for Valheim's vanilla content (the items, status effects and English words the panel reads),
// written from DemigodPanel's callers; a small sample with the game's item and skill types, blank icons.
using System.Collections.Generic;
using UnityEngine;
using Type = ItemDrop.ItemData.ItemType;
using Skill = Skills.SkillType;

internal static class Vanilla
{
    // Prefab name, name token, English name, item type, skill.
    private static readonly (string Prefab, string Token, string English, Type Type, Skill Skill)[] Items =
    {
        ("PlayerUnarmed", "$item_unarmed", "Unarmed", Type.OneHandedWeapon, Skill.Unarmed),
        ("SwordIron", "$item_sword_iron", "Iron sword", Type.OneHandedWeapon, Skill.Swords),
        ("KnifeFlint", "$item_knife_flint", "Flint knife", Type.OneHandedWeapon, Skill.Knives),
        ("KnifeSkollAndHati", "$item_knife_skollandhati", "Skoll and Hati", Type.TwoHandedWeaponLeft, Skill.Knives),
        ("Club", "$item_club", "Club", Type.OneHandedWeapon, Skill.Clubs),
        ("SledgeIron", "$item_sledge_iron", "Iron sledge", Type.TwoHandedWeapon, Skill.Clubs),
        ("AtgeirIron", "$item_atgeir_iron", "Iron atgeir", Type.TwoHandedWeapon, Skill.Polearms),
        ("AtgeirHimminAfl", "$item_atgeir_himminafl", "Himminafl", Type.TwoHandedWeapon, Skill.Polearms),
        ("SpearBronze", "$item_spear_bronze", "Bronze spear", Type.OneHandedWeapon, Skill.Spears),
        ("AxeIron", "$item_axe_iron", "Iron axe", Type.OneHandedWeapon, Skill.Axes),
        ("Battleaxe", "$item_battleaxe", "Battleaxe", Type.TwoHandedWeapon, Skill.Axes),
        ("Bow", "$item_bow", "Crude bow", Type.Bow, Skill.Bows),
        ("CrossbowArbalest", "$item_crossbow_arbalest", "Arbalest", Type.Bow, Skill.Crossbows),
        ("StaffIceShards", "$item_stafficeshards", "Staff of frost", Type.TwoHandedWeapon, Skill.ElementalMagic),
        ("StaffFireball", "$item_stafffireball", "Staff of embers", Type.TwoHandedWeapon, Skill.ElementalMagic),
        ("PickaxeIron", "$item_pickaxe_iron", "Iron pickaxe", Type.TwoHandedWeapon, Skill.Pickaxes),
        ("Torch", "$item_torch", "Torch", Type.Torch, Skill.Clubs),
        ("ShieldWood", "$item_shield_wood", "Wood shield", Type.Shield, Skill.Blocking),
        ("HelmetIron", "$item_helmet_iron", "Iron helmet", Type.Helmet, Skill.None),
        ("ArmorIronChest", "$item_chest_iron", "Iron scale mail", Type.Chest, Skill.None),
        ("ArmorIronLegs", "$item_legs_iron", "Iron greaves", Type.Legs, Skill.None),
        ("HelmetLeather", "$item_helmet_leather", "Leather helmet", Type.Helmet, Skill.None),
        ("ArmorLeatherChest", "$item_chest_leather", "Leather tunic", Type.Chest, Skill.None),
        ("ArmorLeatherLegs", "$item_legs_leather", "Leather pants", Type.Legs, Skill.None),
        ("HelmetFenring", "$item_helmet_fenring", "Fenris hood", Type.Helmet, Skill.None),
        ("ArmorFenringChest", "$item_chest_fenring", "Fenris coat", Type.Chest, Skill.None),
        ("ArmorFenringLegs", "$item_legs_fenring", "Fenris leggings", Type.Legs, Skill.None),
        ("HelmetBerserker", "$item_helmet_berserker", "Berserkir hood", Type.Helmet, Skill.None),
        ("ArmorBerserkerChest", "$item_chest_berserker", "Berserkir harness", Type.Chest, Skill.None),
        ("ArmorBerserkerLegs", "$item_legs_berserker", "Berserkir leggings", Type.Legs, Skill.None),
        ("CapeWolf", "$item_cape_wolf", "Wolf fur cape", Type.Shoulder, Skill.None),
        ("CapeFeather", "$item_cape_feather", "Feather cape", Type.Shoulder, Skill.None),
        ("Hammer", "$item_hammer", "Hammer", Type.Tool, Skill.None),
        ("Raspberry", "$item_raspberries", "Raspberries", Type.Consumable, Skill.None),
        ("TrophyEikthyr", "$item_trophy_eikthyr", "Eikthyr trophy", Type.Trophy, Skill.None),
        ("TrophyTheElder", "$item_trophy_elder", "The Elder trophy", Type.Trophy, Skill.None),
        ("TrophyBonemass", "$item_trophy_bonemass", "Bonemass trophy", Type.Trophy, Skill.None),
        ("TrophyDragonQueen", "$item_trophy_dragonqueen", "Moder trophy", Type.Trophy, Skill.None),
        ("TrophyGoblinKing", "$item_trophy_goblinking", "Yagluth trophy", Type.Trophy, Skill.None),
        ("TrophySeekerQueen", "$item_trophy_seekerqueen", "The Queen trophy", Type.Trophy, Skill.None),
        ("TrophyFader", "$item_trophy_fader", "Fader trophy", Type.Trophy, Skill.None),
    };

    // Status effect object name, English name (token "$se_<name lower-cased>_name").
    private static readonly (string Name, string English)[] Effects =
    {
        ("Lightning", "Shocked"), ("Burning", "Burning"), ("Frost", "Freezing"), ("Poison", "Poisoned"), ("Spirit", "Spirit"),
        ("SlowFall", "Slow fall"),
        ("Potion_bzerker", "Berserker mead"), ("Potion_health_lingering", "Lingering healing"),
        ("SetEffect_FenringArmor", "Fenris set"), ("SetEffect_BerserkerArmor", "Berserkir set"),
    };

    private static readonly Dictionary<string, string> OtherWords = new Dictionary<string, string>
    {
        { "inventory_immune", "Immune" }, { "inventory_veryresistant", "Very resistant" },
        { "inventory_resistant", "Resistant" }, { "inventory_slightlyresistant", "Slightly resistant" },
        { "inventory_weak", "Weak" }, { "inventory_veryweak", "Very weak" }, { "inventory_slightlyweak", "Slightly weak" },
        { "button_mouse0", "Left mouse button" }, { "button_mouse1", "Right mouse button" }, { "button_mouse2", "Middle mouse button" },
        { "piece_workbench", "Workbench" }, { "piece_forge", "Forge" }, { "piece_cauldron", "Cauldron" },
        { "enemy_troll", "Troll" },
        // the materials Norse Demigods' recipes ask for
        { "item_stone", "Stone" }, { "item_resin", "Resin" }, { "item_freezegland", "Freeze gland" },
        { "item_crystal", "Crystal" }, { "item_morgenheart", "Morgen heart" }, { "item_eitr", "Refined eitr" },
        { "item_iron", "Iron" }, { "item_coal", "Coal" }, { "item_honey", "Honey" }, { "item_dandelion", "Dandelion" },
        { "item_wolfclaw", "Wolf claw" }, { "item_wolffang", "Wolf fang" }, { "item_ancientseed", "Ancient seed" },
        { "item_thistle", "Thistle" }, { "item_bonefragments", "Bone fragments" }, { "item_ectoplasm", "Ectoplasm" },
        { "item_dragontear", "Dragon tear" }, { "item_feathers", "Feathers" }, { "item_serpentscale", "Serpent scale" },
        { "item_surtlingcore", "Surtling core" }, { "item_hardantler", "Hard antler" },
    };

    /// <summary>The game's English table, keys without the '$'.</summary>
    internal static void AddEnglish(Dictionary<string, string> words)
    {
        foreach (var item in Items) words[item.Token.Substring(1)] = item.English;
        foreach (var se in Effects) words[Token(se.Name).Substring(1)] = se.English;
        foreach (KeyValuePair<string, string> w in OtherWords) words[w.Key] = w.Value;
    }

    private static string Token(string effect) => "$se_" + effect.ToLowerInvariant() + "_name";

    /// <summary>A blank 64x64 icon under that name.</summary>
    internal static Sprite Icon(string name)
    {
        Sprite icon = Sprite.Create(new Texture2D(64, 64) { name = name }, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
        icon.name = name;
        return icon;
    }

    internal static void Fill(ObjectDB db)
    {
        foreach (var se in Effects)
        {
            // These are plain StatusEffect objects with only a name, a name token and a blank
            // icon. The game's effects are subclasses that carry real stats and behaviour.
            StatusEffect effect = ScriptableObject.CreateInstance<StatusEffect>();
            effect.name = se.Name;
            effect.m_name = Token(se.Name);
            effect.m_icon = Icon(se.Name);
            db.m_StatusEffects.Add(effect);
        }
        foreach (var item in Items) db.CreateItem(item.Prefab, item.Token, item.Type, item.Skill);

        ItemDrop.ItemData.SharedData S(string prefab) => db.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared;
        S("PlayerUnarmed").m_damages.m_blunt = 5f;
        S("SwordIron").m_damages.m_slash = 55f;
        S("KnifeFlint").m_damages.m_slash = 10f;
        S("KnifeSkollAndHati").m_damages.m_pierce = 40f;
        S("Club").m_damages.m_blunt = 12f;
        S("SledgeIron").m_damages.m_blunt = 35f;
        S("AtgeirIron").m_damages.m_pierce = 55f;
        S("AtgeirHimminAfl").m_damages.m_pierce = 70f;
        S("AtgeirHimminAfl").m_damages.m_lightning = 35f;
        S("SpearBronze").m_damages.m_pierce = 35f;
        S("AxeIron").m_damages.m_slash = 40f;
        S("Battleaxe").m_damages.m_slash = 70f;
        S("Bow").m_damages.m_pierce = 22f;
        S("CrossbowArbalest").m_damages.m_pierce = 110f;
        S("StaffIceShards").m_damages.m_frost = 30f;         // a frost staff: frost is most of its damage
        S("StaffIceShards").m_damages.m_pierce = 5f;
        S("StaffFireball").m_damages.m_fire = 80f;
        S("StaffFireball").m_damages.m_blunt = 20f;
        S("PickaxeIron").m_damages.m_pierce = 28f;
        S("Torch").m_damages.m_fire = 15f;
        foreach (string heavy in new[] { "HelmetIron", "ArmorIronChest", "ArmorIronLegs" })
        {
            S(heavy).m_armor = 14f;
            S(heavy).m_movementModifier = -0.05f;
        }
        foreach (string light in new[] { "HelmetLeather", "ArmorLeatherChest", "ArmorLeatherLegs" }) S(light).m_armor = 2f;
        foreach (string piece in new[] { "HelmetFenring", "ArmorFenringChest", "ArmorFenringLegs" })
            Set(S(piece), "fenring", db.GetStatusEffect("SetEffect_FenringArmor".GetStableHashCode()));
        foreach (string piece in new[] { "HelmetBerserker", "ArmorBerserkerChest", "ArmorBerserkerLegs" })
            Set(S(piece), "berserker", db.GetStatusEffect("SetEffect_BerserkerArmor".GetStableHashCode()));
        S("CapeWolf").m_damageModifiers.Add(new HitData.DamageModPair { m_type = HitData.DamageType.Frost, m_modifier = HitData.DamageModifier.Resistant });
        S("CapeFeather").m_movementModifier = 0.05f;
        // The hammer gets an empty PieceTable with no pieces in it; the game's hammer table lists
        // every buildable piece.
        S("Hammer").m_buildPieces = db.GetItemPrefab("Hammer").AddComponent<PieceTable>();
        S("Raspberry").m_maxStackSize = 50;
        foreach (var item in Items) if (item.Type == Type.Trophy) S(item.Prefab).m_maxStackSize = 20;
    }

    private static void Set(ItemDrop.ItemData.SharedData shared, string name, StatusEffect effect)
    {
        // The name argument is ignored: this SharedData has no set name, while the game's items
        // carry one (m_setName) that ties the pieces of a set together.
        shared.m_armor = 10f;
        shared.m_setSize = 3;
        shared.m_setStatusEffect = effect;
    }
}
