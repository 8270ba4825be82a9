using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.SceneManagement;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The engine rules the game's start and states rest on.</summary>
    public class EngineTests
    {
        private static readonly List<string> Log = new List<string>();

        private class Probe : MonoBehaviour
        {
            public Probe other;
            public List<int> values = new List<int>();
            private void Awake() => Log.Add("Awake");
            private void OnEnable() => Log.Add("OnEnable");
            private IEnumerator Start()
            {
                Log.Add("Start");
                yield return new WaitForSeconds(0.5f);
                Log.Add("Waited " + Mathf.RoundToInt(Time.time * 60f));
            }
            private void Update() { if (!Log.Contains("Update")) Log.Add("Update"); }
            private void OnDisable() => Log.Add("OnDisable");
            private void OnDestroy() => Log.Add("OnDestroy");
        }

        public EngineTests()
        {
            Host.Boot();
            Host.LogToConsole = false;
            Log.Clear();
        }

        [Fact]
        public void SceneObjectsAwakeAfterTheSceneIsBuiltThenStartBeforeUpdate()
        {
            Probe probe = null;
            Host.RegisterScene("Boot", () =>
            {
                probe = new GameObject("P").AddComponent<Probe>();
                Log.Add("Built");
            });
            SceneManager.LoadScene("Boot");
            Host.RunSeconds(1f);

            Assert.Equal(new[] { "Built", "Awake", "OnEnable", "Start", "Update", "Waited 31" }, Log);
            Assert.Equal("Boot", probe.gameObject.scene.name);
        }

        [Fact]
        public void InstantiateCopiesTheTreeAndPointsInnerReferencesAtTheCopies()
        {
            GameObject prefab = Host.NewAsset("Prefab");
            var a = prefab.AddComponent<Probe>();
            var child = new GameObject("Child");
            child.transform.SetParent(prefab.transform);
            var b = child.AddComponent<Probe>();
            a.other = b;
            a.values.Add(7);
            Assert.Empty(Log);

            GameObject copy = Object.Instantiate(prefab);
            var ca = copy.GetComponent<Probe>();

            Assert.Equal("Prefab(Clone)", copy.name);
            Assert.Same(copy.transform.GetChild(0).GetComponent<Probe>(), ca.other);
            Assert.NotSame(a.values, ca.values);
            Assert.Equal(new[] { 7 }, ca.values);
            Assert.Equal(new[] { "Awake", "OnEnable", "Awake", "OnEnable" }, Log);
        }

        [Fact]
        public void DestroyedObjectsEqualNullAfterTheFrameAndSingleLoadsKeepDontDestroyOnLoad()
        {
            var kept = new GameObject("Kept");
            Object.DontDestroyOnLoad(kept);
            var gone = new GameObject("Gone").AddComponent<Probe>();
            Object.Destroy(gone.gameObject);
            Assert.True(gone != null);

            Host.Frame();
            Assert.True(gone == null);
            Assert.False(gone);
            Assert.Contains("OnDestroy", Log);

            var sceneObject = new GameObject("Scene");
            SceneManager.LoadScene("Unregistered");
            Host.Frame();
            Assert.True(sceneObject == null);
            Assert.True(kept != null);
            Assert.Equal("Unregistered", SceneManager.GetActiveScene().name);
        }
    }
}
