/*
 * A lookup table of named transforms. The inspector array is copied into a dictionary on Awake, or
 * on the first GetTransform call if that comes earlier. Lookups return null for unknown keys, and
 * AddTransform inserts or replaces entries at runtime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TransformsCollection : MonoBehaviour
{
    [Serializable]
    public struct TaggedTransform
    {
        public string key;
        public Transform transform;
    }

    public TaggedTransform[] taggedTransforms;

    private Dictionary<string, Transform> _transformTable;

    void Awake()
    {
        _CacheTransforms();
    }

    void _CacheTransforms()
    {
        _transformTable = new Dictionary<string, Transform>();
        // Dictionary.Add throws on a repeated key, so keys in taggedTransforms must be unique.
        for (var i = taggedTransforms.Length - 1; i >= 0; i--)
        {
            _transformTable.Add(taggedTransforms[i].key, taggedTransforms[i].transform);
        }
    }

    public Transform GetTransform(string key)
    {
        if (_transformTable == null)
        {
            _CacheTransforms();
        }

        if (_transformTable.TryGetValue(key, out var value))
        {
            return value;
        }

        return null;
    }

    /// <summary>
    /// At runtime, we might find necessary to add a new transform...
    /// </summary>
    public void AddTransform(string key, Transform transform)
    {
        // This relies on the table already existing, so Awake or GetTransform must have run first.
        // An existing key is overwritten rather than duplicated.
        if (_transformTable.TryGetValue(key, out var value))
        {
            _transformTable[key] = transform;
        }
        else
        {
            _transformTable.Add(key, transform);
        }
    }
}
