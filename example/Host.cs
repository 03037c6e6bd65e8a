// The host's part, and no more: loads Jotunn, Norse Demigods and the plug-in the way BepInEx's chainloader does,
// enters the game's main scene with its HUD and a local player, runs frames, and turns typed commands into a
// player's or the game's actions. All game logic is the stand-ins' and the plug-in's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// One game session: Start builds it and returns it ready for commands, and Run is called once
    /// per command line. Between calls it keeps only the object under the pointer and how many
    /// messages and tips have already been reported.
    /// </summary>
    internal sealed class Host
    {
        /// <summary>
        /// Filled from the command-line flags before Start. WithoutNd skips loading Norse Demigods,
        /// and Pov loads PathOfValheiman before DemigodPanel.
        /// </summary>
        public sealed class Options
        {
            /// <summary>
            /// The folder for the plug-ins' config files; Start creates it when it is missing.
            /// </summary>
            public string Config;
            public bool Headless;
            /// <summary>
            /// Replaces only the version in Norse Demigods' plug-in metadata, keeping its GUID and
            /// name; it is ignored when Norse Demigods is not loaded.
            /// </summary>
            public string NdVersion;
            public bool WithoutNd;
            /// <summary>
            /// Null means English.
            /// </summary>
            public string Language;
            public bool Pov;
        }

        /// <summary>One frame is a twentieth of a second: `frames 20` is one second of play.</summary>
        public const float FrameSeconds = 0.05f;

        /// <summary>
        /// Object names that Show reports first, each as shown, hidden or none, with its scale when
        /// that is not 1.
        /// </summary>
        private static readonly string[] Parts = { "DemigodPanel", "DemigodAbilityBar", "DemigodMeters", "DemigodCompanions" };
        /// <summary>
        /// The object that last received a pointer enter or move from Hover or HoverLink; Unhover
        /// sends it the pointer exit and clears it.
        /// </summary>
        private GameObject _hovered;

        /// <summary>
        /// Set only by the quit command; Program stops reading input once it is true.
        /// </summary>
        public bool Quit { get; private set; }

        public static Host Start(Options options)
        {
            StandIn.Reset();
            // a new game opens with no window up (the game's own flags outlive a game in this process)
            InventoryGui.s_visible = Menu.s_visible = StoreGui.s_visible = TextInput.s_visible = global::Console.s_visible = false;
            Minimap.s_open = Minimap.s_inTextInput = false;
            // Clears the registry of plug-ins so that a second Start in the same process begins
            // with none registered.
            Chainloader.PluginInfos.Clear();
            // Set before any plug-in is loaded, so that their config files use this folder.
            Paths.ConfigPath = options.Config;
            Directory.CreateDirectory(options.Config);
            GUIManager.Headless = options.Headless;
            Game.Setup();
            Localization.instance.SetLanguage(options.Language ?? "English");

            // Jotunn loads first and DemigodPanel last, so DemigodPanel is added after every other
            // plug-in is already registered in PluginInfos.
            Chainloader.Load(typeof(Jotunn.Main));
            if (!options.WithoutNd) Chainloader.Load(typeof(NorseDemigods.NorseDemigods));
            // With --no-nd there is no entry for Norse Demigods, so TryGetValue fails and the
            // version override does nothing.
            if (options.NdVersion != null && Chainloader.PluginInfos.TryGetValue("NorseDemigods", out PluginInfo nd))
                nd.Metadata = new BepInPlugin(nd.Metadata.GUID, nd.Metadata.Name, options.NdVersion);
            if (options.Pov) Chainloader.Load(typeof(PathOfValheiman.PathOfValheimanPlugin));
            Chainloader.Load(typeof(DemigodPanel.Plugin));

            // Items are announced once all plug-ins are loaded and before the scene and the player
            // exist.
            ItemManager.RaiseItemsRegistered();
            StandIn.LoadScene("main");
            Game.SpawnPlayer();
            var host = new Host();
            // Five frames (a quarter second of play) run before the first command.
            host.Frames(5);
            return host;
        }

        /// <summary>
        /// Each frame advances by FrameSeconds; a count of zero or less runs no frame.
        /// </summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++) StandIn.RunFrame(FrameSeconds);
        }

        /// <summary>Runs one command line; returns what it prints, then what the player was told meanwhile.</summary>
        public string Run(string line)
        {
            // Command runs first, so Told picks up whatever the command caused. Either part may be
            // empty; when both have text they are joined by a newline.
            string output = Command(line);
            string told = Told();
            return told.Length == 0 ? output : output.Length == 0 ? told : output + "\n" + told;
        }

        private string Command(string line)
        {
            // Program never passes a blank line, so words[0] always exists.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Everything after the first space, trimmed at both ends, with inner spaces kept:
            // "equip Bronze axe" gives rest "Bronze axe".
            string rest = words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : string.Empty;
            // This can be null, for example before a spawn.
            Player player = Player.m_localPlayer;
            string command = words[0].ToLowerInvariant();
            // the player's own actions do nothing while a window holds the game's input
            if (command is "equip" or "eat" or "use" && player != null && !player.TakeInput()) return "the game takes no input while a window is open";
            switch (command)
            {
                case "frames": Frames(int.Parse(rest)); return string.Empty;
                case "key":
                    // For "LeftShift+Q", LeftShift is held, Q is pressed, one frame runs, and then
                    // LeftShift is released, so the frame sees the whole combination.
                    KeyCode[] keys = rest.Split('+').Select(Key).ToArray();
                    foreach (KeyCode modifier in keys.Take(keys.Length - 1)) ZInput.Hold(modifier);
                    ZInput.Press(keys[keys.Length - 1]);
                    Frames(1);
                    foreach (KeyCode modifier in keys.Take(keys.Length - 1)) ZInput.Release(modifier);
                    return string.Empty;
                // Hold and release leave the key's state in place across later commands until its
                // counterpart is given.
                case "hold": ZInput.Hold(Key(rest)); Frames(1); return string.Empty;
                case "release": ZInput.Release(Key(rest)); Frames(1); return string.Empty;
                case "click": return Click(rest);
                case "hover": return Hover(rest);
                case "unhover": Unhover(); Frames(1); return string.Empty;
                case "inventory":
                    // This toggles the inventory. When it opens, one line per item follows with
                    // its name and stack, for example "inventory open" and then "Wood 10".
                    InventoryGui.s_visible = !InventoryGui.s_visible;
                    Frames(1);
                    return "inventory " + Open(InventoryGui.s_visible) + (InventoryGui.s_visible ? string.Concat(player.GetInventory().GetAllItems()
                        .Select(i => "\n" + NameOf(i) + " " + i.m_stack)) : string.Empty);
                case "menu": Menu.s_visible = !Menu.s_visible; Frames(1); return "menu " + Open(Menu.s_visible);
                case "chat": Chat.instance.m_focused = !Chat.instance.m_focused; Frames(1); return "chat " + (Chat.instance.m_focused ? "focused" : "closed");
                case "give":
                    // The item is looked up by name in words[1], with a count of words[2] or 1,
                    // quality 1, and no variant or crafter. A null result means the name matched
                    // nothing.
                    ItemDrop.ItemData given = player.GetInventory().AddItem(words[1], words.Length > 2 ? int.Parse(words[2]) : 1, 1, 0, 0L, string.Empty);
                    Frames(1);
                    return given != null ? "given " + Localization.instance.Localize(given.m_shared.m_name) : "no item " + words[1];
                // The reply tells whether EquipItem accepted the item.
                case "equip": return WithItem(rest, item => { bool done = player.EquipItem(item); Frames(1); return (done ? "equipped " : "cannot equip ") + rest; });
                case "eat":
                // Eat and use are the same action: the item is used from the player's own
                // inventory.
                case "use": return WithItem(rest, item => { player.UseItem(player.GetInventory(), item, true); Frames(1); return "used " + rest; });
                // Quality 1, shown outside the crafting view (false); Craft passes true instead.
                case "tooltip": return WithItem(rest, item => Plain(ItemDrop.ItemData.GetTooltip(item, 1, false, 0f)));
                case "craft": return Craft(rest);
                // Takes the part name, then the pixel offsets in x and y.
                case "drag": return Drag(words[1], float.Parse(words[2]), float.Parse(words[3]));
                case "god": return ChooseInNdMenu(player, rest);
                case "xp": NorseDemigods.Progress.RaiseDemigodSkill(player, float.Parse(rest)); Frames(1); return string.Empty;
                case "trophy": player.m_trophies.Add(rest); Frames(1); return string.Empty;
                case "kill":
                    // A character is made on the spot. Its name becomes the token "$enemy_" plus
                    // the lower-cased word unless the word is already a $ token, so "kill Troll"
                    // gives "$enemy_troll". Max health 1 and health 0 leave it dead when the frame
                    // runs.
                    Character enemy = new GameObject(rest).AddComponent<Character>();
                    enemy.m_name = rest.StartsWith("$") ? rest : "$enemy_" + rest.ToLowerInvariant();
                    enemy.SetMaxHealth(1f);
                    enemy.SetHealth(0f);
                    Frames(1);
                    return "killed " + Localization.instance.Localize(enemy.m_name);
                case "set": return Set(rest);
                case "console":
                    // Console lines are counted before the run, so only the lines this command
                    // added are printed.
                    int before = global::Console.instance.m_lines.Count;
                    bool ran = CommandManager.Instance.RunConsoleLine(rest, true);
                    Frames(1);
                    return ran ? string.Join("\n", global::Console.instance.m_lines.Skip(before)) : "Unknown command " + rest;
                // A new player appears only when there is none or the current one is dead;
                // otherwise only a frame runs.
                case "spawn": if (player == null || player.IsDead()) Game.SpawnPlayer(); Frames(1); return string.Empty;
                case "die": player.SetHealth(0f); Frames(1); return string.Empty;
                case "screen": Screen(int.Parse(words[1]), int.Parse(words[2])); return string.Empty;
                case "tree":
                    // The skill tree exists only when Start loaded PathOfValheiman.
                    if (!Chainloader.PluginInfos.ContainsKey(PathOfValheiman.PathOfValheimanPlugin.Guid)) return "no skill tree (start with --pov)";
                    PassiveTree.UI.TreeWindow.IsOpen = !PassiveTree.UI.TreeWindow.IsOpen;
                    Frames(1);
                    return "skill tree " + Open(PassiveTree.UI.TreeWindow.IsOpen);
                case "show": return Show();
                case "quit": StandIn.Quit(); Quit = true; return string.Empty;
                // The unknown word is echoed in its original case.
                default: return "Unknown command: " + words[0];
            }
        }

        /// <summary>
        /// Names match case-insensitively, so "leftshift" gives LeftShift; an unknown name throws.
        /// </summary>
        private static KeyCode Key(string name) => Enum.Parse<KeyCode>(name.Trim(), true);

        private static string Open(bool open) => open ? "open" : "closed";

        /// <summary>
        /// The first item whose prefab name or shared name (such as a $ token) matches, ignoring
        /// case, receives the action.
        /// </summary>
        private static string WithItem(string name, Func<ItemDrop.ItemData, string> act)
        {
            ItemDrop.ItemData item = Player.m_localPlayer.GetInventory().GetAllItems()
                .FirstOrDefault(i => Same(NameOf(i), name) || Same(i.m_shared.m_name, name));
            return item != null ? act(item) : "no " + name + " in the inventory";
        }

        /// <summary>An item by its prefab's name, or its own where it has no prefab.</summary>
        private static string NameOf(ItemDrop.ItemData item) => item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name;

        /// <summary>
        /// Two nulls count as equal, and null never equals text, so objects without text never
        /// match a label.
        /// </summary>
        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Null text becomes an empty string before the tags are stripped.
        /// </summary>
        private static string Plain(string text) => (text ?? string.Empty).RemoveRichTextTags();

        // ---- the pointer ----

        private static IEnumerable<GameObject> Visible()
        {
            // The roots include inactive objects, because FindObjectsOfTypeAll finds them, but
            // Tree prunes every inactive subtree. The depth-first, parent-before-child order is
            // what Over treats as drawing order.
            foreach (GameObject root in Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.transform.parent == null))
                foreach (GameObject go in Tree(root.transform, 0).Select(t => t.Item1))
                    yield return go;
        }

        private static IEnumerable<(GameObject, int)> Tree(Transform t, int depth)
        {
            // Only activeSelf is checked, so an inactive parent hides its whole subtree even when
            // its children are themselves active.
            if (!t.gameObject.activeSelf) yield break;
            yield return (t.gameObject, depth);
            for (int i = 0; i < t.childCount; i++)
                foreach (var child in Tree(t.GetChild(i), depth + 1)) yield return child;
        }

        /// <summary>
        /// Legacy Text is tried before TMP_Text. A disabled component counts as no text, and null
        /// (no text) stays distinct from an empty string.
        /// </summary>
        private static string TextOf(GameObject go)
        {
            var text = go.GetComponent<Text>();
            if (text != null && text.enabled) return Plain(text.text);
            var tmp = go.GetComponent<TMP_Text>();
            return tmp != null && tmp.enabled ? Plain(tmp.text) : null;
        }

        /// <summary>The visible object showing that text (whole, then in part), else the one of that name.</summary>
        private static GameObject Find(string label)
        {
            var all = Visible().ToList();
            return all.FirstOrDefault(g => Same(TextOf(g)?.Trim(), label))
                ?? all.FirstOrDefault(g => TextOf(g)?.IndexOf(label, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? all.FirstOrDefault(g => Same(g.name, label));
        }

        /// <summary>
        /// Returns the first T on the object or its nearest ancestor. Going through
        /// GetComponents&lt;Component&gt; lets T be an interface such as a pointer handler. A null
        /// object gives null.
        /// </summary>
        private static T Up<T>(GameObject go) where T : class
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                T found = t.GetComponents<Component>().OfType<T>().FirstOrDefault();
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Both the position and the press position are set to the same point; Click and Hover use
        /// (0,0).
        /// </summary>
        private static PointerEventData Pointer(Vector2 at) => new PointerEventData(EventSystem.current) { position = at, pressPosition = at };

        private string Click(string label)
        {
            // What shows exactly TEXT and can be clicked comes first (the panel's X over the bar's X key).
            GameObject go = Visible().FirstOrDefault(g => Same(TextOf(g)?.Trim(), label)
                && (Up<Button>(g) != null || Up<IPointerClickHandler>(g) != null)) ?? Find(label);
            // A button that is not interactable falls through to a click handler on it or above
            // it, and only when there is neither is the click refused.
            var button = Up<Button>(go);
            var handler = Up<IPointerClickHandler>(go);
            if (button != null && button.interactable) button.onClick.Invoke();
            else if (handler != null) handler.OnPointerClick(Pointer(Vector2.zero));
            else return go == null ? "nothing shows '" + label + "'" : "'" + label + "' cannot be clicked";
            // A frame runs only after something was actually clicked.
            Frames(1);
            return string.Empty;
        }

        private string Hover(string label)
        {
            // The previous target gets its pointer exit before anything new is entered.
            Unhover();
            // A link inside a text takes precedence over whole objects with the same label.
            if (HoverLink(label)) { Frames(1); return string.Empty; }
            GameObject go = Find(label);
            var handler = Up<IPointerEnterHandler>(go) ?? Over(go);
            if (handler == null) return go == null ? "nothing shows '" + label + "'" : "'" + label + "' has no hover";
            handler.OnPointerEnter(Pointer(Vector2.zero));
            // The handler came from GetComponents<Component>, so the cast holds. Storing its
            // object lets Unhover find the exit handler from that object.
            _hovered = ((Component)handler).gameObject;
            Frames(1);
            return string.Empty;
        }

        /// <summary>What the pointer meets over that object: the last hover box, in drawing order, covering its centre.</summary>
        private static IPointerEnterHandler Over(GameObject go)
        {
            // A missing object, or one without a RectTransform, has no centre to test.
            if (!(go?.transform is RectTransform rt)) return null;
            Vector3[] corners = Corners(rt);
            // GetWorldCorners puts the bottom-left corner at index 0 and the top-right at index 2,
            // so corners at (0,0) and (100,40) give the centre (50,20).
            Vector3 at = (corners[0] + corners[2]) / 2f;
            // Later objects in Visible order are drawn over earlier ones, so the last covering box
            // with an enter handler is the one on top.
            return Visible().Where(g => g.transform is RectTransform box && Covers(box, at))
                .Select(g => g.GetComponents<Component>().OfType<IPointerEnterHandler>().FirstOrDefault()).LastOrDefault(h => h != null);
        }

        private static Vector3[] Corners(RectTransform rt)
        {
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            return corners;
        }

        private static bool Covers(RectTransform box, Vector3 at)
        {
            Vector3[] corners = Corners(box);
            // Edges count as inside, and only x and y are compared.
            return at.x >= corners[0].x && at.x <= corners[2].x && at.y >= corners[0].y && at.y <= corners[2].y;
        }

        private void Unhover()
        {
            if (_hovered != null) Up<IPointerExitHandler>(_hovered)?.OnPointerExit(Pointer(Vector2.zero));
            _hovered = null;
            // This resets the hit test so that no text reports a link, undoing what HoverLink set.
            TMP_TextUtilities.LinkHitTest = (text, at, camera) => -1;
        }

        /// <summary>A figure inside a text (a link showing exactly TEXT): the pointer moves onto it.</summary>
        private bool HoverLink(string label)
        {
            // The text and the pointer-move handler must sit on the same object.
            foreach (GameObject go in Visible())
            {
                var text = go.GetComponent<TMP_Text>();
                var mover = go.GetComponent<IPointerMoveHandler>();
                if (text == null || mover == null || !text.enabled) continue;
                TMP_LinkInfo[] links = text.textInfo.linkInfo;
                for (int i = 0; i < links.Length; i++)
                {
                    if (!Same(Plain(links[i].GetLinkText()).Trim(), label)) continue;
                    int index = i;
                    // Until the next Unhover, the hit test answers link i for this text alone and
                    // -1 for every other text, so the move handler sees the pointer on that link.
                    TMP_TextUtilities.LinkHitTest = (t, at, camera) => t == text ? index : -1;
                    mover.OnPointerMove(Pointer(Vector2.zero));
                    _hovered = go;
                    return true;
                }
            }
            return false;
        }

        private string Drag(string part, float dx, float dy)
        {
            // The handle is the object named "Move" plus the part, so "drag DemigodPanel 10 -5"
            // looks for "MoveDemigodPanel".
            GameObject handle = Visible().FirstOrDefault(g => Same(g.name, "Move" + part));
            if (handle == null) return "no drag box for " + part + " (open the inventory or the menu first)";
            Vector3[] corners = Corners((RectTransform)handle.transform);
            Vector2 from = (corners[0] + corners[2]) / 2f;
            // One event object runs through begin, drag and end. The drag starts at the handle's
            // centre, and end sees the moved position.
            PointerEventData e = Pointer(from);
            e.button = PointerEventData.InputButton.Left;
            handle.GetComponent<IBeginDragHandler>().OnBeginDrag(e);
            e.position = from + new Vector2(dx, dy);
            handle.GetComponent<IDragHandler>().OnDrag(e);
            Frames(1);
            // A frame runs between the drag and its end, and another after the end, so both states
            // are played.
            handle.GetComponent<IEndDragHandler>().OnEndDrag(e);
            Frames(1);
            return string.Empty;
        }

        /// <summary>Norse Demigods' own runestone menu: page to the god, Choose, and Confirm where it asks.</summary>
        private string ChooseInNdMenu(Player player, string god)
        {
            NorseDemigods.CustomUI.RunestoneMenuOpen(player);
            Frames(1);
            // At most 20 pages are turned; a god not reached by then closes the menu and is
            // reported missing.
            for (int i = 0; i < 20 && !Same(NorseDemigods.CustomUI.RunestoneMenuGod, god); i++) Click("Next");
            if (!Same(NorseDemigods.CustomUI.RunestoneMenuGod, god)) { NorseDemigods.CustomUI.RunestoneMenuClose(); return "no god " + god + " in the menu"; }
            Click("Choose");
            // Confirm is clicked only when a visible object named Confirm exists.
            if (Visible().Any(g => g.name == "Confirm")) Click("Confirm");
            Frames(2);
            return string.Empty;
        }

        // What the player was told since the last command: centre messages and the raven's tips.
        private Player _toldPlayer;
        /// <summary>
        /// Counts of already-reported entries. The game's lists are only read, never cleared. The
        /// message count restarts whenever Player.m_localPlayer is a different object, such as
        /// after a respawn; the tip count is never reset here.
        /// </summary>
        private int _messagesSeen, _tipsSeen;

        private string Told()
        {
            var lines = new List<string>();
            Player player = Player.m_localPlayer;
            if (player != _toldPlayer) { _toldPlayer = player; _messagesSeen = 0; }
            if (player != null) { lines.AddRange(player.m_messages.Skip(_messagesSeen).Select(Plain)); _messagesSeen = player.m_messages.Count; }
            if (Tutorial.instance != null)
            {
                lines.AddRange(Tutorial.instance.m_shown.Skip(_tipsSeen).Select(t => "Hugin: " + Plain(t)));
                _tipsSeen = Tutorial.instance.m_shown.Count;
            }
            return string.Join("\n", lines);
        }

        /// <summary>The crafting window lists enabled recipes only: that recipe's item, else the inventory's.</summary>
        private static string Craft(string name)
        {
            // Takes the first recipe whose item prefab name matches. A disabled recipe is reported
            // as missing, an enabled one gives its item's tooltip in the crafting view, and with
            // no recipe the inventory item is used.
            Recipe recipe = ObjectDB.instance.m_recipes.FirstOrDefault(r => r != null && r.m_item != null && Same(r.m_item.name, name));
            if (recipe != null && !recipe.m_enabled) return "the crafting window has no recipe for " + name;
            if (recipe != null) return Plain(ItemDrop.ItemData.GetTooltip(recipe.m_item.m_itemData, 1, true, 0f));
            return WithItem(name, item => Plain(ItemDrop.ItemData.GetTooltip(item, 1, true, 0f)));
        }

        // ---- settings, as the configuration manager sets them ----

        /// <summary>`SECTION/KEY VALUE`: names may hold spaces (or `_` for them); the value is what follows the key.</summary>
        private string Set(string rest)
        {
            // Without a slash the section is empty and the whole text is read as key and value.
            int slash = rest.IndexOf('/');
            string section = slash < 0 ? string.Empty : rest.Substring(0, slash).Replace('_', ' ');
            string[] tail = rest.Substring(slash + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Longer keys are tried first, and the value keeps at least one word.
            // "Panel/Show_Icons true" gives section "Panel", key "Show Icons" and value "true".
            // Underscores are replaced only in the section and the key.
            for (int n = tail.Length - 1; n >= 1; n--)
            {
                string key = string.Join(" ", tail.Take(n)).Replace('_', ' '), value = string.Join(" ", tail.Skip(n));
                // The first loaded plug-in with a matching section and key gets the value;
                // matching ignores case, and plug-ins without an instance are skipped.
                foreach (PluginInfo info in Chainloader.PluginInfos.Values)
                {
                    ConfigFile config = info.Instance != null ? info.Instance.Config : null;
                    ConfigEntryBase entry = config?.Where(p => Same(p.Key.Section, section) && Same(p.Key.Key, key))
                        .Select(p => p.Value).FirstOrDefault();
                    if (entry == null) continue;
                    entry.SetSerializedValue(value);
                    Frames(1);
                    // The value is read back after setting, so the reply shows the clamped value,
                    // or the old one when the text did not parse.
                    return section + "/" + key + " = " + entry.GetSerializedValue();
                }
            }
            return "no setting " + rest;
        }

        private void Screen(int width, int height)
        {
            // The screen and both canvas roots take the new size, then 25 frames (1.25 seconds of
            // play) run before the next command.
            StandIn.SetScreenSize(width, height);
            ((RectTransform)GUIManager.CustomGUIFront.transform).sizeDelta = new Vector2(width, height);
            ((RectTransform)Hud.instance.m_rootObject.transform.parent).sizeDelta = new Vector2(width, height);
            Frames(25);
        }

        // ---- what the screen shows ----

        private static string Show()
        {
            var sb = new StringBuilder();
            // Every RectTransform is searched, inactive ones included, so a part that exists but
            // is not shown reads "hidden" rather than "none".
            var all = Resources.FindObjectsOfTypeAll<RectTransform>().Select(r => r.gameObject).ToList();
            foreach (string part in Parts)
            {
                GameObject go = all.FirstOrDefault(g => g.name == part);
                sb.Append(part).Append(": ").Append(go == null ? "none" : go.activeInHierarchy ? "shown" : "hidden");
                float scale = go != null ? go.transform.localScale.x : 1f;
                // The scale is printed only when it differs from 1 by more than 0.005, in
                // invariant culture with up to two decimals: 0.8 gives ", scale 0.8".
                if (Mathf.Abs(scale - 1f) > 0.005f) sb.Append(", scale ").Append(scale.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
                sb.Append('\n');
            }
            var lines = new List<string>();
            foreach (GameObject root in Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.transform.parent == null))
                foreach ((GameObject go, int depth) in Tree(root.transform, 0))
                {
                    // Text wins over a picture on the same object. Each line of a multi-line text
                    // is indented two spaces per depth.
                    string text = TextOf(go) ?? Picture(go);
                    if (string.IsNullOrWhiteSpace(text)) continue;
                    foreach (string line in text.Split('\n'))
                        if (line.Trim().Length > 0) lines.Add(new string(' ', depth * 2) + line.TrimEnd());
                }
            // A run of alike pictures (a meter's segment marks) is one line with its count.
            for (int i = 0, run; i < lines.Count; i += run)
            {
                // Only picture lines, which end with "]", merge, and only identical neighbours,
                // indentation included: three equal "  [Mark: bar]" lines become "  [Mark: bar]
                // x3".
                for (run = 1; lines[i].EndsWith("]") && i + run < lines.Count && lines[i + run] == lines[i]; run++) { }
                sb.Append(lines[i]).Append(run > 1 ? " x" + run : string.Empty).Append('\n');
            }
            return sb.ToString().TrimEnd('\n');
        }

        /// <summary>
        /// Images with these names inside DemigodPanel are shown even outside the HUD root.
        /// </summary>
        private static readonly string[] PanelArt = { "Portrait", "GodIcon", "Icon" };

        /// <summary>A picture on the HUD, or the panel's portraits and icons, as [object: texture #tint fill%], while it can be seen.</summary>
        private static string Picture(GameObject go)
        {
            var image = go.GetComponent<Image>();
            // Nothing is returned for a missing, disabled, sprite-less or fully transparent image,
            // for a filled image at zero, or when there is no HUD.
            if (image == null || !image.enabled || image.sprite == null || image.color.a <= 0f
                || image.type == Image.Type.Filled && image.fillAmount <= 0f || Hud.instance == null) return null;
            Transform t = go.transform;
            while (t != null && t.gameObject != Hud.instance.m_rootObject && !(t.name == "DemigodPanel" && PanelArt.Contains(go.name))) t = t.parent;
            if (t == null) return null;
            // The tint is written only when it is not white, as RGB hex without alpha.
            string tint = image.color == Color.white ? string.Empty : " #" + ColorUtility.ToHtmlStringRGB(image.color);
            // The fill is written only for a filled image below 1: 0.42 gives " 42%". When the
            // sprite has no name, the texture's name is used.
            string fill = image.type == Image.Type.Filled && image.fillAmount < 1f ? " " + Mathf.RoundToInt(image.fillAmount * 100f) + "%" : string.Empty;
            return "[" + go.name + ": " + (string.IsNullOrEmpty(image.sprite.name) ? image.sprite.texture.name : image.sprite.name) + tint + fill + "]";
        }
    }
}
