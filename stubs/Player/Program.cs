// The start (stubs/Player): the host's part of the engine for the client, which the engine loads
// by its scenes. It registers the scenes (Scenes), loads the first one and runs the frame loop
// until Application.Quit. Without a screen, it reads short lines from standard input and prints
// which screen shows, popups and the log. A line acts as the engine's event system does on the
// object of that name that a user can reach now (on a shown screen, active, interactable): named
// as the scene names it (a copy's "(Clone)" left off), or else by the caption it shows (an item by
// its name); NAME#k takes the k-th of them as they show (Choose#2).
//   type <field> <text>   types into the input field (UI or TMP) of that name
//   enter <field> <text>  types into the input field of that name and presses Enter in it
//   click <object>        clicks the object: a button, a toggle (flips it), an item
//   doubleclick <object>  clicks it twice
//   rightclick <object>   clicks it with the right button (an item's commands)
//   point <object>        keeps the pointer over the object (a thing in the world where the camera
//                         shows it) until the next point
//   drag <object> <onto>  drags the object and drops it onto the other (an item onto a list)
//   slide <slider> <value>  moves the slider to the value
//   choose <dropdown> <option>  chooses the dropdown's option of that text
//   key <KeyCode>         presses and releases a key (e.g. key Space, key F4), or keys together
//                         (key LeftShift+F12)
//   show <object>         prints the texts shown by the object of that name and its children
//   wait <seconds>        holds the next lines back
//   focus                 the window loses the focus and gets it back (OnApplicationFocus)
// usage: Player [--rest http://127.0.0.1:5080/] [--attract-mode] [client flags such as --no-pd]
//        Player --map-generator <layout.png> <out.map>   (the map generator, see MapGeneratorScenes)
//        Player --test-bed NAME   (the test bed of that component, see TestBedScenes)
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class Program
    {
        /// <summary>
        /// The client's URL settings and where the REST stand-in (stubs/Server) answers each.
        /// </summary>
        private static readonly string[,] RestSettings = {
            { "ACCOUNT_URL", "account" }, { "EMAIL_URL", "email" }, { "CLUSTER_URL", "cluster" },
            { "CHAR_CREATION_URL", "char_creation" }, { "SERVER_LIST_URL", "servers" }, { "LEADERBOARD_URL", "leaderboard" },
            { "CHALLENGES_URL", "challenges" }, { "PRODUCTS_URL", "products" }, { "FEEDBACK_URL", "feedback" },
            { "TRANSLATIONS_URL", "translations/_BRANCH_/lang__LANG_.json" },
        };

        public static int Main(string[] args)
        {
            int mapGenerator = Array.IndexOf(args, "--map-generator");
            if (mapGenerator >= 0 && mapGenerator + 2 < args.Length)
            {
                return MapGeneratorScenes.Run(args[mapGenerator + 1], args[mapGenerator + 2]);
            }
            int rest = Array.IndexOf(args, "--rest");
            if (rest >= 0 && rest + 1 < args.Length)
            {
                PointAt(args[rest + 1]);
            }
            TrailerScenes.AttractMode = Array.IndexOf(args, "--attract-mode") >= 0;
            int testBed = Array.IndexOf(args, "--test-bed");
            if (testBed < 0)
            {
                Boot();
            }
            else if (testBed + 1 >= args.Length || !TestBedScenes.Boot(args[testBed + 1]))
            {
                return 1;
            }
            // the first scene loads; its Log4NetManager sets up the log, or the log goes to the console
            PlayerLoop.Step(1f / 60f);
            var repository = log4net.LogManager.GetRepository(typeof(Program).Assembly);
            if (!repository.Configured)
            {
                log4net.Config.BasicConfigurator.Configure(repository, new log4net.Appender.ConsoleAppender {
                    Layout = new log4net.Layout.PatternLayout("%-5level %logger{1} - %message%newline"),
                    Threshold = log4net.Core.Level.Info });
            }
            var input = new Thread(() =>
            {
                string line;
                while ((line = System.Console.ReadLine()) != null)
                {
                    Terminal.Lines.Enqueue(line);
                }
            }) { IsBackground = true };
            input.Start();
            PlayerLoop.Run(1f / 60f, -1, true);
            // as the engine quits, it disables and destroys every object
            PlayerLoop.Reset();
            return 0;
        }

        /// <summary>
        /// Points each URL setting at the REST stand-in answering on prefix (null unsets them).
        /// </summary>
        public static void PointAt(string prefix)
        {
            DevToolScenes.RestPrefix = prefix;
            for (int i = 0; i < RestSettings.GetLength(0); ++i)
            {
                Environment.SetEnvironmentVariable(RestSettings[i, 0], prefix != null ? prefix.TrimEnd('/') + "/" + RestSettings[i, 1] : null);
            }
        }

        /// <summary>
        /// Registers the scenes, loads the first one (on the next frame) and reports to the console.
        /// </summary>
        public static void Boot()
        {
            // Log4NetManager sends its log to this machine
            Environment.SetEnvironmentVariable("LOG_HOST", "127.0.0.1");
            Scenes.Screens.Clear();
            Scenes.Popups.Clear();
            string line;
            while (Terminal.Lines.TryDequeue(out line))
            {
            }
            UnityEngine.Object.DontDestroyOnLoad(new GameObject("Terminal").AddComponent<Terminal>().gameObject);
            // the pointer starts in the middle of the window
            Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
            Scenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.First);
        }
    }

    /// <summary>
    /// The console, kept across scenes: in its Update, where the engine's event system hands input
    /// to the widgets, it carries out the typed lines and prints what changed.
    /// </summary>
    public class Terminal : MonoBehaviour
    {
        public static readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

        /// <summary>A line waits this long (game time) for its widget to show.</summary>
        private const float WidgetTimeout = 30f;

        /// <summary>The least time (game time) between two lines.</summary>
        private const float LineGap = 0.1f;

        private float heldUntil;
        private GameObject pointedAt;
        private float waitingSince = -1f;
        private string shownScreen, shownState;
        private readonly System.Collections.Generic.Dictionary<GameObject, string> shownPopups = new System.Collections.Generic.Dictionary<GameObject, string>();

        /// <summary>
        /// The out-of-game menu's state (OutOfGameMenu.Instance.fsm.State), or null without a menu.
        /// </summary>
        public static string MenuState
        {
            get
            {
                var type = typeof(UKMessenger).Assembly.GetType("OutOfGameMenu");
                var menu = type != null ? type.GetField("Instance").GetValue(null) as MonoBehaviour : null;
                if (menu == null)
                {
                    return null;
                }
                var fsm = type.GetField("fsm").GetValue(menu);
                return fsm.GetType().GetProperty("State").GetValue(fsm).ToString();
            }
        }

        /// <summary>
        /// The menu screen that shows, or null.
        /// </summary>
        public static string ShownScreen
        {
            get
            {
                var screen = Scenes.Screens.FirstOrDefault(it => it != null && it.interactable);
                return screen != null ? screen.gameObject.name : null;
            }
        }

        private void Update()
        {
            // the user keeps the pointer over what they pointed at, a widget where it is, a thing in
            // the world where the main camera shows it (while the view moves)
            if (pointedAt != null)
            {
                Input.SetMousePosition(pointedAt.GetComponent<RectTransform>() != null || Camera.main == null ? pointedAt.transform.position : Camera.main.WorldToScreenPoint(pointedAt.transform.position));
            }
            Report("menu", MenuState, ref shownState);
            Report("screen", ShownScreen, ref shownScreen);
            foreach (var popup in Scenes.Popups.Where(it => it != null))
            {
                string before;
                shownPopups.TryGetValue(popup, out before);
                string text = popup.activeInHierarchy ? string.Join(" | ", popup.GetComponentsInChildren<TextMeshProUGUI>().Select(it => it.text).Where(it => !string.IsNullOrEmpty(it))) : null;
                Report("popup", text, ref before);
                shownPopups[popup] = before;
            }

            string line;
            while (Time.time >= heldUntil && Lines.TryPeek(out line))
            {
                bool done;
                try
                {
                    done = Execute(line.Trim());
                }
                catch (Exception e)
                {
                    // as the engine's event system does with a failing handler
                    Debug.LogException(e);
                    done = true;
                }
                if (!done)
                {
                    if (waitingSince < 0f)
                    {
                        waitingSince = Time.time;
                    }
                    if (Time.time - waitingSince < WidgetTimeout)
                    {
                        return;
                    }
                    System.Console.WriteLine("[input] nothing to do that on: " + line);
                }
                waitingSince = -1f;
                Lines.TryDequeue(out line);
                // a user's next action comes a moment later: what this one opened has started
                heldUntil = Math.Max(heldUntil, Time.time + LineGap);
            }
        }

        private static void Report(string what, string now, ref string before)
        {
            if (now != before && (now != null || what != "popup"))
            {
                System.Console.WriteLine("[" + what + "] " + (now ?? "none"));
            }
            before = now;
        }

        /// <summary>
        /// Carries out one line; false while its widget does not show.
        /// </summary>
        private bool Execute(string line)
        {
            var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            // a line that names one object names it by the rest of the line (a caption may hold spaces)
            string rest = words.Length > 1 ? line.Substring(words[0].Length).Trim() : "";
            switch (words.Length < 2 && line != "focus" ? "" : words[0])
            {
                case "type":
                case "enter":
                    return Edit(words[1], words.Length > 2 ? words[2] : "", words[0] == "enter");
                case "click":
                case "doubleclick":
                case "rightclick":
                    var clicked = Find(rest, it => it.GetComponent<IPointerClickHandler>() != null || it.GetComponent<IPointerDownHandler>() != null);
                    if (clicked == null)
                    {
                        return false;
                    }
                    for (int i = words[0] == "doubleclick" ? 2 : 1; i > 0; --i)
                    {
                        Click(clicked, words[0] == "rightclick" ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left);
                    }
                    return true;
                case "drag":
                    var dragged = Find(words[1], it => it.GetComponent<IDragHandler>() != null);
                    var onto = words.Length > 2 ? Find(words[2], it => true) : null;
                    if (dragged == null || onto == null)
                    {
                        return false;
                    }
                    Drag(dragged, onto);
                    return true;
                case "slide":
                    var slider = Find<Slider>(words[1]);
                    float value;
                    if (slider == null)
                    {
                        return false;
                    }
                    if (words.Length > 2 && float.TryParse(words[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                    {
                        slider.value = value;
                    }
                    return true;
                case "choose":
                    var dropdown = Find<Dropdown>(words[1]);
                    if (dropdown == null)
                    {
                        return false;
                    }
                    int option = dropdown.options.FindIndex(it => it.text == (words.Length > 2 ? words[2] : ""));
                    if (option < 0)
                    {
                        System.Console.WriteLine("[input] " + words[1] + " has no option " + (words.Length > 2 ? words[2] : "") + ": " + string.Join(" | ", dropdown.options.Select(it => it.text)));
                        return true;
                    }
                    dropdown.value = option;
                    return true;
                case "key":
                    var keys = words[1].Split('+').Select(it => { KeyCode k; return Enum.TryParse(it, true, out k) ? k : KeyCode.None; }).Where(it => it != KeyCode.None).ToList();
                    keys.ForEach(it => Input.SetKey(it, true));
                    keys.ForEach(it => Input.SetKey(it, false));
                    return true;
                case "point":
                    pointedAt = Find(rest, it => true);
                    return pointedAt != null;
                case "show":
                    // of the objects of that name, the first that shows text
                    var shown = Find(rest, it => true, it => ShownTexts(it).Any());
                    if (shown == null)
                    {
                        return false;
                    }
                    System.Console.WriteLine("[show " + rest + "] " + string.Join(" | ", ShownTexts(shown)));
                    return true;
                case "wait":
                    float seconds;
                    if (float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
                    {
                        heldUntil = Time.time + seconds;
                    }
                    return true;
                case "focus":
                    // the user leaves the window (the store page opens) and comes back
                    PlayerLoop.SendToAll("OnApplicationFocus", false);
                    PlayerLoop.SendToAll("OnApplicationFocus", true);
                    return true;
            }
            if (words.Length > 0)
            {
                System.Console.WriteLine("[input] type|enter <field> <text> | click|doubleclick|rightclick <object> | drag <object> <onto> | slide <slider> <value> | choose <dropdown> <option> | point <object> | key <KeyCode>[+<KeyCode>] | show <object> | wait <seconds> | focus");
            }
            return true;
        }

        /// <summary>
        /// Types into a UI or TMP input field as a user does: it takes the focus, gets the text,
        /// and then loses the focus or (enter) takes the Enter key.
        /// </summary>
        private bool Edit(string name, string text, bool enter)
        {
            var go = Find(name, it => it.GetComponent<InputField>() != null || it.GetComponent<TMP_InputField>() != null);
            if (go == null)
            {
                return false;
            }
            var field = go.GetComponent<InputField>();
            var tmp = go.GetComponent<TMP_InputField>();
            if (field != null)
            {
                field.ActivateInputField();
                field.text = text;
            }
            else
            {
                tmp.ActivateInputField();
                tmp.text = text;
            }
            if (enter)
            {
                Input.SetKey(KeyCode.Return, true);
                Input.SetKey(KeyCode.Return, false);
            }
            else if (field != null)
            {
                field.DeactivateInputField();
            }
            else
            {
                tmp.DeactivateInputField();
            }
            return true;
        }

        private static PointerEventData Pointer(PointerEventData.InputButton button)
        {
            return new PointerEventData(EventSystem.current) { button = button, position = Input.mousePosition };
        }

        /// <summary>
        /// A press and release on the object: the press goes to the first handler of it from the
        /// object up its parents, and so does the click.
        /// </summary>
        private static void Click(GameObject go, PointerEventData.InputButton button)
        {
            var pointer = Pointer(button);
            ExecuteEvents.ExecuteHierarchy(go, pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(go, pointer, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>
        /// A press on the object, a drag of it, and its release over the other object: the drop goes
        /// to the first drop handler from there up its parents (or, when the pointer is over a
        /// window, to the first one inside it), then the drag ends.
        /// </summary>
        private static void Drag(GameObject go, GameObject onto)
        {
            var pointer = Pointer(PointerEventData.InputButton.Left);
            ExecuteEvents.ExecuteHierarchy(go, pointer, ExecuteEvents.pointerDownHandler);
            pointer.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            pointer.dragging = true;
            ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.beginDragHandler);
            ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.dragHandler);
            var dropOn = ExecuteEvents.GetEventHandler<IDropHandler>(onto);
            if (dropOn == null)
            {
                var inside = onto.GetComponentsInChildren<IDropHandler>().FirstOrDefault();
                dropOn = inside != null ? ((Component)inside).gameObject : onto;
            }
            ExecuteEvents.ExecuteHierarchy(dropOn, pointer, ExecuteEvents.dropHandler);
            ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.endDragHandler);
            pointer.dragging = false;
        }

        private static T Find<T>(string name) where T : Component
        {
            var go = Find(name, it => it.GetComponent<T>() != null);
            return go != null ? go.GetComponent<T>() : null;
        }

        /// <summary>
        /// The object of that name (NAME#k: the k-th) that fits and that a user can reach now, in
        /// the order they show; named as the scene names it, or else by a caption it shows. Of
        /// these, only the preferred ones count when any is.
        /// </summary>
        private static GameObject Find(string name, Func<GameObject, bool> fits, Func<GameObject, bool> preferred = null)
        {
            int k = 1;
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out k))
            {
                name = name.Substring(0, hash);
            }
            var reachable = UnityEngine.Object.FindObjectsOfType<GameObject>().Where(it => fits(it) && Reachable(it)).ToList();
            var named = reachable.Where(it => it.name.Replace("(Clone)", "") == name).ToList();
            if (named.Count == 0)
            {
                named = reachable.Where(it => Captions(it).Contains(name)).ToList();
            }
            if (preferred != null && named.Any(preferred))
            {
                named = named.Where(preferred).ToList();
            }
            var roots = named.Select(it => it.transform.root).Distinct().ToList();
            return named.OrderBy(it => roots.IndexOf(it.transform.root)).ThenBy(Place, StringComparer.Ordinal).Skip(k - 1).FirstOrDefault();
        }

        /// <summary>
        /// Active, its widgets interactable, and no canvas group above it (a hidden screen) turns
        /// interaction or the pointer off.
        /// </summary>
        private static bool Reachable(GameObject go)
        {
            return go.activeInHierarchy && go.GetComponents<Selectable>().All(it => it.IsActive() && it.IsInteractable())
                && go.GetComponentsInParent<CanvasGroup>().All(it => !it.enabled || (it.interactable && it.blocksRaycasts));
        }

        /// <summary>
        /// The texts the object and everything below it show, and its input fields' texts.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<string> ShownTexts(GameObject go)
        {
            return go.GetComponentsInChildren<Text>().Select(it => it.text)
                .Concat(go.GetComponentsInChildren<TextMeshProUGUI>().Select(it => it.text))
                .Concat(go.GetComponentsInChildren<InputField>().Select(it => it.name + ": " + it.text))
                .Where(it => !string.IsNullOrEmpty(it));
        }

        /// <summary>
        /// The texts the object and its direct children show.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<string> Captions(GameObject go)
        {
            return go.transform.Cast<Transform>().Select(it => it.gameObject).Concat(new[] { go })
                .SelectMany(it => it.GetComponents<Text>().Select(text => text.text).Concat(it.GetComponents<TMP_Text>().Select(text => text.text)));
        }

        /// <summary>
        /// Where the object sits below its root: the sibling indices down to it.
        /// </summary>
        private static string Place(GameObject go)
        {
            var place = "";
            for (var t = go.transform; t.parent != null; t = t.parent)
            {
                place = t.GetSiblingIndex().ToString("D5") + "/" + place;
            }
            return place;
        }
    }
}
