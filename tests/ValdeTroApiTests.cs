using System.Collections.Generic;
using BellaNo;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The README's example: ValdeTroApi as a game launched outside the launcher calls it.</summary>
    public class ValdeTroApiTests
    {
        [Fact]
        public void TheLibraryLoadsAndAnswersItsVersionButRefusesTheLicence()
        {
            var errors = new List<string>();
            // Boot runs before the log handler is attached, so messages raised during boot are not
            // collected.
            Host.Boot();
            Host.LogToConsole = false;
            // Only Error and Exception entries are kept; warnings and plain logs are ignored.
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(message); };

            bool loaded = ValdeTroApi.RunningThroughValdeTro();
            string version = ValdeTroApi.GetLibraryVersion();
            // Initialize reports failure by returning false rather than throwing; the licence
            // problem is expected only as a logged error.
            bool ok = ValdeTroApi.Instance.Initialize();

            Assert.True(loaded);
            Assert.Equal("0.0.0-stand-in", version);
            Assert.False(ok);
            Assert.False(ValdeTroApi.Instance.IsInitialized);
            // This matches the type name anywhere in the text, so any collected error that
            // mentions LicenseIssuesException passes.
            Assert.Contains(errors, e => e.Contains(nameof(LicenseIssuesException)));
        }
    }
}
