// Host (the engine's part): a text display and typed input in place of a screen and a touch panel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UI.Popup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Prints scene changes and popups as they open; runs commands that look at the UI tree and
    /// act on it: tree, click NAME, drag NAME NAME [HOLDs], type NAME TEXT, wait N | Ns, back (the device's back key),
    /// pause, resume (the app going to the background and back), quit. Where active objects under one parent share a
    /// name, tree shows them as NAME#1, NAME#2, ... and the commands take that form.
    /// </summary>
    public class TextConsole
    {
        private readonly GameHost _host;
        private readonly Action<string> _write;

        public TextConsole(GameHost host, Action<string> write)
        {
            _host = host;
            _write = write;
            SceneManager.sceneLoaded += (scene, mode) => _write($"== scene {scene.name}");
            WatchPopups();
        }

        /// <summary>Watches the popup manager, which lives from the first scene on.</summary>
        public void WatchPopups()
        {
            var popups = BehaviourSingleton<PopupManager>.Instance;
            if (popups != null && _watched != popups)
            {
                _watched = popups;
                popups.PopupShown += popup =>
                {
                    if (popup is Popup shown)
                    {
                        _shown.Add(shown);
                    }
                };
            }
            // Printed once the frame that opened them has filled their texts (one closed since then has none to show).
            foreach (var shown in _shown)
            {
                _write($"== popup {shown.GetType().Name}: {(shown != null ? string.Join(" | ", Texts(shown.gameObject)) : "")}");
            }
            _shown.Clear();
        }

        private PopupManager _watched;
        private readonly List<Popup> _shown = new List<Popup>();

        /// <summary>Runs one command; false when the command was quit.</summary>
        public bool Run(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
            {
                return true;
            }
            try
            {
                switch (parts[0])
                {
                    case "tree":
                        _write(Tree(parts.Length > 1 ? parts[1] : null));
                        break;
                    case "click":
                        Click(Find(parts[1]));
                        _host.Step();
                        break;
                    case "drag":
                        var target = parts[2].Split(' ');
                        Drag(_host, Find(parts[1]), Find(target[0]), target.Length > 1 ? float.Parse(target[1].TrimEnd('s'), CultureInfo.InvariantCulture) : 0f);
                        break;
                    case "type":
                        Type(Find(parts[1]), parts.Length > 2 ? parts[2] : "");
                        _host.Step();
                        break;
                    case "wait":
                        Wait(parts[1]);
                        break;
                    case "back":
                        Input.PressKey(KeyCode.Escape);
                        _host.Step();
                        Input.ReleaseKey(KeyCode.Escape);
                        break;
                    case "pause":
                    case "resume":
                        EngineLoop.SetPaused(parts[0] == "pause");
                        _host.Step();
                        break;
                    case "quit":
                        Application.Quit();
                        return false;
                    default:
                        _write("commands: tree [NAME], click NAME, drag NAME NAME [HOLDs], type NAME TEXT, wait N | Ns, back, pause, resume, quit (NAME#N: the N-th of that name)");
                        break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException)
            {
                _write("! " + e.Message);
            }
            WatchPopups();
            return !EngineLoop.QuitRequested;
        }

        /// <summary>Waits N frames or N seconds, in real time, so that the server's answers come in.</summary>
        private void Wait(string amount)
        {
            var frames = amount.EndsWith("s")
                ? (int)(float.Parse(amount.TrimEnd('s'), CultureInfo.InvariantCulture) / GameHost.FrameSeconds)
                : int.Parse(amount);
            for (var i = 0; i < frames && !EngineLoop.QuitRequested; i++)
            {
                _host.Step();
                WatchPopups();
                System.Threading.Thread.Sleep((int)(GameHost.FrameSeconds * 1000));
            }
        }

        /// <summary>
        /// The active object of that name, or at that path (A/B/C), front-most first. NAME#N is the N-th of the
        /// active objects of that name under one parent (A#2/B: B in the second A).
        /// </summary>
        public static GameObject Find(string nameOrPath)
        {
            var segments = nameOrPath.Split('/');
            var name = segments.Last().Split('#')[0];
            var found = Resources.FindObjectsOfTypeAll<GameObject>()
                .Where(go => go.activeInHierarchy && go.name == name && (nameOrPath.Contains('#') ? At(go, segments) : Path(go).EndsWith(nameOrPath)))
                .LastOrDefault();
            return found ?? throw new ArgumentException($"no active object '{nameOrPath}'");
        }

        /// <summary>Whether the object and its parents have the names of the path's segments, and the numbers given.</summary>
        private static bool At(GameObject go, string[] segments)
        {
            var t = go.transform;
            for (var i = segments.Length - 1; i >= 0; i--, t = t.parent)
            {
                var parts = segments[i].Split('#');
                if (t == null || t.name != parts[0] || parts.Length > 1 && Number(t.gameObject) != int.Parse(parts[1]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>1, 2, ... among the active objects of its name under its parent; 0 when its name is its own.</summary>
        private static int Number(GameObject go)
        {
            var parent = go.transform.parent;
            var same = (parent == null ? Roots() : Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i).gameObject))
                .Where(o => o.activeInHierarchy && o.name == go.name).ToList();
            return same.Count > 1 ? same.IndexOf(go) + 1 : 0;
        }

        public static void Click(GameObject target)
        {
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = 1 };
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>
        /// A finger on the touch panel: down on the source, held, moved over frames onto the target,
        /// lifted; the input module and the screens that read the input see it as a player's drag.
        /// </summary>
        public static void Drag(GameHost host, GameObject source, GameObject target, float holdSeconds = 0f)
        {
            var from = ScreenOf(source);
            var to = ScreenOf(target);
            Input.mousePosition = from;
            host.Step(2);
            Input.SetMouseButton(0, true);
            host.Step(1 + (int)(holdSeconds / GameHost.FrameSeconds));
            for (var i = 1; i <= 8; i++)
            {
                Input.mousePosition = Vector2.Lerp(from, to, i / 8f);
                host.Step();
            }
            Input.SetMouseButton(0, false);
            host.Step(2);
        }

        /// <summary>Where the object is on the screen: UI objects by their position, others through the camera.</summary>
        public static Vector2 ScreenOf(GameObject go) =>
            go.transform is RectTransform && go.GetComponentInParent<Ship>() == null || Camera.main == null
                ? (Vector2)go.transform.position
                : (Vector2)Camera.main.WorldToScreenPoint(go.transform.position);

        public static void Type(GameObject target, string text)
        {
            var field = target.GetComponent<InputField>() ?? throw new ArgumentException($"'{target.name}' is no input field");
            field.text = text;
            field.onEndEdit.Invoke(text);
        }

        public static string Tree(string root = null)
        {
            var roots = root == null ? Roots() : new[] { Find(root) };
            var text = new StringBuilder();
            foreach (var go in roots.Distinct())
            {
                Describe(go, 0, text);
            }
            return text.ToString();
        }

        private static IEnumerable<GameObject> Roots() =>
            EngineLoop.RootGameObjects(-1).Concat(SceneManager.GetActiveScene().GetRootGameObjects()).Distinct();

        private static void Describe(GameObject go, int depth, StringBuilder text)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            var number = Number(go);
            var parts = new List<string> { number > 0 ? $"{go.name}#{number}" : go.name };
            if (go.GetComponent<Text>() is Text label && !string.IsNullOrEmpty(label.text))
            {
                parts.Add($"\"{label.text}\"");
            }
            if (go.GetComponent<InputField>() is InputField field)
            {
                parts.Add($"[input \"{field.text}\"]");
            }
            if (go.GetComponent<Selectable>() is Selectable selectable)
            {
                parts.Add(selectable.IsInteractable() ? $"[{selectable.GetType().Name.ToLowerInvariant()}]" : $"[{selectable.GetType().Name.ToLowerInvariant()}, off]");
            }
            text.Append(new string(' ', depth * 2)).AppendLine(string.Join(" ", parts));
            foreach (Transform child in go.transform)
            {
                Describe(child.gameObject, depth + 1, text);
            }
        }

        private static IEnumerable<string> Texts(GameObject go) =>
            go.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t));

        private static string Path(GameObject go)
        {
            var names = new List<string>();
            for (var t = go.transform; t != null; t = t.parent)
            {
                names.Insert(0, t.name);
            }
            return string.Join("/", names);
        }
    }
}
