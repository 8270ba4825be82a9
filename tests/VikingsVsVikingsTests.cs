using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>
    /// Vikings vs Vikings played by the start program from lines typed on its input, as the README runs it. (It runs
    /// as its own process: in the test host the console's scan of every loaded assembly for its commands stops at a
    /// test-platform assembly whose types do not load, so PlayMode would not be found.)
    /// </summary>
    public class VikingsVsVikingsTests
    {
        [Fact]
        public void AMatchOfBotsRunsFromSelectionToTheEndAndBackToTheLobby()
        {
            string[] output = _Start(new[]
                {
                    "PlayMode VikingsVsVikings", "AddRandomHeroBot", "AddVikingBot Hunter 2", "AddHeroBot Archer Blow", "AddRandomHeroBot",
                    "StopVoteTimer True",
                }
                .Concat(Enumerable.Repeat("", 16))
                .Concat(new[] { "ShowMatchState", "EnrageViking 0", "VikingAbility 1", "EndGame", "", "", "", "StatsDump", "ShowMatchState", "Quit" }));

            Assert.Equal(4, output.Count(l => l.StartsWith("[Warning] Adding player g:1") && l.EndsWith("f:HERO")));
            Assert.Equal(4, output.Count(l => l.EndsWith("has loaded assets")));
            int at = 0;
            foreach (string line in new[]
            {
                "> PlayMode VikingsVsVikings", "[Warning] [Match] Changing state from NONE to SETUP", "[Warning] [Match] Changing state from SETUP to VOTE",
                "[Warning] [Match] Changing state from VOTE to LOAD", "[Warning] Activating game state: TalviNix.GameStateMatch",
                "[Warning] [Match] Changing state from LOAD to INIT", "[Warning] [Match] Changing state from INIT to COUNTDOWN",
                "[Warning] [Match] Changing state from COUNTDOWN to PLAY", "Match state:  PLAY", "> EndGame", "[Warning] [Match] Changing state from PLAY to END",
                "[Warning] Activating game state: TalviNix.GameStateLobby", "[Warning] [Match] Changing state from END to RESET",
                "[Warning] [Match] Changing state from RESET to SETUP", "Match state:  SETUP",
            })
            {
                int found = Array.IndexOf(output, line, at);
                Assert.True(found >= 0, "missing, or out of order: " + line);
                at = found + 1;
            }
            int quit = Array.IndexOf(output, "> Quit");
            Assert.DoesNotContain(output.Take(quit), l => l.StartsWith("[Exception]") || l.StartsWith("[Error]"));
        }

        /// <summary>Runs the start program (beside the tests) on these input lines; returns its output lines.</summary>
        private static string[] _Start(System.Collections.Generic.IEnumerable<string> lines)
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "start.dll"));
            using var process = Process.Start(start);
            foreach (string line in lines) process.StandardInput.WriteLine(line);
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(60000))
            {
                process.Kill();
                Assert.Fail("The start program did not end.");
            }
            return output.Result.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        }
    }
}
