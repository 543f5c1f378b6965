// The engine player's part: the typed commands of the README, run against the stand-in engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Loads assets/, registers the scene builders, loads "StartScene" and runs one command a line.
    /// </summary>
    public class GamePlayer
    {
        private readonly TextWriter _output;

        public GamePlayer(TextWriter output)
        {
            _output = output;
        }

        /// <summary>
        /// Starts a fresh player; one started before in this process ends first.
        /// </summary>
        public void Start()
        {
            // Statics outlive a player, so the loop and both singletons are cleared first;
            // otherwise a second Start in the same process would see the last run's objects.
            EngineLoop.Reset();
            Platforms.Runtime.Instance = null;
            Gameplay.Game.Instance = null;
            // Assets load before any builder is registered or run, so the scene builders can use
            // them.
            AssetLoader.Load(FindAssets());
            // The project's layer collision matrix: a claw without collision passes through the items.
            foreach (int itemLayer in new[] { 11, 13, 15 })
            {
                Physics2D.IgnoreLayerCollision(10, itemLayer);
            }
            SceneManager.RegisterBuilder("StartScene", Scenes.BuildStartScene);
            SceneManager.RegisterBuilder("MainScene", Scenes.BuildMainScene);
            SceneManager.LoadScene("StartScene");
            // One frame runs so the start scene is live before the first command.
            EngineLoop.RunFrame();
        }

        public void Execute(string line)
        {
            // Splits on any whitespace and drops everything from the first word that starts with
            // '#'. A '#' inside a word is kept: "click Slot#2 # note" gives ["click", "Slot#2"].
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .TakeWhile(word => !word.StartsWith('#')).ToArray();
            // Blank and comment-only lines do nothing and run no frame.
            if (words.Length == 0)
            {
                return;
            }
            Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
            switch (words[0])
            {
                case "wait":
                    // A missing argument throws IndexOutOfRangeException, and a bad number throws
                    // FormatException.
                    EngineLoop.Advance(Number(words[1]));
                    break;
                case "press":
                    // Down for one frame, then up for one, so the game sees both the press and the
                    // release.
                    input.SetButton(ActionId(words[1]), true);
                    EngineLoop.RunFrame();
                    input.SetButton(ActionId(words[1]), false);
                    EngineLoop.RunFrame();
                    break;
                case "hold":
                    input.SetButton(ActionId(words[1]), true);
                    // The button stays down while the loop advances by the given amount, and is
                    // released after that.
                    EngineLoop.Advance(Number(words[2]));
                    input.SetButton(ActionId(words[1]), false);
                    EngineLoop.RunFrame();
                    break;
                case "axis":
                    // The axis keeps the value for the given amount, then returns to 0.
                    input.SetAxis(ActionId(words[1]), Number(words[2]));
                    EngineLoop.Advance(Number(words[3]));
                    input.SetAxis(ActionId(words[1]), 0);
                    EngineLoop.RunFrame();
                    break;
                case "key":
                    // Key names match without regard to case; an unknown name throws
                    // ArgumentException.
                    KeyCode key = Enum.Parse<KeyCode>(words[1], true);
                    Input.SetKey(key, true);
                    EngineLoop.RunFrame();
                    Input.SetKey(key, false);
                    EngineLoop.RunFrame();
                    break;
                case "click":
                case "hover":
                    GameObject target = Find(words[1]);
                    // A missing target is reported, and no frame runs.
                    if (target == null)
                    {
                        _output.WriteLine($"no active object '{words[1]}'");
                        return;
                    }
                    if (words[0] == "click")
                    {
                        EventSystem.current.Click(target);
                    }
                    else
                    {
                        EventSystem.current.Hover(target);
                    }
                    EngineLoop.RunFrame();
                    break;
                case "screen":
                    PrintScreen();
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    _output.WriteLine($"unknown command '{words[0]}'");
                    break;
            }
        }

        /// <summary>
        /// Every active text and button of the UI, by path.
        /// </summary>
        public void PrintScreen()
        {
            // Objects come in AllGameObjects order, and one object can print both a text line and
            // a button line.
            foreach (GameObject go in EngineLoop.AllGameObjects().Where(g => g.activeInHierarchy))
            {
                TMP_Text text = go.GetComponent<TMP_Text>();
                if (text != null && text.enabled && !string.IsNullOrWhiteSpace(text.text))
                {
                    // Line breaks become " / " so each text stays on one output line: "A\nB"
                    // prints "A / B".
                    _output.WriteLine($"{PathOf(go)}: {text.text.Replace("\n", " / ")}");
                }
                Selectable button = go.GetComponent<Selectable>();
                if (button != null && button.enabled)
                {
                    _output.WriteLine($"{PathOf(go)} [button{(button.IsInteractable() ? "" : ", disabled")}]");
                }
            }
        }

        /// <summary>
        /// The first active object whose path ends with the given path; "NAME#2" takes the second.
        /// </summary>
        public static GameObject Find(string path)
        {
            int index = 1;
            int hash = path.LastIndexOf('#');
            // The index is read only when '#' is not the first character, so "#x" is a plain name.
            // A non-number after '#' throws FormatException. "Menu/Play#2" gives index 2 and path
            // "Menu/Play"; #0 and below act as #1.
            if (hash > 0)
            {
                index = int.Parse(path.Substring(hash + 1), CultureInfo.InvariantCulture);
                path = path.Substring(0, hash);
            }
            // Both sides start with "/", so "Play" matches "Menu/Play" but not "Menu/Replay".
            return EngineLoop.AllGameObjects()
                .Where(g => g.activeInHierarchy && ("/" + PathOf(g)).EndsWith("/" + path, StringComparison.Ordinal))
                .Skip(index - 1).FirstOrDefault();
        }

        /// <summary>
        /// Names from the root down, joined by '/': "Canvas/Menu/Play".
        /// </summary>
        public static string PathOf(GameObject go)
        {
            string path = go.name;
            for (Transform parent = go.transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }
            return path;
        }

        private static float Number(string word)
        {
            // The invariant culture makes "0.5" parse the same under any locale.
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        private static int ActionId(string name)
        {
            // A numeric id is used as given. Otherwise the name must match a public static field
            // of RewiredConsts.Action exactly, case included.
            if (int.TryParse(name, out int id))
            {
                return id;
            }
            FieldInfo field = typeof(RewiredConsts.Action).GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (field == null)
            {
                throw new ArgumentException($"unknown action '{name}'");
            }
            return (int)field.GetValue(null);
        }

        public static string FindAssets()
        {
            string configured = Environment.GetEnvironmentVariable("GAME_ASSETS_DIR");
            // The variable wins without any check that the directory exists.
            if (!string.IsNullOrEmpty(configured))
            {
                return configured;
            }
            // The current directory is searched first, then the base directory, each walking up
            // through its parents. The first "assets" folder found wins.
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "assets");
                    if (Directory.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }
            throw new DirectoryNotFoundException("assets/ not found: set GAME_ASSETS_DIR");
        }
    }
}
