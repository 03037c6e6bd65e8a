// Stand-in for Valheim's ObjectDB, Recipe, Piece and CraftingStation, written from DemigodPanel's callers;
// a plain registry of item prefabs, recipes and status effects.
using System.Collections.Generic;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private GameObject m_prefabRoot;

    private void Awake() => instance = this;

    /// <summary>The item prefab by its object name (e.g. "SwordIron").</summary>
    public GameObject GetItemPrefab(string name)
    {
        foreach (GameObject prefab in m_items)
            if (prefab != null && prefab.name == name) return prefab;
        return null;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_StatusEffects)
            if (se != null && se.NameHash() == nameHash) return se;
        return null;
    }

    // host (and mods): a new item prefab under that name, kept out of the scene, with an icon; the rest of
    // its shared data is the caller's to fill.
    public ItemDrop CreateItem(string prefabName, string token, ItemDrop.ItemData.ItemType type, Skills.SkillType skill = Skills.SkillType.None)
    {
        if (m_prefabRoot == null)
        {
            m_prefabRoot = new GameObject("Prefabs");
            m_prefabRoot.SetActive(false);
            m_prefabRoot.transform.SetParent(transform, false);
        }
        var prefab = new GameObject(prefabName);
        prefab.transform.SetParent(m_prefabRoot.transform, false);
        ItemDrop drop = prefab.AddComponent<ItemDrop>();
        ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
        shared.m_name = token;
        shared.m_itemType = type;
        shared.m_skillType = skill;
        shared.m_icons = new[] { Vanilla.Icon(prefabName) };
        drop.m_itemData.m_dropPrefab = prefab;
        m_items.Add(prefab);
        return drop;
    }

    // host: a fresh ObjectDB.instance holding the vanilla items and status effects the panel reads.
    public static ObjectDB Setup()
    {
        ObjectDB db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
        Vanilla.Fill(db);
        return db;
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}
