// Stand-in for Valheim's ZInput, written from DemigodPanel's callers: the keys the host presses, held
// keys, and the named button bindings. Key edges last one frame (cleared at StandIn.AfterFrame).
using System.Collections.Generic;
using UnityEngine;

public class ZInput
{
    public static ZInput instance = new ZInput();

    private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
    private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
    private static readonly HashSet<KeyCode> s_tapped = new HashSet<KeyCode>();

    private readonly Dictionary<string, KeyCode> m_buttons = new Dictionary<string, KeyCode>
    {
        { "Attack", KeyCode.Mouse0 }, { "SecondaryAttack", KeyCode.Mouse2 }, { "Block", KeyCode.Mouse1 },
        { "Use", KeyCode.E }, { "Inventory", KeyCode.Tab }, { "Map", KeyCode.M },
    };

    static ZInput() => StandIn.AfterFrame += EndFrame;

    // host: the key goes down and comes back up within this frame.
    public static void Press(KeyCode key) { Hold(key); s_tapped.Add(key); }

    // host: the key goes down and stays down until Release.
    public static void Hold(KeyCode key)
    {
        if (s_held.Add(key)) s_down.Add(key);
    }

    // host: a held key comes up.
    public static void Release(KeyCode key)
    {
        s_held.Remove(key);
    }

    private static void EndFrame()
    {
        s_down.Clear();
        foreach (KeyCode key in s_tapped) s_held.Remove(key);
        s_tapped.Clear();
    }

    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => s_down.Contains(key);
    public static bool GetKey(KeyCode key, bool logWarning = true) => s_held.Contains(key);

    /// <summary>Whether the key bound to the named button (e.g. "Block") is held.</summary>
    public static bool GetButton(string name) => instance.m_buttons.TryGetValue(name, out KeyCode key) && s_held.Contains(key);

    /// <summary>The bound key as shown: "$button_mouseN" for mouse buttons, else the key's name.</summary>
    public string GetBoundKeyString(string name, bool emptyStringOnMissing = false)
    {
        if (!m_buttons.TryGetValue(name, out KeyCode key)) return emptyStringOnMissing ? "" : "MISSING";
        if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6) return "$button_mouse" + (key - KeyCode.Mouse0);
        return key.ToString();
    }
}
