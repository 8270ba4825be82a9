/*
 * Exposes one read-write colour property for colourable objects.
 */
using UnityEngine;

namespace TalviNix.Utils
{
    public interface IColorable
    {
        Color ColorableColor { get; set; }
    }
}
