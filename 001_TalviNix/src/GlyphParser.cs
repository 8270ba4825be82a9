/*
 * An abstract component base whose subclasses switch their glyphs to a given controller type.
 */
using Rewired;
using UnityEngine;

namespace TalviNix
{
  public abstract class GlyphParser : MonoBehaviour
  {
    public bool autoInputType = true;
    public abstract void SetInputType(ControllerType type);
  }
}
