using System.Collections.Generic;
using System.IO;
using System.Threading;
using RestDB;
using TalviNix.Start;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>
    /// The record of a match that ends by the game's rules (the streamer's rain kills a player), posted to the RestDB
    /// stand-in in this process on a free port, or refused with no stand-in listening.
    /// </summary>
    public class TelemetryTests : StreamerMatch
    {
        private readonly RestDBServer _db = _Start();
        private readonly List<string> _threadedLog = new List<string>();

        private static RestDBServer _Start()
        {
            var db = new RestDBServer(0, "stand-in-key", Path.Combine(System.AppContext.BaseDirectory, "localhost.pem"),
                Path.Combine(System.AppContext.BaseDirectory, "localhost.key"), TextWriter.Null);
            db.StartAsync().GetAwaiter().GetResult();
            return db;
        }

        /// <summary>The url a prefab of the managers scene holds, packed as the start packs the data's.</summary>
        protected void _PointTheDatabaseAt(int port)
        {
            var database = GameHost.Managers.Objects.Find(o => o.name == "DatabaseManager").GetComponent<DatabaseManager>();
            string build = GameHost.Managers.Objects[0].GetComponent<PlatformManager>().GetBuildDescription();
            database.url = Translator.Pack("https://localhost:" + port + "/rest/matches", build);
        }

        protected override void _Prepare()
        {
            _PointTheDatabaseAt(_db.Port);
            Application.logMessageReceivedThreaded += (message, stack, type) =>
            {
                lock (_threadedLog) _threadedLog.Add(message);
            };
        }

        private bool _dbStopped;

        private void _StopTheDatabase()
        {
            if (_dbStopped) return;
            _dbStopped = true;
            _db.DisposeAsync().AsTask().Wait();
        }

        public override void Dispose()
        {
            base.Dispose();
            _StopTheDatabase();
        }

        private bool _Logged(string start)
        {
            lock (_threadedLog) return _threadedLog.Exists(m => m.StartsWith(start));
        }

        [Fact]
        public void AMatchEndedByTheRulesPostsItsStatsCustomizationAndAwardsLoggedFromThePostersThreadOnly()
        {
            _PlayWithTheGadget();
            _RainUntilTheEnd();
            // Posted on a thread of its own, which logs the answer.
            Assert.True(SpinWait.SpinUntil(() => _Logged("[StatsDB]"), 10000));

            string record = Assert.Single(_db.Records);
            Assert.StartsWith("{\"raw_stats\" : \"{", record);
            Assert.Contains("\"customization\" : \"{", record);
            Assert.Contains("\"awards\" : \"{", record);
            Assert.True(_Logged("[StatsDB] Created"));
            Assert.DoesNotContain(_log, m => m.StartsWith("[StatsDB]"));
            _BackToTheLobby();
        }
    

        [Fact]
        public void WithTheStandInStoppedTheRefusedConnectionIsLoggedAndTheGameGoesOn()
        {
            _StopTheDatabase();
            _PlayWithTheGadget();
            _RainUntilTheEnd();

            _BackToTheLobby();
            Assert.True(SpinWait.SpinUntil(() => _Logged("Connection refused"), 10000));
        }
    }
}
