// Stand-in for Norse Demigods' items: the runestone, the infusions and their recipes, written from
// DemigodPanel's callers; no art, no models.
using System;
using System.Collections.Generic;
using NorseDemigods.Attributes;
using NorseDemigods.Demigods;
using UnityEngine;

namespace NorseDemigods
{
    public static class NdItems
    {
        public const string Runestone = "DemigodRunestone";
        public const string RunestoneToken = "$item_demigodrunestone";

        // The every-god items and the attribute eating one adds.
        private static readonly Dictionary<string, Type> EveryGod = new Dictionary<string, Type>
        {
            { "InfusedLiquidFrost", typeof(AttributeInfusedLiquidFrost) },
            { "InfusedMorgenHeart", typeof(AttributeInfusedMorgenHeart) },
        };

        /// <summary>Adds ND's items and recipes to ObjectDB once (ND's Jotunn item registration).</summary>
        internal static void Register()
        {
            ObjectDB db = ObjectDB.instance;
            if (db == null || db.GetItemPrefab(Runestone) != null) return;
            Add(db, Runestone, RunestoneToken, null, 0, ("Stone", 10), ("Resin", 5));
            Add(db, "InfusedLiquidFrost", "$item_infusedliquidfrost", "$piece_cauldron", 2, ("FreezeGland", 5), ("Crystal", 2));
            Add(db, "InfusedMorgenHeart", "$item_infusedmorgenheart", "$piece_cauldron", 4, ("MorgenHeart", 1), ("Eitr", 5));
            foreach (DemigodDefaults god in Demigod.DemigodDefaults)
            {
                if (god.InfusionItem == null) continue;
                var recipe = new List<(string, int)>();
                foreach (var pair in god.InfusionRecipe) recipe.Add((pair.Key, pair.Value));
                Add(db, god.InfusionItem, "$item_" + god.InfusionItem.ToLowerInvariant(), "$piece_cauldron", 1, recipe.ToArray());
            }
        }

        private static void Add(ObjectDB db, string prefab, string token, string station, int stationLevel, params (string item, int amount)[] resources)
        {
            ItemDrop item = Prefab(db, prefab, token);
            var recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + prefab;
            recipe.m_item = item;
            recipe.m_enabled = true;
            recipe.m_minStationLevel = stationLevel;
            if (station != null)
            {
                recipe.m_craftingStation = new GameObject(station.TrimStart('$')).AddComponent<CraftingStation>();
                recipe.m_craftingStation.m_name = station;
            }
            var requirements = new List<Piece.Requirement>();
            foreach (var (name, amount) in resources)
                requirements.Add(new Piece.Requirement { m_resItem = db.GetItemPrefab(name)?.GetComponent<ItemDrop>() ?? Prefab(db, name, "$item_" + name.ToLowerInvariant()), m_amount = amount });
            recipe.m_resources = requirements.ToArray();
            db.m_recipes.Add(recipe);
        }

        // A consumable item prefab in ObjectDB, named by its token.
        private static ItemDrop Prefab(ObjectDB db, string prefab, string token)
        {
            ItemDrop item = db.CreateItem(prefab, token, ItemDrop.ItemData.ItemType.Consumable);
            item.m_itemData.m_shared.m_maxStackSize = 20;
            return item;
        }

        /// <summary>
        /// Using one of ND's items: the runestone opens the menu for the local player; an infusion is
        /// eaten when it fits the eater's god (every-god items fit all). False when the item isn't ND's.
        /// </summary>
        internal static bool Use(Humanoid user, Inventory inventory, ItemDrop.ItemData item)
        {
            string prefab = item.m_dropPrefab != null ? item.m_dropPrefab.name : null;
            if (item.m_shared.m_name == RunestoneToken)
            {
                if (user == Player.m_localPlayer) CustomUI.RunestoneMenuOpen(Player.m_localPlayer);
                return true;
            }
            if (prefab == null || !(user is Player player)) return false;
            bool everyGod = EveryGod.TryGetValue(prefab, out Type attribute);
            DemigodDefaults owner = Demigod.DemigodDefaults.Find(d => d.InfusionItem == prefab);
            if (!everyGod && owner == null) return false;

            if (!Helper.TryGetDemigod(player, out Demigod god) || (!everyGod && god.GetType() != owner.Type)
                || god.DynamicAttributes.ContainsKey(everyGod ? attribute : typeof(AttributeInfusedAbilities)))
                return true;   // not for this demigod, or already eaten: kept
            (inventory ?? player.GetInventory()).RemoveItem(item, 1);
            Infuse(god, everyGod ? attribute : typeof(AttributeInfusedAbilities));
            return true;
        }

        internal static void Infuse(Demigod god, Type attribute)
        {
            var added = (DemigodAttribute)Activator.CreateInstance(attribute);
            added.Demigod = god;
            god.DynamicAttributes[attribute] = added;
        }

        /// <summary>Kvasir's infusion: the local Kvasir killing the configured enemy.</summary>
        internal static void Killed(Character victim)
        {
            Player player = Player.m_localPlayer;
            string enemy = DemigodKvasir.EnemyTokenToInfuseAbilities?.Value;
            if (player != null && victim != player && !string.IsNullOrEmpty(enemy) && victim.m_name == enemy
                && Helper.TryGetDemigod(player, out DemigodKvasir god) && !god.DynamicAttributes.ContainsKey(typeof(AttributeInfusedAbilities)))
                Infuse(god, typeof(AttributeInfusedAbilities));
        }

        /// <summary>The spawn gift: a runestone for a player without a god or one.</summary>
        internal static void GiftRunestone(Player player)
        {
            if (Helper.TryGetDemigod(player, out Demigod _)) return;
            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
                if (item.m_shared.m_name == RunestoneToken) return;
            player.GetInventory().AddItem(Runestone, 1, 1, 0, 0L, "", false, false);
        }
    }
}
