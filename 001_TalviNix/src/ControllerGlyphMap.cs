/*
 * An asset that maps a controller's element ids to sprite ids. Each time Unity deserializes it,
 * the lookup dictionary is rebuilt from the serialized glyph array and the Guid is parsed from its
 * string.
 */
using System;
using Rewired;
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 0618

namespace TalviNix
{
  [CreateAssetMenu(menuName = "TalviNix/UI/ControllerGlyphMap")]
  public class ControllerGlyphMap : ScriptableObject, ISerializationCallbackReceiver
  {
    [Serializable]
    public class Glyph
    {
      public int elementId;
      public int spriteId;
    }
  
    public ControllerType controllerType;
    public bool isTemplate;
    public string guid;
    public bool directIdMapping;
    public Glyph[] glyphs;
    public ScriptableObject spriteAtlas;

    public Guid Guid
    {
      get => _guid;
    }
  
    Dictionary<int, int> _glyphTable;
    Guid _guid;

    public int GetGlyphId(int elementId)
    {
      // With directIdMapping set, the element id is used as the sprite id and the table is not
      // consulted.
      if (directIdMapping)
      {
        return elementId;
      }
  
      int result = -1;
      _glyphTable.TryGetValue(elementId, out result);
      return result;
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
      // Build lookup table
      if (_glyphTable == null)
      {
        _glyphTable = new Dictionary<int, int>();
      }

      _glyphTable.Clear();
      for (int i = 0; i < glyphs.Length; i++)
      {
        // When element ids are duplicated, the last entry's sprite id is kept.
        _glyphTable[glyphs[i].elementId] = glyphs[i].spriteId;
      }

      // An empty guid string leaves the previous Guid value in place, and a malformed one makes
      // the Guid constructor throw.
      if (!string.IsNullOrEmpty(guid))
      {
        _guid = new Guid(guid);
      }
    }
  }
}
