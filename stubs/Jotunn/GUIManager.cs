// Stand-in for Jotunn's GUIManager, written from DemigodPanel's callers: Plugin waits for OnCustomGUIAvailable and
// checks IsHeadless, the UI parents itself to CustomGUIFront (its size fits the panel to the screen), UiKit and
// DemigodPanel build text, buttons and wood panels through it, NdBridge and the panel block the game's input while
// open (the local player takes none while a block is held). Renders nothing; the objects it builds carry the Unity
// stand-in's components.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Jotunn.Managers
{
    public class GUIManager
    {
        static GUIManager() => SceneManager.sceneLoaded += (scene, mode) =>
        {
            s_blocks = 0;   // a new scene starts with nothing open
            if (scene.name == "start" || scene.name == "main") CreateCustomGUI();
        };

        public static GUIManager Instance { get; } = new GUIManager();

        /// <summary>host: true on a dedicated server, which has no GUI.</summary>
        public static bool Headless { get; set; }

        public static bool IsHeadless() => Headless;

        /// <summary>Raised once a scene's custom GUI layer exists.</summary>
        public static event Action OnCustomGUIAvailable;

        /// <summary>The custom GUI layer in front of the game's own, as large as the screen.</summary>
        public static GameObject CustomGUIFront { get; private set; }

        public Font AveriaSerif { get; private set; }
        public Font AveriaSerifBold { get; private set; }
        public Font Norse { get; private set; }
        public Font NorseBold { get; private set; }
        public TMP_FontAsset TMP_AveriaSansLibre { get; private set; }

        /// <summary>
        /// host: makes the custom GUI layer (once; scene loads destroy nothing in the Unity stand-in), sizes it to the
        /// screen and raises OnCustomGUIAvailable, as Jotunn does when the start or main scene loads (which calls this).
        /// </summary>
        public static void CreateCustomGUI()
        {
            Instance.LoadFonts();
            if (CustomGUIFront == null)
                CustomGUIFront = new GameObject("CustomGUIFront", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            var rt = (RectTransform)CustomGUIFront.transform;
            rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.zero;
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            OnCustomGUIAvailable?.Invoke();
        }

        private void LoadFonts()
        {
            if (AveriaSerif == null) AveriaSerif = new Font("AveriaSerifLibre-Regular");
            if (AveriaSerifBold == null) AveriaSerifBold = new Font("AveriaSerifLibre-Bold");
            if (Norse == null) Norse = new Font("Norse");
            if (NorseBold == null) NorseBold = new Font("Norsebold");
            if (TMP_AveriaSansLibre == null)
            {
                TMP_AveriaSansLibre = ScriptableObject.CreateInstance<TMP_FontAsset>();
                TMP_AveriaSansLibre.name = "Valheim-AveriaSansLibre";
            }
        }

        private static int s_blocks;

        /// <summary>Whether a block is held: the local player then takes no input (Player.TakeInput).</summary>
        internal static bool InputBlocked => s_blocks > 0;

        /// <summary>Blocks (true) or releases (false) the game's input; nested blocks count, so the last release frees it.</summary>
        public static void BlockInput(bool block) => s_blocks = block ? s_blocks + 1 : Math.Max(0, s_blocks - 1);

        /// <summary>A loaded sprite by name, or null.</summary>
        public Sprite GetSprite(string spriteName) =>
            Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(s => s.name == spriteName);

        public GameObject CreateText(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            Font font, int fontSize, Color color, bool outline, Color outlineColor, float width, float height,
            bool addContentSizeFitter)
        {
            // The outline is looks only; nothing is drawn here.
            GameObject go = Place(new GameObject("Text", typeof(RectTransform), typeof(Text)), parent, anchorMin, anchorMax,
                position, width, height);
            var label = go.GetComponent<Text>();
            label.text = text;
            label.font = font;
            label.fontSize = fontSize;
            label.color = color;
            if (addContentSizeFitter)
            {
                var fitter = go.AddComponent<ContentSizeFitter>();
                fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            return go;
        }

        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            float width = 0f, float height = 0f)
        {
            GameObject go = Place(new GameObject("Button", typeof(RectTransform), typeof(Image), typeof(Button)), parent,
                anchorMin, anchorMax, position, width, height);
            go.GetComponent<Button>().targetGraphic = go.GetComponent<Image>();

            var labelGo = new GameObject("Text", typeof(RectTransform), typeof(Text));
            var labelRt = (RectTransform)labelGo.transform;
            labelRt.SetParent(go.transform, false);
            labelRt.anchorMin = Vector2.zero;
            labelRt.anchorMax = Vector2.one;
            labelRt.sizeDelta = Vector2.zero;
            var label = labelGo.GetComponent<Text>();
            label.text = text;
            label.font = AveriaSerifBold;
            label.fontSize = 16;
            label.alignment = TextAnchor.MiddleCenter;
            return go;
        }

        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            float width = 0f, float height = 0f, bool draggable = true)
        {
            // Dragging needs a pointer; nothing moves the panel here.
            GameObject go = Place(new GameObject("Woodpanel", typeof(RectTransform), typeof(Image)), parent, anchorMin,
                anchorMax, position, width, height);
            var image = go.GetComponent<Image>();
            image.sprite = GetSprite("woodpanel_trophys");
            image.type = Image.Type.Sliced;
            return go;
        }

        /// <summary>Jotunn gives a scrollbar the game's colours; nothing is drawn here, so nothing changes.</summary>
        public void ApplyScrollbarStyle(Scrollbar scrollbar) { }

        private static GameObject Place(GameObject go, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
            Vector2 position, float width, float height)
        {
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.anchoredPosition = position;
            rt.sizeDelta = new Vector2(width, height);
            return go;
        }
    }
}
