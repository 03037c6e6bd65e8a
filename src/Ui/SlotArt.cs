/*
 * Loads five socket sprites from embedded PNG resources the first time any sprite property is
 * read, and caches them; a sprite that fails to load stays null and Ready reports false. Socket
 * stacks three images in a square: the backing, enlarged by BackScale, the icon, inset by the
 * fraction IconInset, and the ring at full size on top.
 */
using DemigodPanel.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DemigodPanel.Ui;

/// Socket sprites from embedded resources — backing, disc, ring, glow and badge — loaded once on
/// first use.
internal static class SlotArt
{
    /// <summary>
    /// A fraction of the socket size; a 64 px socket insets the icon by about 4.55 px.
    /// </summary>
    public const float IconInset = 0.0711f;
    public const float BackScale = 1.125f;

    private static bool _loaded;
    private static Sprite _ring, _back, _disc, _glow, _badge;
    public static Sprite Ring { get { return Loaded(ref _ring); } }
    public static Sprite Back { get { return Loaded(ref _back); } }
    public static Sprite Disc { get { return Loaded(ref _disc); } }
    public static Sprite Glow { get { return Loaded(ref _glow); } }
    public static Sprite Badge { get { return Loaded(ref _badge); } }
    public static bool Ready { get { return Ring != null && Back != null && Disc != null && Glow != null && Badge != null; } }
    private static Sprite Loaded(ref Sprite sprite) { Load(); return sprite; }

    /// A socket: the backing, the icon inset by IconInset, and the ring on top.
    public static RectTransform Socket(Transform parent, string name, Sprite icon, float size, out Image image)
    {
        RectTransform root = UiKit.Box(parent, name, 0f, 0f, size, size);
        RectTransform back = UiKit.Image(root, "Bg", Back, Color.white, false).rectTransform;
        // For size 64 this is -64 × 0.125 × 0.5 = -4.
        UiKit.Fill(back, -size * (BackScale - 1f) * 0.5f); // the backing reaches just past the ring
        image = UiKit.Image(root, "Icon", icon, Color.white, false);
        image.preserveAspect = true;
        UiKit.Fill(image.rectTransform, size * IconInset);
        UiKit.Fill(UiKit.Image(root, "Ring", Ring, Color.white, false).rectTransform, 0f);
        return root;
    }

    private static void Load()
    {
        if (_loaded) return;
        // Set before loading, so a missing resource is not read again on later accesses.
        _loaded = true;
        _ring = Sprite("socket_ring"); _back = Sprite("socket_back"); _disc = Sprite("socket_disc"); _glow = Sprite("socket_glow");
        _badge = Sprite("socket_badge");
    }

    private static Sprite Sprite(string name)
    {
        byte[] bytes = Utils.ReadResource("DemigodPanel.Assets.Slots." + name + ".png");
        if (bytes == null) { Plugin.Log.LogWarning("Slot art " + name + " is missing."); return null; }
        // Created with mipmaps; Clamp stops edge pixels wrapping to the opposite side.
        Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, true)
        { name = "DemigodSlot_" + name, wrapMode = TextureWrapMode.Clamp };
        // A texture that fails to decode is destroyed rather than left behind.
        if (!Jotunn.Utils.AssetUtils.LoadImage(tex, bytes)) { UnityEngine.Object.Destroy(tex); return null; }
        // Trilinear filtering with a negative mip bias keeps the art sharper when drawn small.
        tex.filterMode = FilterMode.Trilinear; tex.mipMapBias = -0.5f;
        return Utils.ToSprite(tex);
    }
}
