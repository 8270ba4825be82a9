using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.Hosting;

namespace TalviNix.Start
{
    /// <summary>
    /// The host's part: boots the stand-in engine, starts the game from its boot scene and runs frames until
    /// Application.Quit or the end of standard input. Once the game has reached its menu, each input line is typed
    /// into the game's console, at least one simulated second after the previous one (a blank line only lets that
    /// second pass; a line starting with '!' is the local player's press of an input action, see PlayerInput; '?' prints
    /// the screens on view, see ScreenReader).
    /// </summary>
    public static class Program
    {
        /// <summary>Simulated seconds the boot may take to reach the menu.</summary>
        private const float c_bootSeconds = 60f;

        /// <summary>Receives each typed line (echoed when standard input is not a terminal).</summary>
        public static Action<string> LineHandler = line =>
        {
            if (Console.IsInputRedirected) Console.Out.WriteLine("> " + line);
            if (Guest.Handle(line)) return;
            if (Online.Handle(line)) return;
            if (line.Trim().Length > 0 && !PlayerInput.Handle(line) && !ScreenReader.Handle(line)) GameHost.TypeLine(line);
        };

        public static int Main(string[] args)
        {
            Host.Boot();
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            GameHost.Start();
            if (!Host.RunUntil(() => GameHost.AtMenu || Time.unscaledTime > c_bootSeconds))
                return Host.ExitCode;
            if (!GameHost.AtMenu) Console.Error.WriteLine("The game did not reach its menu.");

            float lastLineTime = float.NegativeInfinity;
            while (!Host.QuitRequested)
            {
                if (Time.unscaledTime - lastLineTime >= 1f && lines.TryTake(out string line))
                {
                    lastLineTime = Time.unscaledTime;
                    LineHandler(line);
                }
                else if (lines.IsCompleted)
                {
                    Host.RunSeconds(1f);
                    break;
                }
                else if (lines.Count == 0)
                {
                    Thread.Sleep(16);
                }
                Host.Frame();
            }
            return Host.ExitCode;
        }
    }
}
