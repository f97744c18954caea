// The start (stubs/Player): the host's part of the engine for the client, which the engine loads
// by its scenes. It registers the scenes (Scenes), loads the first one and runs the frame loop
// until Application.Quit. Without a screen, it reads short lines from standard input and prints
// which screen shows, popups and the log:
//   type <field> <text>   types into the input field of that name on the shown screen
//   click <button>        clicks the button of that name on the shown screen
//   key <KeyCode>         presses and releases a key (e.g. key Space, key F4), or keys together
//                         (key LeftShift+F12)
//   enter <field> <text>  types into the input field of that name and presses Enter in it
//   show <object>         prints the texts shown by the object of that name and its children
//   wait <seconds>        holds the next lines back
// usage: Player [--rest http://127.0.0.1:5080/] [client flags such as --no-pd]
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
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
            int rest = Array.IndexOf(args, "--rest");
            if (rest >= 0 && rest + 1 < args.Length)
            {
                PointAt(args[rest + 1]);
            }
            Boot();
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

        private float heldUntil;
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
            switch (words.Length < 2 ? "" : words[0])
            {
                case "type":
                    var field = Find<InputField>(words[1]);
                    if (field == null)
                    {
                        return false;
                    }
                    field.ActivateInputField();
                    field.text = words.Length > 2 ? words[2] : "";
                    field.DeactivateInputField();
                    return true;
                case "click":
                    var button = Find<Button>(words[1]);
                    if (button == null)
                    {
                        return false;
                    }
                    button.OnSubmit(null);
                    return true;
                case "key":
                    var keys = words[1].Split('+').Select(it => { KeyCode k; return Enum.TryParse(it, true, out k) ? k : KeyCode.None; }).Where(it => it != KeyCode.None).ToList();
                    keys.ForEach(it => Input.SetKey(it, true));
                    keys.ForEach(it => Input.SetKey(it, false));
                    return true;
                case "enter":
                    var input = Find<InputField>(words[1]);
                    if (input == null)
                    {
                        return false;
                    }
                    input.ActivateInputField();
                    input.text = words.Length > 2 ? words[2] : "";
                    Input.SetKey(KeyCode.Return, true);
                    Input.SetKey(KeyCode.Return, false);
                    // the next line waits until the field has taken the Enter
                    heldUntil = Time.time + 0.1f;
                    return true;
                case "show":
                    var shown = GameObject.Find(words[1]);
                    if (shown == null)
                    {
                        return false;
                    }
                    var texts = shown.GetComponentsInChildren<Text>().Select(it => it.text)
                        .Concat(shown.GetComponentsInChildren<TextMeshProUGUI>().Select(it => it.text))
                        .Concat(shown.GetComponentsInChildren<InputField>().Select(it => it.name + ": " + it.text));
                    System.Console.WriteLine("[show " + words[1] + "] " + string.Join(" | ", texts.Where(it => !string.IsNullOrEmpty(it))));
                    return true;
                case "wait":
                    float seconds;
                    if (float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
                    {
                        heldUntil = Time.time + seconds;
                    }
                    return true;
            }
            if (words.Length > 0)
            {
                System.Console.WriteLine("[input] type <field> <text> | enter <field> <text> | click <button> | key <KeyCode>[+<KeyCode>] | show <object> | wait <seconds>");
            }
            return true;
        }

        /// <summary>
        /// The widget of that name that a user can use now: active and not under a hidden screen.
        /// </summary>
        private static T Find<T>(string name) where T : Selectable
        {
            return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(it => it.name == name && it.IsActive() && it.IsInteractable());
        }
    }
}
