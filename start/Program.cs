using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.Hosting;

namespace TalviNix.Start
{
    /// <summary>
    /// The host's part: boots the stand-in engine and runs frames until Application.Quit or the end of standard input.
    /// Each input line is handed on at least one simulated second after the previous one.
    /// </summary>
    public static class Program
    {
        /// <summary>Receives each typed line (later: the game's DevConsole). True if it was taken.</summary>
        public static Func<string, bool> LineHandler = line => false;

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
