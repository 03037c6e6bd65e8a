// Stand-in for Valheim's GUI singletons (Hud, InventoryGui, Menu, Minimap, StoreGui, TextInput, Console,
// Chat, MessageHud, Tutorial), written from DemigodPanel's callers; renders nothing. Which window is open
// is the host's to set.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;

    // A screen-sized canvas with the HUD root stretched over it; as an overlay canvas, one unit is a screen point.
    private void Awake()
    {
        instance = this;
        if (m_rootObject != null) return;
        var canvas = new GameObject("HudCanvas", typeof(RectTransform), typeof(Canvas));
        var screen = (RectTransform)canvas.transform;
        screen.anchorMin = screen.anchorMax = screen.pivot = Vector2.zero;
        screen.sizeDelta = new Vector2(Screen.width, Screen.height);
        canvas.transform.SetParent(transform, false);
        m_rootObject = new GameObject("hudroot", typeof(RectTransform));
        var root = (RectTransform)m_rootObject.transform;
        root.SetParent(canvas.transform, false);
        root.anchorMin = Vector2.zero;
        root.anchorMax = Vector2.one;
        root.sizeDelta = Vector2.zero;
    }

    private readonly List<GameObject> m_statusEffects = new List<GameObject>();

    // The local player's status effects down the top right, as the game lists them: icon, name and the
    // seconds left; a hidden one, or one without an icon, is left out. Drawn after the frame's updates.
    private void LateUpdate()
    {
        var shown = new List<StatusEffect>();
        if (Player.m_localPlayer != null)
            foreach (StatusEffect se in Player.m_localPlayer.GetSEMan().GetStatusEffects())
                if (se != null && !se.m_hidden && se.m_icon != null) shown.Add(se);
        while (m_statusEffects.Count < shown.Count)
        {
            var element = new GameObject("StatusEffect", typeof(RectTransform));
            var rt = (RectTransform)element.transform;
            rt.SetParent(m_rootObject.transform, false);
            rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.one;
            rt.sizeDelta = new Vector2(160f, 32f);
            rt.anchoredPosition = new Vector2(-16f, -16f - 36f * m_statusEffects.Count);
            new GameObject("Icon", typeof(RectTransform), typeof(Image)).transform.SetParent(rt, false);
            new GameObject("Name", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(rt, false);
            m_statusEffects.Add(element);
        }
        for (int i = 0; i < m_statusEffects.Count; i++)
        {
            GameObject element = m_statusEffects[i];
            element.SetActive(i < shown.Count);
            if (i >= shown.Count) continue;
            StatusEffect se = shown[i];
            element.transform.GetChild(0).GetComponent<Image>().sprite = se.m_icon;
            element.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = Localization.instance.Localize(se.m_name)
                + (se.m_ttl > 0f ? " " + Mathf.CeilToInt(se.GetRemaningTime()) + "s" : "");
        }
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public static bool s_visible;   // host: the inventory is open
    public InventoryGrid m_playerGrid;

    public static bool IsVisible() => s_visible;

    // The player grid, whose element prefab carries the vanilla tooltip: Bkg > Topic, Text.
    private void Awake()
    {
        instance = this;
        if (m_playerGrid != null) return;
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        prefabs.transform.SetParent(transform, false);
        var tooltip = new GameObject("InventoryTooltip", typeof(RectTransform));
        tooltip.transform.SetParent(prefabs.transform, false);
        var bkg = new GameObject("Bkg", typeof(RectTransform), typeof(Image));
        bkg.transform.SetParent(tooltip.transform, false);
        foreach (string part in new[] { "Topic", "Text" })
            new GameObject(part, typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(bkg.transform, false);
        var element = new GameObject("InventoryElement", typeof(RectTransform), typeof(UITooltip));
        element.transform.SetParent(prefabs.transform, false);
        element.GetComponent<UITooltip>().m_tooltipPrefab = tooltip;
        m_playerGrid = new GameObject("PlayerGrid", typeof(RectTransform), typeof(InventoryGrid)).GetComponent<InventoryGrid>();
        m_playerGrid.transform.SetParent(transform, false);
        m_playerGrid.m_elementPrefab = element;
    }
}

public class InventoryGrid : MonoBehaviour
{
    public GameObject m_elementPrefab;
}

public class UITooltip : MonoBehaviour
{
    public GameObject m_tooltipPrefab;
}

public class Menu : MonoBehaviour
{
    public static bool s_visible;   // host: the pause menu is open
    public static bool IsVisible() => s_visible;
}

public class StoreGui : MonoBehaviour
{
    public static bool s_visible;   // host: a trader's window is open
    public static bool IsVisible() => s_visible;
}

public class TextInput : MonoBehaviour
{
    public static bool s_visible;   // host: a text prompt is open
    public static bool IsVisible() => s_visible;
}

public class Minimap : MonoBehaviour
{
    public static bool s_open, s_inTextInput;   // host: the large map is open / a pin is being named
    public static bool IsOpen() => s_open;
    public static bool InTextInput() => s_inTextInput;
}

public class Console : MonoBehaviour
{
    public static Console instance;
    public static bool s_visible;                              // host: the console is open
    public readonly List<string> m_lines = new List<string>(); // host: what was printed

    public static bool IsVisible() => s_visible;
    public void Print(string text) => m_lines.Add(text);

    private void Awake() => instance = this;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focused;   // host: the chat box has the keyboard

    public bool HasFocus() => m_focused;

    private void Awake() => instance = this;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { Center = 2 }
}

public class Tutorial : MonoBehaviour
{
    public static Tutorial instance;

    public class TutorialText
    {
        public string m_name = "";
        public string m_text = "";
    }

    public List<TutorialText> m_texts = new List<TutorialText>();
    public readonly List<string> m_shown = new List<string>();   // host: the texts the raven told
    private readonly HashSet<string> m_seen = new HashSet<string>();

    private void Awake() => instance = this;

    /// <summary>Has the raven tell the named text: once, or again when forced.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowText(string name, bool force)
    {
        TutorialText text = m_texts.Find(t => t != null && t.m_name == name);
        if (text == null || (!force && !m_seen.Add(name))) return;
        m_seen.Add(name);
        m_shown.Add(text.m_text);
    }
}
