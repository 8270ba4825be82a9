using System.Collections.Generic;
using BellaNo;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>ValdeTroApi on the stand-in engine and the stand-in libvaldetro64, as a game launched outside the launcher.</summary>
    public class ValdeTroApiTests
    {
        public ValdeTroApiTests()
        {
            Host.Boot();
            Host.LogToConsole = false;
        }

        [Fact]
        public void RunningThroughValdeTroIsTrueOnceTheLibraryLoads()
        {
            Assert.True(ValdeTroApi.RunningThroughValdeTro());
        }

        [Fact]
        public void GetLibraryVersionReadsTheVersionThroughBufferAndCount()
        {
            Assert.Equal("0.0.0-stand-in", ValdeTroApi.GetLibraryVersion());
        }

        [Fact]
        public void InitializeIsRefusedByTheLicence()
        {
            var errors = new List<string>();
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception)
                {
                    errors.Add(condition);
                }
            };
            var api = ValdeTroApi.Instance;

            Assert.False(api.Initialize());
            Assert.False(api.IsInitialized);
            Assert.Contains(errors, e => e.Contains(nameof(LicenseIssuesException)));
        }
    }
}
