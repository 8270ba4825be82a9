using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using TalviNix.DevCon;
using TalviNix.Game;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.Hosting;

namespace TalviNix.Start
{
    /// <summary>
    /// Starts the game as its player does: the scenes are made known to the engine, then the boot scene is loaded;
    /// from there the game's own code runs. Lines are typed into its developer console.
    /// </summary>
    public static class GameHost
    {
        public static SceneContent Boot { get; private set; }
        public static SceneContent Managers { get; private set; }
        public static SceneContent Menu { get; private set; }

        /// <summary>Reads the data files (default: beside the program), registers the scenes and loads the boot scene.</summary>
        public static void Start(string dataFolder = null)
        {
            _ResetAssetManager();
            GameData.Load(dataFolder);
            Boot = BootScene.Create();
            Managers = ManagersScene.Create();
            Menu = MenuScene.Create();
            Boot.Register();
            Managers.Register();
            Menu.Register();
            Modes.Register();
            Campaign.Register();
            MatchLoot.Register();
            Bundles.RegisterManifest();
            Host.LoadScene(BootScene.Name);
        }

        /// <summary>
        /// The asset manager keeps its table of loaded bundles in statics, the mimics manager its mimic servers: a start
        /// after another one in the same process (tests) renews them, as a new process starts with them empty, or it
        /// would find the previous run's bundles loaded and servers listed (their assets destroyed with that run).
        /// </summary>
        private static void _ResetAssetManager()
        {
            foreach (FieldInfo field in typeof(Assets.AssetManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Concat(typeof(Mimics.MimicsManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
            {
                Type type = field.FieldType;
                if (field.IsLiteral || field.IsInitOnly) continue;
                if (type.IsArray) field.SetValue(null, Array.CreateInstance(type.GetElementType(), 0));
                else if (typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string)) field.SetValue(null, Activator.CreateInstance(type));
                else field.SetValue(null, type.IsValueType ? Activator.CreateInstance(type) : null);
            }
        }

        /// <summary>The menu state is active and its scene is up.</summary>
        public static bool AtMenu => GameState<GameStateMenu>.IsActive && GameState<GameStateMenu>.Instance.IsReady;

        /// <summary>
        /// Types the line into the console as a player does: the toggle key opens the console (it focuses the input
        /// field; it does not open while the console is still gathering its commands, so the key is pressed again
        /// each frame until it does), the line is typed and Enter submits it, and the toggle key closes the console.
        /// </summary>
        public static void TypeLine(string line)
        {
            DevConsole console = DevConsole.Instance;
            if (console == null)
            {
                Console.Error.WriteLine("The game has no console to type into.");
                return;
            }
            var clock = Stopwatch.StartNew();
            while (!_IsOpen(console) && clock.Elapsed < _openTimeout && !Host.QuitRequested) _PressConsoleKey();
            try
            {
                UIInput.TypeLine(console.consoleInput, line);
            }
            catch (Exception e)
            {
                // In the game the line is submitted within a frame, where an exception escaping the command is
                // logged and the game goes on.
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
            if (_IsOpen(console)) _PressConsoleKey();
        }

        private static readonly TimeSpan _openTimeout = TimeSpan.FromSeconds(10);

        private static bool _IsOpen(DevConsole console) => console.consoleCanvas.gameObject.activeInHierarchy;

        private static void _PressConsoleKey()
        {
            HostInput.SetKey(KeyCode.BackQuote, true);
            Host.Frame();
            HostInput.SetKey(KeyCode.BackQuote, false);
        }
    }
}
