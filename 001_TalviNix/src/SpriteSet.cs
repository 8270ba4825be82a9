/*
 * Asset holding a designer-filled array of sprites, created from the editor's asset menu.
 */
using UnityEngine;

using TalviNix;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "SpriteSet", menuName = "TalviNix/Config/Misc/SpriteSet")]
    public class SpriteSet : ScriptableObject
    {
        public Sprite[] sprites;
    }
}
