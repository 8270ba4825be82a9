/*
 * Each frame, polls every object whose tag has listeners and remembers in _cells the last cell
 * reported for it, so a listener hears about an object only when it changes cells. Update first
 * drops destroyed objects from _cells, then walks each tag's objects. _cells is shared by all tags
 * and keyed by object. Instance points at the most recently awoken grid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Splits the scene's ground plane into square cells and tells the registered listeners of a
    /// tag each time an object with that tag enters another cell (or is first seen).
    /// </summary>
    public class SceneGrid : MonoBehaviour
    {
        public static SceneGrid Instance { get; private set; }

        public float cellSize = 10f;

        private Dictionary<string, Action<GameObject, Cell>> _callbacks = new Dictionary<string, Action<GameObject, Cell>>();
        private Dictionary<GameObject, Cell> _cells = new Dictionary<GameObject, Cell>();
        private List<GameObject> _gone = new List<GameObject>();

        private void Awake()
        {
            // The last Awake wins; OnDestroy clears Instance only if it still points here, so
            // destroying an older grid leaves a newer one in place.
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public Cell GetCell(Vector3 position)
        {
            // Only x and z are used, and flooring sends negatives down: with cellSize 10, x -0.5
            // gives column -1 and z 25 gives row 2.
            return new Cell(Mathf.FloorToInt(position.x / cellSize), Mathf.FloorToInt(position.z / cellSize));
        }

        public void RegisterLocalizeCallback(string tag, Action<GameObject, Cell> callback)
        {
            Action<GameObject, Cell> existing;
            _callbacks.TryGetValue(tag, out existing);
            // For a new tag, TryGetValue leaves existing null, and null plus callback is just
            // callback.
            _callbacks[tag] = existing + callback;

            // A late listener hears at once where the tracked objects already are.
            foreach (var entry in _cells)
            {
                if (entry.Key != null && entry.Key.CompareTag(tag))
                {
                    callback(entry.Key, entry.Value);
                }
            }
        }

        public void UnregisterLocalizeCallback(string tag, Action<GameObject, Cell> callback)
        {
            Action<GameObject, Cell> existing;
            if (_callbacks.TryGetValue(tag, out existing))
            {
                // Removing the last listener leaves a null delegate under the key rather than
                // removing the key; Update skips such tags.
                _callbacks[tag] = existing - callback;
            }
        }

        private void Update()
        {
            _gone.Clear();
            foreach (var entry in _cells)
            {
                // A destroyed Unity object compares equal to null but stays a dictionary key. Keys
                // are collected first and removed afterwards, because removing during enumeration
                // would throw.
                if (entry.Key == null)
                {
                    _gone.Add(entry.Key);
                }
            }
            for (int i = 0; i < _gone.Count; i++)
            {
                _cells.Remove(_gone[i]);
            }

            foreach (var tagged in _callbacks)
            {
                if (tagged.Value == null)
                {
                    continue;
                }

                GameObject[] objects = GameObject.FindGameObjectsWithTag(tagged.Key);
                for (int i = 0; i < objects.Length; i++)
                {
                    Cell cell = GetCell(objects[i].transform.position);
                    Cell last;
                    // An object seen for the first time has no entry, so it is always reported
                    // once.
                    if (_cells.TryGetValue(objects[i], out last) && last.Equals(cell))
                    {
                        continue;
                    }

                    _cells[objects[i]] = cell;
                    tagged.Value(objects[i], cell);
                }
            }
        }
    }
}
