/*
 * Named sprites with a height scale, collected in an asset and found by id.
 */
using System;
using UnityEngine;

namespace TalviNix
{
  [Serializable]
  public class Glyph
  {
    public string id;
    public Sprite sprite;
    
    public float heightScale;
  }
  
  [CreateAssetMenu(menuName = "TalviNix/UI/GlyphTable")]
  public class GlyphTable : ScriptableObject
  {
    public Glyph[] glyphs;
    
    public Glyph GetGlyph(string id)
    {
      // A linear search returns the first glyph with that id, or null when there is none or the
      // array is unset.
      if (glyphs != null)
      {
        return Array.Find(glyphs, (g) => { return g.id == id; });
      }
      return null;
    }
  }
}
