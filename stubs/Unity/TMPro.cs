// Stand-in for TextMeshPro (TMPro), written from DemigodPanel's callers; renders nothing. Assigning text parses its
// <link="id"> tags into textInfo.linkInfo; sizes come from the same rough measure as UnityEngine.UI.Text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, Center = 514, MidlineRight = 4100,
    }

    public struct TMP_LinkInfo
    {
        internal string Id, Text;
        public string GetLinkID() => Id;
        public string GetLinkText() => Text;   // host: what the link shows
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex s_link = new Regex("<link=(?:\"([^\"]*)\"|'([^']*)'|([^>]*))>(.*?)</link>", RegexOptions.Singleline);
        string _text = "";
        bool _richText = true;

        public string text
        {
            get => _text;
            // The link list is rebuilt on every assignment, while TextMeshPro fills textInfo only
            // when the text mesh is generated.
            set { _text = value ?? ""; Parse(); }
        }

        public bool richText { get => _richText; set { _richText = value; Parse(); } }
        public TMP_TextInfo textInfo { get; private set; } = new TMP_TextInfo();

        void Parse()
        {
            // Link text is the raw markup between the tags, so any nested tags stay in it, while
            // TextMeshPro gives only the characters that are shown.
            TMP_LinkInfo[] links = !_richText ? new TMP_LinkInfo[0] : s_link.Matches(_text).Cast<Match>()
                .Select(m => new TMP_LinkInfo { Id = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value, Text = m.Groups[4].Value })
                .ToArray();
            textInfo = new TMP_TextInfo { linkInfo = links };
        }

        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; }
        public float lineSpacing { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float outlineWidth { get; set; }
        public Color32 outlineColor { get; set; }
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }

        public float preferredWidth => TextMeasure.Width(_text, fontSize, _richText);
        public float preferredHeight =>
            TextMeasure.Height(_text, fontSize, _richText, textWrappingMode == TextWrappingModes.NoWrap ? 0f : rectTransform.rect.width);
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public bool isFocused { get; set; } // host: settable focus
    }

    public class TMP_FontAsset : ScriptableObject
    {
        public TMP_FontAsset()
        {
            atlasTexture = new Texture2D(1024, 1024);
            material = new Material("_OutlineWidth", "_OutlineColor", "_FaceDilate") { mainTexture = atlasTexture };
            for (char c = ' '; c <= '~'; c++) characters.Add(c);
        }

        public Material material { get; set; }
        public Texture2D atlasTexture { get; set; }
        public int hashCode { get; set; }
        public List<TMP_FontAsset> fallbackFontAssetTable { get; set; } = new List<TMP_FontAsset>();

        // host: the glyphs this font holds (printable ASCII unless the host says otherwise).
        public HashSet<char> characters { get; } = new HashSet<char>();

        /// <summary>
        /// tryAddCharacter is ignored in this stub, while TextMeshPro can add a missing glyph to a
        /// dynamic font asset.
        /// </summary>
        public bool HasCharacter(char character, bool searchFallbacks = false, bool tryAddCharacter = false) =>
            characters.Contains(character) || searchFallbacks && fallbackFontAssetTable.Any(f => f != null && f.HasCharacter(character, true));

        // No operating-system fonts can be loaded here, which Unity reports as null.
        public static TMP_FontAsset CreateFontAsset(string familyName, string styleName, int pointSize = 90) => null;
    }

    public static class TMP_TextUtilities
    {
        // host: the hit test FindIntersectingLink asks (the text, the point, the camera); no link is hit by default.
        public static Func<TMP_Text, Vector3, Camera, int> LinkHitTest = (text, position, camera) => -1;

        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => LinkHitTest(text, position, camera);

        // Case-insensitive string hash, stable across runs.
        public static int GetHashCode(string s)
        {
            int hash = 0;
            foreach (char c in s ?? "") hash = ((hash << 5) + hash) ^ char.ToUpperInvariant(c);
            return hash;
        }
    }

    public static class MaterialReferenceManager
    {
        static readonly Dictionary<int, TMP_FontAsset> s_fonts = new Dictionary<int, TMP_FontAsset>();
        public static void AddFontAsset(TMP_FontAsset fontAsset) => s_fonts[fontAsset.hashCode] = fontAsset;
    }
}
