/*
 * Shows a god's portrait in a fixed frame, with name, epithet and element text underneath. The
 * constructor builds a dark frame and a clipped inner window and records the window size. Show
 * swaps content only when the key or name changes. It picks either a full portrait that covers the
 * window or a faded fallback emblem that fits inside it. Portraits load once per key from embedded
 * resources: a header is checked, the pinned payload goes straight into a texture, and the result,
 * including the fallback on failure, is cached in a static dictionary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DemigodPanel.Diagnostics;
using DemigodPanel.Logic;
using DemigodPanel.Nd;
using UnityEngine;
using UnityEngine.UI;

namespace DemigodPanel.Ui
{
    /// <summary>The Gods tab's figure: a framed portrait stage with the god's name, epithet and element.</summary>
    internal sealed class FigureView
    {
        private const float FrameH = 280f;
        private const float FrameBorder = 3f;

        private readonly Image _portrait;
        private readonly Vector2 _window;
        private readonly Text _name;
        private readonly Text _epithet;
        private readonly Text _element;

        /// <summary>
        /// Starts as "-" rather than null, so a first Show with a null key still differs and clears
        /// the view.
        /// </summary>
        private string _key = "-";

        public FigureView(Transform parent, float x, float y, float w, float h)
        {
            UiKit.Inset(parent, "FigureBg", x, y, w, h);
            Image frame = UiKit.Image(parent, "FigureFrame", UiKit.White, new Color32(17, 8, 7, 255), false);
            RectTransform frameRect = frame.rectTransform;
            frameRect.anchorMin = (frameRect.anchorMax = new Vector2(0f, 1f));
            frameRect.pivot = new Vector2(0.5f, 1f);
            // Anchored at the top-left with a top-centre pivot, so the frame is centred
            // horizontally and its top sits 20 below y. Unity's y axis points up, hence the
            // negative value.
            frameRect.anchoredPosition = new Vector2(x + w * 0.5f, 0f - (y + 20f));
            frameRect.sizeDelta = new Vector2(w - 60f, FrameH);

            Image stage = UiKit.Image(frame.transform, "PortraitWindow", UiKit.White, new Color(0.16f, 0.12f, 0.1f), false);
            // RectMask2D clips a cover-sized portrait to the window, so it cannot spill over the
            // frame border.
            stage.gameObject.AddComponent<RectMask2D>();
            UiKit.Fill(stage.rectTransform, FrameBorder);

            // Matches the window's size after the 3-unit inset on each side. For w = 400 it is
            // (334, 274).
            _window = new Vector2(w - 60f - 2f * FrameBorder, FrameH - 2f * FrameBorder);
            _portrait = UiKit.Image(stage.transform, "Portrait", null, Color.white, false);
            _portrait.preserveAspect = true;
            RectTransform rect = _portrait.rectTransform;
            rect.pivot = (rect.anchorMin = (rect.anchorMax = new Vector2(0.5f, 0.5f)));

            // The name starts at y+310, which is 10 below the frame's bottom (20 + 280).
            _name = UiKit.Text(parent, string.Empty, 34, UiKit.Orange, TextAnchor.UpperCenter, x, y + 310f, w, 44f, true, true, false);
            _epithet = UiKit.Text(parent, string.Empty, 16, UiKit.Gold, TextAnchor.UpperCenter, x + 10f, y + 356f, w - 20f, 24f, false, false, false);
            _element = UiKit.Text(parent, string.Empty, 14, UiKit.Muted, TextAnchor.UpperCenter, x + 10f, y + 382f, w - 20f, 40f, false, false, false);
            _element.supportRichText = true;
        }

        /// <summary>Swap the portrait and texts only when the key or the name changes.</summary>
        public void Show(string key, string displayName)
        {
            // Null and empty names compare as equal here, which mirrors the ?? assignment below.
            if (key == _key && _name.text == ((displayName != null) ? displayName : string.Empty))
            {
                return;
            }
            _key = key;
            _name.text = displayName ?? string.Empty;
            if (key == null)
            {
                // With no key, the emblem shows at 35% opacity in contain mode and the lore lines
                // are emptied.
                _portrait.sprite = AbilityView.Fallback();
                _portrait.color = new Color(1f, 1f, 1f, 0.35f);
                FitPortrait(false);
                _epithet.text = string.Empty;
                _element.text = string.Empty;
                return;
            }
            _portrait.sprite = Portrait(key);
            _portrait.color = Color.white;
            // Cover mode applies only when a real portrait loaded. A cached fallback keeps contain
            // mode, matched by reference.
            FitPortrait(!object.ReferenceEquals(_portrait.sprite, AbilityView.Fallback()));
            _epithet.text = Texts.Lore(key, "epithet") ?? string.Empty;
            _element.text = NumberStyle.Tint(Texts.ElementLine(key) ?? string.Empty);
        }

        /// <summary>Cover the window for full portraits, contain it for the small emblem fallback.</summary>
        private void FitPortrait(bool cover)
        {
            // Square sizing relies on preserveAspect. With a 334 by 274 window, cover gives a 334
            // square and contain gives 274 - 14 = 260.
            float side = cover ? Mathf.Max(_window.x, _window.y) : Mathf.Min(_window.x, _window.y) - 14f;
            _portrait.rectTransform.sizeDelta = new Vector2(side, side);
        }

        /// <summary>
        /// Keyed by the key exactly as passed, while the resource name is lower-cased. Failed loads
        /// store the fallback, so they are never retried.
        /// </summary>
        private static readonly Dictionary<string, Sprite> Portraits = new Dictionary<string, Sprite>();

        public static Sprite Portrait(string key)
        {
            Sprite cached;
            if (Portraits.TryGetValue(key, out cached))
            {
                return cached;
            }
            // Perf timing wraps only cache misses.
            long began = Perf.Begin();
            long mem = Perf.BeginMem();
            Sprite sprite = LoadPortrait("DemigodPanel.Assets.Portraits." + key.ToLowerInvariant() + ".dxt1") ?? AbilityView.Fallback();
            Perf.End(Perf.Scope.PortraitLoad, began, mem);
            Portraits[key] = sprite;
            return sprite;
        }

        private static Sprite LoadPortrait(string resource)
        {
            byte[] data = Utils.ReadResource(resource);
            // Requires a 16-byte header whose first four bytes match a fixed signature. It is
            // followed by width, height and mip count as Int32 values read with BitConverter.
            if (data == null || data.Length < 16 || data[0] != 68 || data[1] != 71 || data[2] != 80 || data[3] != 84)
            {
                return null;
            }
            int wide = BitConverter.ToInt32(data, 4);
            int tall = BitConverter.ToInt32(data, 8);
            int mips = BitConverter.ToInt32(data, 12);
            // The payload after the header must be exactly the size PortraitFile.Dxt1Bytes gives
            // for those dimensions. Any other length is rejected instead of being handed to the
            // texture.
            if (wide <= 0 || tall <= 0 || mips <= 0 || PortraitFile.Dxt1Bytes(wide, tall, mips) != data.Length - 16)
            {
                Plugin.Log.LogWarning("Portrait " + resource + " has an unexpected size; the emblem shows instead.");
                return null;
            }

            Texture2D texture = null;
            // Pinning the array lets its payload address, 16 bytes in, go straight to
            // LoadRawTextureData. The finally block frees the pin on success and on failure alike.
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                texture = new Texture2D(wide, tall, TextureFormat.DXT1, mips, linear: false)
                {
                    name = resource,
                    wrapMode = TextureWrapMode.Clamp,
                    filterMode = FilterMode.Trilinear
                };
                texture.LoadRawTextureData(pin.AddrOfPinnedObject() + 16, data.Length - 16);
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Portrait " + resource + " could not be loaded: " + e.Message);
                if (texture != null)
                {
                    // A texture created before the failure is destroyed, so it does not linger
                    // unused.
                    UnityEngine.Object.Destroy(texture);
                }
                return null;
            }
            finally
            {
                pin.Free();
            }
            // Passing makeNoLongerReadable true lets Unity drop the CPU-side copy after upload. No
            // mipmaps are regenerated because the file supplies them.
            texture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
            return Utils.ToSprite(texture);
        }
    }
}
