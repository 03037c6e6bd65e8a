// Stand-in for Valheim's Game, written from DemigodPanel's callers; holds the skill gain rate, and is
// where the host brings the game's singletons and the local player up.
using UnityEngine;

public class Game : MonoBehaviour
{
    public static float m_skillGainRate = 1f;

    // host: the singletons as on entering a world: Localization (English), ZRoutedRpc, ZDOMan, ObjectDB with
    // the vanilla content, and one object holding Game, ZNet, Hud, InventoryGui, Console, Chat and Tutorial.
    public static GameObject Setup()
    {
        if (Localization.instance == null) Localization.instance = new Localization();
        ZRoutedRpc.instance ??= new ZRoutedRpc();
        ZDOMan.instance ??= new ZDOMan();
        ObjectDB.Setup();
        return new GameObject("_GameMain", typeof(Game), typeof(ZNet), typeof(Hud), typeof(InventoryGui),
            typeof(Console), typeof(Chat), typeof(Tutorial));
    }

    // host: a living local player with bare fists (ObjectDB's "PlayerUnarmed"), set as Player.m_localPlayer.
    public static Player SpawnPlayer()
    {
        Player player = new GameObject("Player").AddComponent<Player>();
        GameObject fists = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab("PlayerUnarmed") : null;
        if (fists != null) player.m_unarmedWeapon = fists.GetComponent<ItemDrop>();
        Player.m_localPlayer = player;
        return player;
    }
}
